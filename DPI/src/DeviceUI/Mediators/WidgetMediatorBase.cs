/*
 * Base class for widget mediators: it holds the widget's name, definition, controller, container,
 * string provider and device. It declares empty virtual hooks for wizard buttons, read, write and
 * subscription events, data item changes and widget lifecycle. Subclasses override only the hooks
 * they need; any hook left alone does nothing. Dispose releases the held references by setting
 * them to null.
 */
using System;
using System.ComponentModel;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Client;
using SOLRELIO.UI;


namespace SOLRELIO.DeviceUI.Mediators
{
    public class WidgetMediatorBase
    {
        protected string _Name;
        protected WidgetDefinition _WidgetDefinition;
        /// <summary>
        /// Set from the constructor's dataConfiguration argument.
        /// </summary>
        protected IWidgetController _DeviceWidget;
        private IDPIContainer _Container;
        private IResourceProvider _StringProvider;

        #region Events
        #endregion

        #region Properties
        /// <summary>
        /// Unlike Name and StringProvider, the container can be replaced after construction through
        /// this setter.
        /// </summary>
        public IDPIContainer Container
        {
            get { return _Container; }
            set { _Container = value; }
        }

        public IResourceProvider StringProvider
        {
            get { return _StringProvider; }
        }

        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public IDevice Device { get; set; }

        public string Name
        {
            get { return _Name; }
        }

        #endregion
      
        #region Constructors

        /// <summary>
        /// Stores the three arguments as given, without null checks; container and device are
        /// supplied later through their properties.
        /// </summary>
        public WidgetMediatorBase(string name, 
            IWidgetController dataConfiguration,
            WidgetDefinition widgetDefinition)
        {
            _Name = name;
            _WidgetDefinition = widgetDefinition;
            _DeviceWidget = dataConfiguration;
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Initialize the DeviceMediator with the configured values.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// OnNext() invoked when Next button is clicked. 
        /// </summary>
        public virtual void OnNext()
        {
        }

        /// <summary>
        /// OnBack() is invoked when Back button is clicked.
        /// </summary>
        public virtual void OnBack()
        {
        }

        /// <summary>
        /// OnFinish() is invoked when Finish button is clicked.
        /// </summary>
        public virtual void OnFinish()
        {
        }

        /// <summary>
        /// OnCancel() is invoked when Cancel button is clicked. 
        /// </summary>
        public virtual void OnCancel()
        {
        }

        /// <summary>
        /// The event hooks from here on are empty in the base class, so an override need not call
        /// base to keep behaviour.
        /// </summary>
        public virtual void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        { }

        public virtual void BeforeWriteItems(object source, WriteItemsEventArgs eventArgs)
        {}

        /// <summary>
        /// Unlike the other read and write hooks, it receives the item collection directly rather
        /// than a sender and event arguments, so an override can inspect the items before the read.
        /// </summary>
        public virtual void BeforeReadItems(ItemCollection itemsToReadCollection)
        { }

        public virtual void AfterWriteItems(object source, ResultItemsEventArgs eventArgs)
        {}

        public virtual void AfterReadItems(object source, ResultValueItemsEventArgs eventArgs)
        { }
        public virtual void DataItemVisible(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void DeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void DataItemRemoved(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void DataItemHidden(object sender, DataItemEventArgs eventArgs)
        { }
        public virtual void DataItemEnabled(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void DataItemDisabled(object sender, DataItemEventArgs eventArgs)
        { }

        public virtual void DataItemAdded(object sender, DataItemEventArgs eventArgs)
        { }
        #endregion


        #region First Aid Requirement

        /// <summary>
        /// Lifecycle hooks with no base behaviour; subclasses override them to act on subscription
        /// setup, widget closing, activation and deactivation.
        /// </summary>
        public virtual void InitializeSubscription() { }
        public virtual void BeforeCloseWidget() { }
        public virtual void OnWidgetActivate() { }
        public virtual void OnWidgetDeactivate() { }

        #region IDisposable Overrides
        /// <summary>
        /// Calls the virtual overload with true so that subclass overrides of Dispose(bool) run,
        /// then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only drops references; none of the referenced objects is disposed here, so whoever
        /// created them must dispose them.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_WidgetDefinition != null)
                {
                    _WidgetDefinition = null;
                }
                if (_DeviceWidget != null)
                {
                    _DeviceWidget = null;
                }
                if (_Container != null)
                {
                    _Container = null;
                }
                if (_StringProvider != null)
                {
                    _StringProvider = null;
                }
            }
        }
        #endregion

        #endregion
    }
}
