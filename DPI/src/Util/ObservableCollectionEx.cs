using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace SOLRELIO.Util
{
    /// <summary>
    /// ObservableCollection with added support to be able to update from a different thread
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        // Override event
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises the event per subscriber. A handler owned by a WPF object on another thread runs
        /// on that object's dispatcher.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Blocks changes to the collection from inside a handler while notifications are
            // running.
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
                
                if (eventHandler == null)
                    return;

                // Walks each handler separately because each may belong to a different dispatcher.
                Delegate[] delegates = eventHandler.GetInvocationList();
                // Walk thru invocation list
                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                    // If the subscriber is a DispatcherObject and different thread
                    if (dispatcherObject != null && dispatcherObject.CheckAccess() == false)
                        // Invoke handler in the target dispatcher's thread
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                    else // Execute handler as is
                        handler(this, e);
                }
            }
        }
    }
}
