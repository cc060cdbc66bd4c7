/*
 * Exposes configuration elements as a read-only observable view. ToReadOnlyCollection copies the
 * elements of a ConfigurationElementCollection into a new ObservableCollection, so later changes
 * to the source do not appear in the wrapper. Dispose disposes every contained element and then
 * clears the wrapped list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A read only wrapper around ObservableCollection and is used as a base class for data collections like Tabs, Subtabes etc..
    /// </summary>
    public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyObservableCollection<IConfigurationElement>, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Initializes new instnace of readonly wrapper for the specified configuration element collection
        /// </summary>
        public ReadOnlyObservableConfigurationElementCollection(ObservableCollection<IConfigurationElement> collection)
            : base(collection)
        {

        }
        #endregion

        #region Static Methods

        public static ReadOnlyObservableConfigurationElementCollection ToReadOnlyCollection(ConfigurationElementCollection collection)
        {
            var items = new ObservableCollection<IConfigurationElement>();
            // A null source yields an empty wrapper rather than an exception.
            if (collection != null)
            {
                foreach (IConfigurationElement cfg in collection)
                {
                    items.Add(cfg);
                }
            }
            return new ReadOnlyObservableConfigurationElementCollection(items);
        }
        #endregion

        #region IDispose members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);      
        }

        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The loop skips items that are null or that are not IConfigurationElement.
                IEnumerator itr = GetEnumerator();
                if (itr != null)
                {
                    while (itr.MoveNext())
                    {
                        IConfigurationElement lElement = itr.Current as IConfigurationElement;
                        if (lElement != null)
                        {
                            lElement.Dispose();
                            lElement = null;
                        }
                    }
                }
                // Items is the wrapped ObservableCollection. Clearing it after the loop, not
                // during it, keeps the enumerator valid. When the public constructor was used,
                // this also empties the caller's collection and raises a reset notification to its
                // observers.
                if (Items != null)
                    Items.Clear();
            }
        }
        #endregion
    }
}
