using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Util;
using InversionOfControl;
using NLog;

namespace SOLRELIO.UI
{

    /// <summary>
    /// This class represents the behavior of the Widget.
    /// It plugs into the widget and allows for querying
    /// the widget's state. There should be no GUI dependencies
    /// here. 
    /// </summary>
    /// 
    public class WidgetController : IWidgetController , IDisposable 
    {
        #region Members
        /// <summary>
        /// This interface allows user to localize their properties.
        /// </summary>
        private ILocalizable _Localizable;

        /// <summary>
        /// RefreshAsyncResult 
        /// </summary>
        private IAsyncResult _RefreshAsyncResult;

        /// <summary>
        /// IsBelongToFeature 
        /// </summary>
        protected bool _IsBelongToFeature = false;

        #endregion

        #region Protected Members
        /// <summary>
        /// The Session ID is unique identefier for SCADA/Server to 
        /// recognize different clients. Client can send a same request
        /// multiple Client. Server will send all the requests with same
        /// session id together with the help of priority values.
        /// SessionID member will have value set on each HMI screen.
        /// </summary>
        protected Guid _SessionID = Guid.Empty;

        /// <summary>
        /// List of widget mediator associated with the widget.
        /// </summary>
        private List<IWidgetMediator> _WidgetMediators;
        /// <summary>
        /// Collections of items mediators.
        /// </summary>
        private MediatorCollection _MediatorCollection;
        #endregion

        #region Public Members

        /// <summary>
        ///  To contain the collection of operation
        /// </summary>
        public OperationCollection _OperationCollection;
        /// <summary>
        /// A hashtable to store collection of controls. 
        /// </summary>
        private Dictionary<string, List<IControl>> _ControlDictionary;
        /// <summary>
        ///  Number of subscription executed in a screen
        ///  whenever value changes on the screen
        /// </summary>
        private int _NumberOfSubscriptionExecuted = 0;
        /// <summary>
        /// To contain the collection of subscription.
        /// </summary>
        protected DeviceDataSubscriptionCollection _Subscriptions;
        /// <summary>
        /// Hash Table to store all the widget's object.
        /// </summary>
        private Dictionary<string, object> _ObjectCollections =
            new Dictionary<string, object>();

        /// <summary>
        /// List of features associated with the widget.
        /// </summary>
        protected List<string> _FeatureList = new List<string>();

        /// <summary>
        /// Binding item collection.
        /// </summary>
        protected DataItemCollection _BindableItemCollection = new DataItemCollection();
        /// <summary>
        /// Widget definition.
        /// </summary>
        private WidgetDefinition _Definition;

        #endregion

        #region Public Methods

        /// <summary>
        /// Help text changed event for widget controller.
        /// </summary>
        public event HelpTextChangedDelegate HelpTextChanged;

        /// <summary>
        /// Help label changed event for widget controller.
        /// </summary>
        public event HelpLabelChangedDelegate HelpLabelChanged;

        /// <summary>
        /// Save as PDF event for widget controller.
        /// </summary>
        public event SaveToPDFDelegate SaveAsPDF;

        /// <summary>
        /// Print event for widget controller.
        /// </summary>
        public event PrintDelegate OnPrint;

        /// <summary>
        /// Widget associated with the controller
        /// </summary>
        public IWidget Widget { get; set; }

        /// <summary>
        /// Device associated with the widget.
        /// </summary>
        public IDevice Device { get; set; }

        /// <summary>
        /// CanSubscribe - To identify whether the widget 
        /// can be subscribed.
        /// </summary>
        public bool IsSubscribable { get; set; }

        /// <summary>
        /// IsAutoStopAfterOneCompleRead -- Boolean flag to indicate
        /// whether the subscription needs to be stopped after
        /// one read. This value will be read from widget configuration
        /// and used while creating subscription. 
        /// </summary>
        public bool IsAutoStopAfterOneCompleRead { get; set; }

        /// <summary>
        /// Dictionary to map RelatedItem name to BindableItem  
        /// collection.
        /// This lookup will help to update related bindable data item.
        /// </summary>
        public Dictionary<string, List<DataItem>> RelatedItemToBindableItemMap { get; set; }
    

        /// <summary>
        /// Number of Subscription executed.
        /// </summary>
        public int NumberOfSubscriptionExecuted
        {
            get { return _NumberOfSubscriptionExecuted; }
        }

        /// <summary>
        /// WidgetSubscriptions - To get/Set the widget subscription.
        /// </summary>
        public DeviceDataSubscriptionCollection WidgetSubscriptions
        {
            get { return _Subscriptions; }
        }

        /// <summary>
        /// OperationCollection to get/set the collection of operations.
        /// </summary>
        public OperationCollection OperationCollection
        {
            get { return _OperationCollection; }
        }
        /// <summary>
        /// Name - To get the configuration name.
        /// </summary>
        public string Name
        {
            get { return Definition.Name; }
        }

        /// <summary>
        /// Resource Provider for widget controller
        /// </summary>
        public IResourceProvider ResourceProvider
        {
            get { return Device.ResourceProvider; }
        }

        /// <summary>
        /// IsDirty - To get whether the users have changed the value
        /// for any bindable items on the specific widget.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if( _BindableItemCollection != null )
                {
                    foreach( DataItem dataItem in _BindableItemCollection )
                    {
                        if( dataItem.IsHot )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// _WidgetDefinition - To get the widget definition.
        /// It allows widget to access the following properties
        /// </summary>
        public WidgetDefinition Definition
        {
            get { return _Definition; }
            set
            {
                _Definition = value;
                // Setting the definition also resets IsSubscribable from it, so a value set
                // earlier by hand is lost when the definition is assigned afterwards.
                IsSubscribable = _Definition.CanSubscribe;

            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the WidgetController class
        /// This constructor allows the user to access device configuration
        /// and contains the properties that are broader than a specific widget.
        /// </summary>
        /// <param name="context">
        /// Device which provides the details of the configuration
        /// usefule for a device and all it's widget.
        /// </param>
        public WidgetController( IDevice context )
        {
            Device = context;
            // A new session ID for each controller keeps this panel's requests separate, so
            // CancelRequests only cancels this panel's requests.
            _SessionID = Guid.NewGuid();
            _WidgetMediators = new List<IWidgetMediator>();
            _Subscriptions = new DeviceDataSubscriptionCollection();
            _ControlDictionary = new Dictionary<string, List<IControl>>();
            _OperationCollection = new OperationCollection();
            _MediatorCollection = new MediatorCollection();
            RelatedItemToBindableItemMap = new Dictionary<string, List<DataItem>>();
        }
        #endregion

        #region Public methods for IWidget

        /// <summary>
        /// Add a new control to the control dictionary .
        /// </summary>
        /// <param name="control">
        /// UIcontrol to be added to the dictionary
        /// </param>
        public void AddControl( IControl control )
        {
            if( _ControlDictionary == null )
            {
                return;
            }
            // Controls are grouped by definition name. GetControl returns the first control that
            // was added under a name.
            if( ! _ControlDictionary.ContainsKey( control.Definition.Name ) )
            {
                _ControlDictionary[control.Definition.Name] = new List<IControl>();
            }
            List<IControl> controlList = _ControlDictionary[control.Definition.Name];

            controlList.Add( control );
        }

        /// <summary>
        /// Remove a  control from  the control dictionary .
        /// </summary>
        /// <param name="control">
        /// UIcontrol to be Removed from the dictionary
        /// </param>
        public void RemoveControl( IControl control )
        {
            if( control != null )
            {
                if( _BindableItemCollection != null &&
                    _BindableItemCollection.Contains( control.Definition.Name ) )
                {
                    // Removing a control also drops the bindable item of the same name, and it
                    // removes every control registered under that name, not just this one.
                    _BindableItemCollection.Remove( control.Definition.Name );
                }

                if( _ControlDictionary != null &&
                     _ControlDictionary.ContainsKey( control.Definition.Name ) )
                {
                    _ControlDictionary.Remove( control.Definition.Name );
                }
            }
        }

        /// <summary>
        /// Allows a client to retrieve a reference to an object
        /// that the widget has one.
        /// </summary>
        /// <param name="name">Property Identifier</param>
        /// <returns>IControl object</returns>
        public virtual IControl GetControl( string name )
        {
            if( _ControlDictionary != null && _ControlDictionary.ContainsKey( name ) &&
                    _ControlDictionary[name].Count > 0 )
            {
                return _ControlDictionary[name][0];
            }
            return null;
        }

        /// <summary>
        /// Allows a client to retrieve a reference to an object
        /// that exactly match name and it's Type
        /// </summary>
        /// <param name="name">Property Identifier</param>
        /// <param name="controlType">Property Identifier</param>
        /// <returns>IControl object</returns>
        public virtual IControl GetControlByControlTtype( string name, string controlType )
        {
            IControl control = null;

            // The indexer throws KeyNotFoundException when no control is registered under this
            // name. Returns null when none of the controls has a type name that matches exactly.
            foreach( IControl controltemp in _ControlDictionary[name] )
            {
                if( controltemp.GetType().Name.Equals( controlType ) )
                {
                    control = controltemp;
                    break;
                }
            }
            return control;
        }

        /// <summary>
        /// Allows a client to retrieve the list of references to an object
        /// that the widget has one.
        /// </summary>
        /// <param name="name">Property Identifier</param>
        /// <returns>IControl object</returns>
        public List<IControl> GetControlList( string name )
        {
            if( _ControlDictionary != null && _ControlDictionary.ContainsKey( name ) )
            {
                return _ControlDictionary[name];
            }
            return null;
        }

        /// <summary>
        /// This method initializes the widget controller. It performs the following
        /// activities.
        /// 1. It loads the widget configuration
        /// 2. Populate the subscriber properties etc.
        /// </summary>
        public virtual void Initialize()
        {
            try
            {
                // Operations are registered before subscriptions and mediators, so a mediator's
                // Initialize can already find the widget's operations. An exception stops the
                // remaining steps, but it is only logged.
                InitializeOperations();
                InitializeSubscriptions();
                InitializeMediators();
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Initialize Exception occurred ", ex );
            }

        }

        /// <summary>
        /// This method will register the new operation.
        /// </summary>
        /// <param name="operation">Object of IOperation</param>
        public void RegisterOperation( IOperation operation )
        {
            if( _OperationCollection == null )
            {
                _OperationCollection = new OperationCollection();
            }

            _OperationCollection.Add( operation );
        }

        /// <summary>
        /// This method allows user to retrieve the type of operation
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IOperation GetOperation( string name )
        {
            if( _OperationCollection != null && _OperationCollection.Contains( name ) )
            {
                return _OperationCollection[name];
            }
            return null;
        }

        /// <summary>
        /// This method allows user to retrieve the type of operation.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IOperation GetOrCreateOperation( string name )
        {
            IOperation operation = null;

            try
            {
                try
                {
                    operation = GetOperation( name );
                }
                catch( Exception ex )
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                       "GetOrCreateOperation Exception occurred", ex );
                }

                // operation exist
                if( operation != null )
                {
                    return operation;
                }
                //return from _OperationCollection if operation exist
                // otherwise create the new operation
                Section section = Device.DeviceConfiguration.GetSection( "operationSection" );
                if( section != null )
                {
                    OperationDefinition operationDefinition = section.GetElement( name ) as OperationDefinition;
                    // An operation that is excluded by IncludeIf, or whose type fails to load, is
                    // not registered, and the second lookup returns null.
                    if( operationDefinition != null )
                    {
                        RegisterOperation( operationDefinition );
                    }

                }
                try
                {
                    operation = GetOperation( name );



                }
                catch( Exception ex )
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                       "Exception occurred while getting operation " + name, ex );
                }
            }
            catch( Exception ex )
            {
                // Any error is logged and null is returned. Callers treat null as operation not
                // found.
                Log.ErrorException("Error Occured while get or creating operation.",ex);
            }

            return operation;
        }

        /// <summary>
        /// Register the operation based on 
        /// OperationDefinition
        /// Check if Operation Definition can be included based on IncludeIf attribute
        /// and creae the operation object and add to _OperationCollection collection.
        /// </summary>
        /// <param name="operationDefinition">operation Definition</param>
        public void RegisterOperation( OperationDefinition operationDefinition )
        {
            // An empty IncludeIf always includes the definition. A non-empty one must match the
            // device feature set.
            if( ! string.IsNullOrEmpty( operationDefinition.IncludeIf ) &&
                     ! Device.IsFeatureSetMatch( operationDefinition.IncludeIf ) )
            {
                return;
            }
            try
            {
                // create the operation 
                Type operationType = TypeLoader.LoadType( operationDefinition.Type );
                // The container builds the operation type through its constructor, which can ask
                // for the controller under IWidgetController and for the definition under
                // OperationDefinition.
                CompactContainer container = new CompactContainer();
                // Register objects needed to create the operation
                if( this != null )
                {
                    IWidgetController dataConfiguration = this as IWidgetController;
                    container.AddComponentInstance( "deviceDataConfiguration", typeof( IWidgetController ),
                                                   dataConfiguration );
                }

                container.AddComponent( "Operation", typeof( IOperation ), operationType );
                // add operation Definition this will be used by operation to access the properties.
                container.AddComponentInstance( "operationDefinition", typeof( OperationDefinition ),
                                               operationDefinition );


                IOperation operation = container.Resolve<IOperation>();
                // Name and definition are set after construction as well, so operations whose
                // constructor does not take the definition still get it.
                operation.Name = operationDefinition.Name;
                operation.OperationDefinition = operationDefinition;
                // The operation collection keys by name. A second registration under an existing
                // name is handled by OperationCollection.Add, which is not shown.
                RegisterOperation( operation );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception occurred while registering the operation " + operationDefinition.Name, ex );
            }
        }

        /// <summary>
        /// 3.8.2  Refactor WidgetController.cs File
        /// Refactoring for DeviceConfiguration
        /// 
        /// Register multiple operations specified under OperationsDefinition
        /// </summary>
        /// <param name="operationsDefinition">operationsDefinition</param>
        public void RegisterOperations( OperationsDefinition operationsDefinition )
        {
            if( ! string.IsNullOrEmpty( operationsDefinition.IncludeIf ) &&
                 ! Device.IsFeatureSetMatch( operationsDefinition.IncludeIf ) )
            {
                return;
            }
            if( operationsDefinition.Children != null )
            {
                foreach( OperationDefinition operationDefinition in operationsDefinition.Children )
                {
                    RegisterOperation( operationDefinition );
                }
            }
        }

        /// <summary>
        /// Read operation xml node and register the operations
        /// </summary>
        protected void InitializeOperations()
        {
            try
            {
                if( Definition == null )
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "WidgetConfiguration is null " );
                    return;
                }

                // if widget definition support's Operation block
                if( Definition.ContainsElement( "Operations" ) )
                {
                    // Get the operation definition defined on widget level.
                    OperationsDefinition operationsDefinition =
                        Definition.GetElement( "Operations" ) as OperationsDefinition;
                    if( operationsDefinition != null )
                    {
                        RegisterOperations( operationsDefinition );
                    }
                }

                //operations
                if( Definition.IncludeStandardOperations )
                {
                    // Include directly from section
                    Section section = Device.DeviceConfiguration.GetSection( "operationSection" );
                    if( section != null )
                    {
                        // Only "Apply" is registered from the shared section here, and only when
                        // the widget has not defined its own operation with that name.
                        string[] standardOperationList = { "Apply"}; // Don't register cancel here as widget control create a new instance for cancel, rest standard operations are already included in deviceconfiguration

                        foreach( string strOperationName in standardOperationList )
                        {
                            // Widget-level operations are registered before this loop, so a
                            // widget's own "Apply" takes precedence over the standard one.
                            if( ! _OperationCollection.Contains( strOperationName ) )
                            {
                                OperationDefinition operationDefinition =
                                     section.GetElement( strOperationName ) as OperationDefinition;
                                if( operationDefinition != null )
                                {
                                    RegisterOperation( operationDefinition );
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }
        }

        /// <summary>
        /// This method subscribes an item.
        /// </summary>
        /// <param name="itemName">ItemName</param>
        public void SubscribeItem( string itemName )
        {
            // Each item gets one subscription named after it, added to _Subscriptions, so Subscribe
            // and UnSubscribe manage it. A second call for the same item does nothing.
            SubscribeItem( new Item( itemName ) );
        }

        /// <summary>
        /// This method subscribes an item.
        /// </summary>
        /// <param name="item">Name</param>
        public void SubscribeItem( Item item )
        {
            if( _Subscriptions.Contains( item.Name ) )
            {
                return;
            }
            IDeviceDataSubscription subscription =
                Device.CreateSubscription( item.Name, _SessionID );
            SubscribeItem( item, ref subscription );
            _Subscriptions.Add( subscription );
        }

        /// <summary>
        /// This method unsubscribe an item.
        /// </summary>
        /// <param name="itemName">Item Name</param>
        public void UnsubscribeItem( string itemName )
        {
            if( _Subscriptions != null && _Subscriptions.Contains( itemName ) )
            {
                // This removes by name from the collection of subscriptions, not an item from
                // inside a subscription. It is released from the device first, as UnSubscribe
                // does, since once out of the collection nothing else releases it.
                _Subscriptions[itemName].DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;
                Device.RemoveSubscription( _Subscriptions[itemName] );
                _Subscriptions.Remove( itemName );
            }
        }



        /// <summary>
        /// This method initializes the widget subscription.
        /// </summary>
        public virtual void InitializeSubscriptions()
        {
            if( Definition == null )
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "WidgetConfiguration is null " );
                return;
            }

            if( Definition.ContainsElement( "subscriptions" ) )
            {
                // to get top level subscriptions element
                SubscriptionCollctionDefinition subscriptionCollectionDefintion =
                    (Definition.GetElement( "subscriptions" ) as SubscriptionCollctionDefinition);


                if( subscriptionCollectionDefintion == null )
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              String.Format( "Subscription is not defined for {0} widget", Definition.Name ) );

                    return;
                }

                // all subscription will go here
                if(subscriptionCollectionDefintion.Children != null )
                {
                    foreach(SubscriptionDefinition subscriptionDefintion
                        in subscriptionCollectionDefintion.Children )
                    {
                        if(subscriptionDefintion != null )
                        {
                            CreateSubscription( subscriptionDefintion );
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Register Device value changed event for dataItem
        /// </summary>
        /// <param name="dataItem"></param>
        public void RegisterDeviceValueChangedEvent( DataItem dataItem )
        {
            if( dataItem != null )
            {

                // To remove two events  associate to database when there is a designer change or widget setting change.
                dataItem.UserChangedDataItem -= new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_UserChangedDataItem );
                dataItem.DeviceValueChanged -= new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_DeviceValueChanged );


            }
            // These lines run even when dataItem is null, so callers must pass a non-null item.
            dataItem.DeviceValueChanged +=
                            new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_DeviceValueChanged );
            dataItem.UserChangedDataItem +=
              new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_UserChangedDataItem );

            AddDataItem( dataItem );
        }

        /// <summary>
        /// This method create the subscription.
        /// </summary>
        /// <param name="subscriptionDefintion">
        /// Definition of subscription.
        /// </param>
        /// <returns>Subscription object</returns>
        public virtual IDeviceDataSubscription CreateSubscription( SubscriptionDefinition subscriptionDefintion )
        {
            IDeviceDataSubscription subscription =
                Device.CreateSubscription( Guid.NewGuid().ToString(), _SessionID );
            try
            {

                // Each subscription definition gets its own subscription with a new name, but all
                // share this controller's session ID, so CancelRequests can cancel them together.
                foreach( SubscribeItemDefination subscriptionItem in subscriptionDefintion.Children )
                {
                    if(subscriptionItem != null )
                    {
                        Item item = new Item( subscriptionItem.Name );
                        if( !string.IsNullOrEmpty( subscriptionItem.Label ) )
                        {
                            item.Label = subscriptionItem.Label;
                        }
                        
                        // add the item to subscription.
                        SubscribeItem( item, ref subscription );
                    }
                }
                // Settings are copied after the items are added. If adding an item throws, the
                // subscription is still returned but is never put into _Subscriptions.
                subscription.PublishingInterval = subscriptionDefintion.PublishingInterval;
                subscription.UpdateOneTime = subscriptionDefintion.UpdateOnce;
                subscription.Priority = subscriptionDefintion.Priority;
                subscription.IncludeIf = subscriptionDefintion.IncludeIf;
                subscription.IsDORTATRO = subscriptionDefintion.IsDORTATRO;
                _Subscriptions.Add( subscription );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }

            return subscription;
        }

        // S129
        /// <summary>
        ///  Add an item to subscription.
        ///  This method also take care of adding the dependent variable (item)
        /// to subscription.
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="subscription">Subscription</param>
        protected void SubscribeItem( Item item, ref IDeviceDataSubscription subscription )
        {
            // Don't add the item if its already there.
            if( subscription.ContainsItem( item.Name ) )
            {
                return;
            }
            // Check if this is a fixed unit variable.
            VariableDefinition variableDefinition = Device.GetVariableDefinition( item.Name );
            if( variableDefinition == null )
            {
                return;
            }
            if( variableDefinition is FixedUnitVariableDefinition )
            {
                return;
            }
            // Don't subscribe to other widgets bindable data items.
            if( variableDefinition.Source.Equals( "Screen" )
                 || variableDefinition.Source.Equals( "Application" ) )
            {
                return;
            }
            subscription.AddItem( item );

            // S129 : to include all the related variables to subscription.

            DataItem dataItem = GetItem( item.Name );
            if( dataItem != null )
            {
                foreach( Item relatedItem in dataItem.GetRelatedDataItems() )
                {
                    SubscribeItem( relatedItem, ref subscription );
                }
            }
        }

        /// <summary>
        /// This method allows user to register a mediator. 
        /// </summary>
        /// <param name="mediator"></param>
        public virtual void RegisterMediator( IWidgetMediator mediator )
        {
            if( _MediatorCollection != null && ! _MediatorCollection.Contains( mediator.Name ) )
            {
                _MediatorCollection.Add( mediator );
            }
        }

        /// <summary>
        /// This methods allows user to register the new 
        /// widget mediator.
        /// </summary>
        /// <param name="mediatorDefinition">
        /// Mediator definition. Its type should implement 
        /// the IMediator interface.
        /// </param>
        public void RegisterMediator( WidgetMediatorDefinition mediatorDefinition )
        {
            try
            {
                if( ! string.IsNullOrEmpty( mediatorDefinition.IncludeIf ) &&
                    ! Device.IsFeatureSetMatch( mediatorDefinition.IncludeIf ) )
                {
                    return;
                }
                Type mediatorType = TypeLoader.LoadType( mediatorDefinition.Type );
                if( mediatorType == null )
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "Unable to load the type " + mediatorDefinition.Type +
                        " part of mediator element " + mediatorDefinition.Name );
                    return;
                }

                CompactContainer container = new CompactContainer();
                container.AddComponentInstance( "name", mediatorDefinition.Name );
                // Register objects needed to create the operation
                if( this != null )
                {
                    container.AddComponentInstance( "dataConfiguration", typeof( IWidgetController ),
                                                   this as IWidgetController );
                }

                container.AddComponentInstance( "WidgetDefinition", typeof( WidgetDefinition ),
                                                                             this._Definition );
                container.AddComponent( "mediator",
                                                typeof( IWidgetMediator ), mediatorType );
                IWidgetMediator widgetMediator =
                    container.Resolve<IWidgetMediator>();
                widgetMediator.Device = Device;
                // _MediatorCollection skips a mediator whose name is already registered, but
                // _WidgetMediators still gets the new instance. In that case the two lists can
                // hold different instances for the same name.
                RegisterMediator( widgetMediator );
                // Initialize runs after the mediator is in both lists, so a mediator that reads or
                // writes during its own Initialize also gets its own Before and After calls.
                _WidgetMediators.Add( widgetMediator );
                widgetMediator.Initialize();
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }
        }

        /// <summary>
        /// 3.8.2 Refactor WidgetController.cs File
        /// Refactoring for device Configuration
        /// This method allows user to register multiple  widget mediators
        /// Checks if mediators definition can be included based on IncludeIf evaluation
        /// and register each widget mediators.
        /// </summary>
        /// <param name="mediatorsDefinition">Object of WidgetMediatorsDefinition</param>
        public void RegisterMediators( WidgetMediatorsDefinition mediatorsDefinition )
        {
            if( ! string.IsNullOrEmpty( mediatorsDefinition.IncludeIf ) &&
                ! Device.IsFeatureSetMatch( mediatorsDefinition.IncludeIf ) )
            {
                return;
            }

            if( mediatorsDefinition.Children != null )
            {
                foreach( WidgetMediatorDefinition mediatorDefinition in mediatorsDefinition.Children )
                {
                    RegisterMediator( mediatorDefinition );
                }
            }
        }


        private ICollection<IWidgetMediator> GetWidgetMediatorCollection()
        {
            List<IWidgetMediator> mediatorCollection = new List<IWidgetMediator>();
            try
            {
                if( Definition == null )
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "WidgetConfiguration is null " );
                    return mediatorCollection;
                }


                // if widget configuraion doesn't contain mediators element. return;
                if( ! Definition.ContainsElement( "Mediators" ) )
                {
                    return mediatorCollection;
                }

                // To register the mediators defined at widget level.
                WidgetMediatorsDefinition mediatorsDefinition = 
                    Definition.GetElement( "Mediators" ) as WidgetMediatorsDefinition;

                if( mediatorsDefinition == null )
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "WidgetMediatorsDefinition is null " );
                    return mediatorCollection;
                }

                // S2437: check if widget mediators definition can be include, if not return
                if( ! string.IsNullOrEmpty( mediatorsDefinition.IncludeIf ) &&
                      ! Device.IsFeatureSetMatch( mediatorsDefinition.IncludeIf ) )
                {
                    return mediatorCollection;
                }

                // Loop through all the mediator definitions
                if(mediatorsDefinition.Children != null )
                {
                    foreach(WidgetMediatorDefinition mediatorDefinition
                        in mediatorsDefinition.Children )
                    {
                        try
                        {
                            // Activation looks mediators up by name in _MediatorCollection, so a
                            // mediator that failed to load is logged and skipped and does not stop
                            // the others.
                            IWidgetMediator mediator =
                                _MediatorCollection[mediatorDefinition.Name];
                            if( mediator == null )
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                          "Could not find the mediator " + mediatorDefinition.Name );
                                continue;
                            }
                            mediatorCollection.Add( mediator );
                        }
                        catch( Exception ex )
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                              "Could not find the mediator " + mediatorDefinition.Name, ex );

                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }

            return mediatorCollection;
        }


        /// <summary>
        /// This method initialize the widget mediators. It performs the following
        /// activities.
        /// 
        /// 1. It verifies whether WidgetConfiguration element contains mediators node
        /// 2. This method allows user to override this method.
        /// </summary>
        protected void InitializeMediators()
        {
            if( Definition == null )
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                          "WidgetConfiguration is null " );
                return;
            }
            // if widget configuraion doesn't contain mediators element. return;
            if( ! Definition.ContainsElement( "Mediators" ) )
            {
                return;
            }
            // To register the mediators defined at widget level.
            WidgetMediatorsDefinition mediatorsDefinition = Definition.GetElement( "Mediators" ) as
                             WidgetMediatorsDefinition;
            RegisterMediators( mediatorsDefinition );
        }

        /// <summary>
        /// This method -- ProcessMenu - supports the following menu.
        /// a) Closing of current use case 
        ///                  - Launch a new use case in context  
        /// b) Closing of current use case
        ///                  - Launch a use case not in Context 
        /// c) Launch  use case
        ///                  - Not closing current use case
        /// </summary>
        /// <param name="menuDefinition">Menu Definition</param>
        public void ProcessMenu( MenuItemDefinition menuDefinition )
        {
            if( Device != null )
            {
                Device.LaunchUseCase( menuDefinition );
            }
        }

        /// <summary>
        /// This method will hide the specific layout
        /// </summary>
        /// <param name="layoutName">Layout Name</param>
        public void HideLayout( string LayoutName )
        {
            IControl layout = GetControl( LayoutName );
            if( layout != null )
            {
                // The layout is hidden first. Then every child item that is hot loses its flag and
                // takes back its device value, so edits on a hidden layout are not written later.
                HideControl( layout );
                // CQTE00878088-S2374: Clear hot item
                // on Hide of layout (show device value)
                if( layout.Definition.Children != null )
                {
                    foreach( ElementDefinition definition in layout.Definition.Children )
                    {
                        DataItem dataItem = GetItem( definition.Name );
                        if( dataItem != null )
                        {
                            dataItem.IsHot = false;
                            // A null device value leaves the user's value in place, but the item
                            // is still no longer hot.
                            if( dataItem.DeviceValue != null )
                            {
                                dataItem.Value = dataItem.DeviceValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method allows user to hide layouts specified
        /// in list
        /// </summary>
        /// <param name="toHideLayoutList">
        /// List of layouts to be hidden.
        /// </param>
        public void HideLayouts( params string[] toHideLayoutList )
        {
            Guard.ArgumentNotNull( toHideLayoutList, "toHideLayoutList" );
            foreach( string LayoutName in toHideLayoutList )
            {
                HideLayout( LayoutName );
            }
        }

        /// <summary>
        /// This method will show the specific layout.
        /// </summary>
        /// <param name="layoutName">Layout Name</param>
        public void ShowLayout( string LayoutName )
        {
            IControl layout = GetControl( LayoutName );
            if( layout != null )
            {
                ShowControl( layout );
            }
        }

        /// <summary>
        /// This method will show the group passed in parameter.
        /// </summary>
        /// <param name="toShowLayoutList">
        /// List of layouts to be shown.
        /// </param>
        public void ShowLayouts( params string[] toShowLayoutList )
        {
            Guard.ArgumentNotNull( toShowLayoutList, "toShowLayoutList" );
            foreach( string LayoutName in toShowLayoutList )
            {
                ShowLayout( LayoutName );
            }
        }

        /// <summary>
        /// This method will Enable the specific layout.
        /// </summary>
        /// <param name="layoutName">Layout Name</param>
        public void EnableLayout( string LayoutName )
        {
            IControl layout = GetControl( LayoutName );
            if( layout != null )
            {
                EnableControl( layout );
            }
        }

        /// <summary>
        /// This method allows user to enable layouts specified
        /// in list
        /// </summary>
        /// <param name="toEnableLayoutList">
        /// List of layouts to be enabled.
        /// </param>
        public void EnableLayouts( params string[] toEnableLayoutList )
        {
            Guard.ArgumentNotNull( toEnableLayoutList, "toEnableLayoutList" );
            foreach( string LayoutName in toEnableLayoutList )
            {
                EnableLayout( LayoutName );
            }
        }

        /// <summary>
        /// This method will Enable the specific layout
        /// </summary>
        /// <param name="layoutName">Layout Name</param>
        public void DisableLayout( string LayoutName )
        {
            IControl layout = GetControl( LayoutName );
            if( layout != null )
            {
                DisableControl( layout );
            }
        }

        /// <summary>
        /// This method allows user to Disable layouts specified
        /// in list
        /// </summary>
        /// <param name="toDisableLayoutList">
        /// List of layouts to be Disabled.
        /// </param>
        public void DisableLayouts( params string[] toDisableLayoutList )
        {
            Guard.ArgumentNotNull( toDisableLayoutList, "toDisableLayoutList" );
            foreach( string LayoutName in toDisableLayoutList )
            {
                DisableLayout( LayoutName );
            }
        }

        /// <summary>
        /// This method will undo hot items.
        /// It will clear all hot items.
        /// </summary>
        public void UndoEdits()
        {
            // get all the hot Items.
            ItemValueCollection itemValueCollection = GetHotItems();

            ItemCollection itemCollection = new ItemCollection();
            if( itemValueCollection != null )
            {
                foreach( ItemValue itemValue in itemValueCollection )
                {
                    // Names are collected before the hot flags are cleared, so the read below
                    // covers exactly the items that were undone.
                    itemCollection.Add( new Item( itemValue.Name ) );
                    ClearHotItem( itemValue.Name );
                }
            }
            // update the user interface.
            RefreshAsync( itemCollection );
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// AfterRead method.
        ///  User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="eventArgs">ResultValueItemsEventArgs object</param>
        private void OnAfterRead( ResultValueItemsEventArgs eventArgs )
        {
            try
            {
                foreach( IWidgetMediator mediator in _WidgetMediators )
                {
                    mediator.AfterReadItems( this, eventArgs );
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnAfterRead Exception occurred", ex );
            }
        }

        /// <summary>
        /// Call Before write method - it intern should call 
        /// the widget mediator's BeforeWrite
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="eventArgs">WriteItemsEventArgs object</param>
        private void OnBeforeWrite( WriteItemsEventArgs eventArgs )
        {
            try
            {
                foreach( IWidgetMediator mediator in _WidgetMediators )
                {
                    mediator.BeforeWriteItems( this, eventArgs );
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnBeforeWrite Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// AfterWrite method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="eventArgs">ResultItemsEventArgs object</param>
        private void OnAfterWrite( ResultItemsEventArgs eventArgs )
        {
            try
            {
                foreach( IWidgetMediator mediator in _WidgetMediators )
                {
                    mediator.AfterWriteItems( this, eventArgs );
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnAfterWrite Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// AfterSubscribe method.
        /// 
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="eventArgs">SubscriptionEvent object</param>
        public virtual void OnSubscribe( SubscriptionEvent eventArgs )
        {
            try
            {
                foreach( IWidgetMediator mediator in _WidgetMediators )
                {
                    mediator.AfterSubscribe( this, eventArgs );
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnSubscribe Exception occurred", ex );
            }
        }


        #endregion

        #region DataItemManager Members
        /// <summary>
        /// This method allow users to perform group refresh.
        /// </summary>
        /// <param name="collection">ItemCollection object</param>
        public void GroupRefreshSync( ItemCollection collection )
        {
            // An empty collection skips the read.
            if(collection.Count > 0 )
            {
                RefreshSync( collection );
            }
        }


        /// <summary>
        /// This method clear all the dirty item.
        /// </summary>
        /// <param name="itemName">Name</param>
        public void SetHotItem( string itemName )
        {
            try
            {
                DataItem dataItem = GetItem( itemName );
                if( dataItem != null )
                {
                    dataItem.IsHot = true;
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "SetHotItem Exception occurred", ex );
            }
        }

        ///<summary>
        /// Clear the dirty condition of a single item.
        /// </summary>
        /// <param name="item">Item to be cleared</param>
        public void SetHotItem( Item item )
        {
            SetHotItem( item.Name );
        }

        ///<summary>
        /// Clear the dirty flag of items in the collection.
        /// </summary>
        /// <param name="itemCollection"> Items collections.</param>
        public void SetHotItems( ItemCollection itemCollection )
        {
            if( itemCollection != null )
            {

                foreach( Item item in itemCollection )
                {
                    SetHotItem( item );
                }
            }
        }

        /// <summary>
        /// This method clear all the dirty item.
        /// </summary>
        /// <param name="itemName">Name</param>
        public void ClearHotItem( string itemName )
        {
            try
            {
                DataItem dataItem = GetItem( itemName );
                if( dataItem != null )
                {
                    dataItem.IsHot = false;
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception occurred while clearing hot item ", ex );
            }
        }

        ///<summary>
        /// Clear the dirty condition of a single item.
        /// </summary>
        /// <param name="item">Item to be cleared</param>
        public void ClearHotItem( Item item )
        {
            ClearHotItem( item.Name );
        }

        ///<summary>
        /// Clear the dirty flag of items in the collection.
        /// </summary>
        /// <param name="itemCollection"> Items collections.</param>
        public void ClearHotItems( ItemCollection itemCollection )
        {
            if( itemCollection != null )
            {

                foreach( Item item in itemCollection )
                {
                    ClearHotItem( item );
                }
            }
        }

        /// <summary>
        /// Clear all dirty items
        /// </summary>
        public void ClearAllHotItems()
        {
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    dataItem.IsHot = false;
                }
            }
        }

        /// <summary>
        ///  User will assume that all item has been written or read 
        ///  so they will perform update the ui by calling refresh.
        ///  
        ///  This function will help user to know whether the items list
        ///  has value been changed. They can call refresh ui only if ui
        ///  has value been changed. 
        ///  
        /// </summary>
        /// <returns></returns>
        public bool IsHot
        {
            get
            {
                if( _BindableItemCollection != null )
                {
                    foreach( DataItem dataItem in _BindableItemCollection )
                    {
                        if( dataItem.IsHot )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This method allows user to clear the items by data source.
        /// </summary>
        /// <param name="source"></param>
        public void ClearHotItemsBySource( string source )
        {
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    // "Screen" clears only non-device items. Any other source string clears hot
                    // device items that are not dependent, so dependent items stay hot.
                    if( source.Equals( "Screen" ) )
                    {
                        if( ! dataItem.IsDeviceItem && dataItem.IsHot )
                        {
                            dataItem.IsHot = false;
                        }
                    }
                    else // source is scada - i.e keep independ and dependent data item intransist
                    {
                        if( dataItem.IsHot && dataItem.IsDeviceItem && !dataItem.IsDependentItem ) // change for Dependent items 3.8.3
                        {
                            dataItem.IsHot = false;
                        }
                    }
                }
            }
        }

        ///<summary>
        /// Clear the dirty condition of a single item.
        /// </summary>
        /// <param name="itemResult">Item to be cleared</param>
        public void ClearHotItem( ItemResult itemResult )
        {
            ClearHotItem( itemResult.Name );
        }

        ///<summary>
        /// Clear the dirty flag of items in the collection based on result value.
        /// If item result value is Good, then reset dirty flag of item else value remani
        /// </summary>
        /// <param name="itemResultCollection"> Items collections.</param>
        public void ClearHotItems( ItemResultCollection itemResultCollection )
        {
            if( itemResultCollection != null )
            {
                foreach( ItemResult itemResult in itemResultCollection )
                {
                    ClearHotItem( itemResult );
                }
            }
        }

        /// <summary>
        /// Clear the highlight color condition of a single item.
        /// </summary>
        /// <param name="itemName">Name</param>
        public void ClearItemHighlight( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            if( dataItem != null )
            {
                dataItem.IsHighlight = false;
            }
        }

        ///<summary>
        ///Clear the highlight color condition of a single item.
        /// </summary>
        /// <param name="item">Item to be cleared </param>
        public void ClearItemHighlight( Item item )
        {
            ClearItemHighlight( item.Name );
        }

        ///<summary>
        /// Clear the highlight color flag of items in the collection.
        /// </summary>
        /// <param name="itemCollection"> Items collections.</param>
        public void ClearItemsHighlight( ItemCollection itemCollection )
        {
            if( itemCollection != null )
            {

                foreach( Item item in itemCollection )
                {
                    ClearItemHighlight( item );
                }
            }
        }

        /// <summary>
        /// Clear highlight color of all items
        /// </summary>
        public void ClearAllItemsHighlightColor()
        {
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    dataItem.IsHighlight = false;
                }
            }
        }

        /// <summary>
        /// This method create an item collection of DeviceItems to read
        /// i.e. IsDeviceItem = true.
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetDeviceItemToReadCollection()
        {
            ItemCollection collection = new ItemCollection();
            if( _BindableItemCollection == null )
            {
                return collection;
            }
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    // Items already covered by a subscription are skipped, because their values
                    // arrive through the subscription and reading them again would be a second
                    // request.
                    bool IsIncludedInSubscription = this.IsIncludedInSubscription( dataItem.Name );
                    if( dataItem.IsDeviceItem && !IsIncludedInSubscription
                        && ! collection.Contains( dataItem.Name ) )
                    {
                        collection.Add( dataItem.GetItemToRead() );
                    }
                }
            }

            return collection;
        } 

        /// <summary>
        /// This method create an item collection of DeviceItems to read
        /// i.e. IsDeviceItem = true.
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetDeviceItemToReadCollection(bool IsLoadConfigOperation)
        {
            ItemCollection collection = new ItemCollection();
            if (_BindableItemCollection != null)
            {
                foreach (DataItem dataItem in _BindableItemCollection)
                {
                    string modifiedDataItemName = string.Empty;
                    //if dataItem contains ModbusParamName , and if current device type is HART , then pass ModbusParamName by assigning 
                    if (!string.IsNullOrEmpty(dataItem.Definition.ModbusParamName) && Device.Identity.ProtocolType == "HART")
                    {
                        modifiedDataItemName = dataItem.Definition.Name;
                        dataItem.Definition.Name = dataItem.Definition.ModbusParamName;
                    }
                    // The subscription and duplicate checks use dataItem.Name while the definition
                    // name is swapped, so these checks may see the swapped name, depending on how
                    // Name is derived.
                    bool IsIncludedInSubscription = this.IsIncludedInSubscription(dataItem.Name);
                    if (dataItem.IsDeviceItem && !IsIncludedInSubscription
                        && !collection.Contains(dataItem.Name))
                    {
                        collection.Add(dataItem.GetItemToRead());
                    }
                    // An empty ModbusParamName means no swap took place and nothing needs to be
                    // restored.
                    if (!string.IsNullOrEmpty(modifiedDataItemName))
                    {
                        dataItem.Definition.Name = modifiedDataItemName;
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// This method will return true if the specific item to know whether
        /// item is included in subscription.
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        private bool IsIncludedInSubscription( string itemName )
        {
            bool result = false;
            // Don't read item if it going to subscribed.
            if(_Subscriptions != null )
            {
                foreach(IDeviceDataSubscription subscription in _Subscriptions )
                {
                    if(subscription != null )
                    {
                        result = subscription.ContainsItem( itemName );
                        if( result )
                            break;
                    }
                }
            }
            return result;
        }        

        /// <summary>
        /// This method will create an item collection of item which are 
        /// subscribed during initialization --widget.xml + screen.xml
        /// </summary>
        /// <returns>Item collection - which is part of Primary subscription</returns>
        public ItemCollection GetItemsToReadCollection()
        {
            return GetDeviceItemToReadCollection();
        }

        /// <summary>
        /// This method will create an item collection of item which are 
        /// subscribed during initialization --widget.xml + screen.xml
        /// </summary>
        /// <returns>Item collection - which is part of Primary subscription</returns>
        public ItemCollection GetItemsToReadCollection(bool IsLoadConfigOperation)
        {
            // The flag passed in is ignored here. This overload always asks for the collection
            // built with the HART name swap.
            return GetDeviceItemToReadCollection(true);
        }

        /// <summary>
        /// This method will create an item collection of item which are 
        /// subscribed during initialization --widget.xml + screen.xml
        /// </summary>
        /// <returns>Item collection - which is part of Primary subscription</returns>
        public ItemCollection GetItemsToSubscribeCollection()
        {
            return GetDeviceItemToReadCollection();
        }

        /// <summary>
        /// This method will return true if the widget can be subscribed.
        /// </summary>
        /// <returns>True, if widget can be subscribed else false.</returns>
        public bool CanSubscribe()
        {
            return IsSubscribable;
        }

        /// <summary>
        /// This method update the item value internal.
        /// It validate the parameters and update the items.
        /// </summary>
        /// <param name="valueResult">
        /// Object which has the name and value.
        /// </param>
        /// <param name="diagnosticInfo">Diagnostic error reason</param>
        private void UpdateItemValueInternal( ItemValueResult valueResult,
                            DiagnosticInfo diagnosticInfo )
        {
            // The item is looked up before related items are updated, but related items are
            // updated first, so dependents see the new value before the item itself raises its own
            // change.
            DataItem dataItem = GetItem( valueResult.Name );


            // Update dependentItems.

            if( RelatedItemToBindableItemMap.ContainsKey( valueResult.Name ) )
            {
                foreach( DataItem relatedItemToUpdate in RelatedItemToBindableItemMap[valueResult.Name] )
                {
                    relatedItemToUpdate.UpdateRelatedItem( valueResult );
                }
            }

            if( dataItem != null )
            {
                dataItem.SetDeviceValue( valueResult );
            }
        } 

        /// <summary>
        /// This method update the item value internal.
        /// It validate the parameters and update the items
        /// if its not dirty flag.
        /// </summary>
        /// <param name="valueResult">
        /// Object which has the name and value.
        /// </param>
        /// <param name="diagnosticInfo">Diagnostic error reason</param>
        private void UpdateItemValueIfNotChangedInternal( ItemValueResult valueResult,
                            DiagnosticInfo diagnosticInfo )
        {
            // This is because the update is performed
            // in two cycle. The first cycle entire UI will be updated
            // The second cycle different controls will be updated quickly
            // in that we need don't want to overwrite the users changed 
            // value.
            if( ! IsItemHot( valueResult.Name ) ||  Definition.UpdateHotItems )
            {
                UpdateItemValueInternal( valueResult, diagnosticInfo );
            }
        } 

        /// <summary>
        /// This method update the item values interanl.
        /// </summary>
        /// <param name="valueResultCollection">
        /// ItemValueResultCollection object
        /// </param>
        /// <param name="diagnosticInfoCollection">
        /// DiagnosticInfoCollection object.
        /// </param>
        private void UpdateItemsValueInternal( ItemValueResultCollection valueResultCollection,
                                DiagnosticInfoCollection diagnosticInfoCollection )
        {
            if( valueResultCollection != null )
            {
                foreach( ItemValueResult result in valueResultCollection )
                {
                    // check if the item exist in widget.
                    UpdateItemValueInternal( result, null );
                }
            }
        }

        /// <summary>
        /// This method update the item values if not changed interanl.
        /// </summary>
        /// <param name="valueResultCollection">
        /// ItemValueResultCollection object
        /// </param>
        /// <param name="diagnosticInfoCollection">
        /// DiagnosticInfoCollection object.
        /// </param>
        private void UpdateItemsValueIfNotChangedInternal( ItemValueResultCollection valueResultCollection,
                                                DiagnosticInfoCollection diagnosticInfoCollection )
        {
            if( valueResultCollection != null )
            {
                // An empty collection returns early, so mediators are not involved at all.
                if(valueResultCollection.Count <= 0 )
                    return;

              
                foreach( ItemValueResult result in valueResultCollection )
                {
                    // check if the item exist in widget.
                    UpdateItemValueIfNotChangedInternal( result, null );
                }
            }
        }

        /// <summary>
        /// This method update the value of item based on user specification
        /// This method can throughly used for any reaon. The derived class
        /// can override this method to customize the behavior to fit's his 
        /// need.
        /// </summary>
        /// <param name="valueResult">DataItemResult object</param>
        /// <param name="diagnosticInfo">DiagnosticInfo object</param>
        public void UpdateItemValue( ItemValueResult valueResult, DiagnosticInfo diagnosticInfo )
        {
            UpdateItemValueInternal( valueResult, diagnosticInfo );
        }

        /// <summary>
        /// This method update the value of matching items values
        /// and tooltip on user specification.
        /// </summary>
        /// <param name="valueResultCollection">
        /// ItemValueResultCollection object
        /// </param>
        /// <param name="diagnosticInfoCollection">
        /// DiagnosticInfoCollection object.
        /// </param>
        public virtual void UpdateItemsValue( ItemValueResultCollection valueResultCollection,
                                             DiagnosticInfoCollection diagnosticInfoCollection )
        {
            UpdateItemsValueInternal( valueResultCollection, diagnosticInfoCollection );
        }

        /// <summary>
        /// This method update the value of matching items if its not dirty flag.
        /// </summary>
        /// <param name="valueResult">DataItemResult object</param>
        /// <param name="diagnosticInfo">DiagnosticInfo object</param>
        public void UpdateItemValueIfNotChanged( ItemValueResult valueResult, DiagnosticInfo diagnosticInfo )
        {
            UpdateItemValueIfNotChangedInternal( valueResult, diagnosticInfo );
        }

        /// <summary>
        /// This method update the value of matching items if its not dirty flag.
        /// 
        /// This method can thoughly for any reason used. The derived class
        /// can override this method to customize the behavior to fit's his need.
        /// </summary>
        /// <param name="valueResultCollection">
        /// ItemValueResultCollection object
        /// </param>
        /// <param name="diagnosticInfoCollection">
        /// DiagnosticInfoCollection object.
        /// </param>
        public void UpdateItemsValueIfNotChanged( ItemValueResultCollection valueResultCollection,
                                             DiagnosticInfoCollection diagnosticInfoCollection )
        {
            UpdateItemsValueIfNotChangedInternal( valueResultCollection, diagnosticInfoCollection );
        }

        ///<summary>
        /// Update item value if write request succeed.
        /// </summary>
        /// <param name="itemResult">ItemResult</param>
        /// <param name="diagnosticInfo">DiagnosticInfo</param>
        public void UpdateItemWriteResultInternal( ItemResult itemResult, DiagnosticInfo diagnosticInfo )
        {
            // Only a good status clears the hot flag. A failed item stays hot so it is written
            // again next time.
            if( StatusCode.IsGood( itemResult.StatusCode ) )
            {
                ClearHotItem( itemResult );
            }
        }

        ///<summary>
        /// Update items value if write request succeed.
        /// </summary>
        /// <param name="itemResultCollection">ItemResultCollection</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfoCollection</param>
        public void UpdateItemsWriteResultInternal( ItemResultCollection itemResultCollection,
                                            DiagnosticInfoCollection diagnosticInfoCollection )
        {
            if( itemResultCollection != null )
            {
                foreach( ItemResult itemResult in itemResultCollection )
                {
                    UpdateItemWriteResultInternal( itemResult, null );

                }
            }
        }

        ///<summary>
        /// Update item value if write request succeed.
        /// </summary>
        /// <param name="itemResult">ItemResult</param>
        /// <param name="diagnosticInfo">DiagnosticInfo</param>
        public void UpdateItemWriteResult( ItemResult itemResult, DiagnosticInfo diagnosticInfo )
        {
            UpdateItemWriteResultInternal( itemResult, diagnosticInfo );
        }


        /// <summary>
        /// Update item value if write request succeed.
        /// </summary>
        /// <param name="itemResultCollection">ItemResultCollection</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfoCollection</param>
        public void UpdateItemsWriteResult( ItemResultCollection itemResultCollection,
                                    DiagnosticInfoCollection diagnosticInfoCollection )
        {
            UpdateItemsWriteResultInternal( itemResultCollection, diagnosticInfoCollection );
        }

        /// <summary>
        /// This method create the collection of item which are marked dirty.
        /// 
        /// 
        /// </summary>
        /// <returns>Returns the collection of hot item value.</returns>
        public ItemValueCollection GetHotItems()
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();

            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    if( dataItem.Definition != null )
                    {
                        // Device items go into the write set only when they have a value and are
                        // not dependent items. Screen-sourced items are included even when they
                        // have no value.
                        if( dataItem.IsHot && dataItem.Value != null && dataItem.IsDeviceItem && ! dataItem.IsDependentItem ) // device items and first level Dependent items in 3.8.3
                        {
                            itemValueCollection.Add( GetItemValue( dataItem ) );
                        }
                        // For items containing dataSource attribute as "Screen"
                        else if( dataItem.IsHot && dataItem.Definition.Source == "Screen" )
                        {
                            itemValueCollection.Add( GetItemValue( dataItem ) );
                        }
                    }
                }
            }

            return itemValueCollection;
        }

        /// <summary>
        /// This method will create the collection of item which are marked dirty.
        /// </summary>
        /// <param name="source">data source</param>
        /// <returns>Returns the collection of hot item value.</returns>
        public ItemValueCollection GetHotItemsBySource( string source )
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    //SCADA screen
                    // screen read /write items are not mandatory to save or perform write operation on navigating
                    if( source.Equals( "Screen" ) )
                    {
                        if( ! dataItem.IsDeviceItem && dataItem.IsHot )
                        {
                            itemValueCollection.Add( GetItemValue( dataItem ) );
                        }
                    }
                    else // source is scada - i.e keep independ and dependent data item intransist
                    {
                        if( dataItem.IsHot && dataItem.IsDeviceItem && ! dataItem.IsDependentItem )  // change for Dependent items 3.8.3
                        {
                            itemValueCollection.Add( GetItemValue( dataItem ) );
                        }
                    }
                }
            }
            return itemValueCollection;
        }

        /// <summary>
        /// This method allows user to set the hot items.
        /// </summary>
        /// <param name="dataItem">DataItem object</param>
        /// <returns>Returns collection of ItemValue.</returns>
        public ItemValue GetItemValue( DataItem dataItem )
        {
            return dataItem.GetWritableValue();
        }

        /// <summary>
        /// This method allows user to retrieve IItemValue object.
        /// </summary>
        /// <param name="itemName">Item Name</param>
        /// <returns>Returns IItemValue object</returns>
        public ItemValue GetItemValue( string itemName )
        {
            DataItem dataItem = GetItem( itemName );

            if( dataItem != null )
            {
                return GetItemValue( dataItem );
            }
            return null;

        }

        public ItemValue GetItemValue( Item item )
        {
            return GetItemValue( item.Name );

        }

        /// <summary>
        /// This method create a collection of all items associated with the widget.
        /// </summary>
        /// <returns></returns>
        public ItemValueCollection GetAllItemValueCollection()
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();

            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    itemValueCollection.Add( GetItemValue( dataItem ) );
                }
            }
            return itemValueCollection;
        }
        #endregion

        #region IWCTController: Data Item manipulation
        /// <summary>
        /// This method give access to retrieve the 
        /// bindableDataItem colletion.
        /// </summary>
        public DataItemCollection BindableItemCollection
        {
            get
            {
                return _BindableItemCollection;
            }
            set
            {
                _BindableItemCollection = value;
            }
        }

        /// <summary>
        /// This method allows user to evaluate whether specific item is hot (i.e.
        /// in dirty state).
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <returns>
        /// Returns true when the DataItem value has been 
        /// changed but not flushed or if the DataItem value has been changed 
        /// by user.
        /// </returns>
        public bool IsItemHot( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            // An unknown name counts as not hot.
            return dataItem != null && dataItem.IsHot;
        }

        /// <summary>
        /// This method allow user to retrieve the specific 
        /// bindable item.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <returns>DataItem object</returns>
        public DataItem GetItem( string itemName )
        {
            // A null or empty name returns null without touching the collection.
            if( ! string.IsNullOrEmpty( itemName ) && _BindableItemCollection != null &&
                 _BindableItemCollection.Contains( itemName ) )
            {
                return (_BindableItemCollection[itemName] as DataItem);
            }

            return null;
        }

        /// <summary>
        /// This method allows use to show specific item
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        public void ShowItem( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            if( dataItem != null )
            {
                ShowItem( dataItem );
            }
        }

        /// <summary>
        /// This method allow user to show items specified
        /// in the list
        /// </summary>
        /// <param name="toShowItemList">
        /// List of items that need to be shown.
        /// </param>
        public void ShowItems( params string[] toShowItemList )
        {
            Guard.ArgumentNotNull( toShowItemList, "toShowItemList" );
            foreach( string itemName in toShowItemList )
            {
                ShowItem( itemName );
            }
        }

        ///<summary>
        ///Show the data item
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        public void ShowItem( DataItem dataItem )
        {
            if( dataItem != null )
            {
                dataItem.Visible = true;
            }
        }

        /// <summary>
        /// This method allows user to hide specific item
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        public void HideItem( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            if( dataItem != null )
            {
                HideItem( dataItem );
            }
        }

        /// <summary>
        /// This method allow user to items specified
        /// in the list
        /// </summary>
        /// <param name="toHideItemList">
        /// List of items that need to be hidden.
        /// </param>
        public void HideItems( params string[] toHideItemList )
        {
            Guard.ArgumentNotNull( toHideItemList, "toHideItemList" );
            foreach( string itemName in toHideItemList )
            {
                HideItem( itemName );
            }
        }

        ///<summary>
        /// Hide the data item
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        public void HideItem( DataItem dataItem )
        {
            if( dataItem != null )
            {
                dataItem.Visible = false;
            }
        }

        /// <summary>
        /// This method allow user to enable specific item
        /// 
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        public void EnableItem( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            if( dataItem != null )
            {
                EnableItem( dataItem );
            }
        }

        /// <summary>
        /// This method allow user to enable the specified item.
        /// 
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        public void EnableItem( DataItem dataItem )
        {
            if( dataItem != null )
            {
                dataItem.Enabled = true;
            }
        }

        /// <summary>
        /// This method allow user to enable items specified
        /// in the list.
        /// </summary>
        /// <param name="toEnableItemList">
        /// list of items that need to be enabled.
        /// </param>
        public void EnableItems( params string[] toEnableItemList )
        {
            Guard.ArgumentNotNull( toEnableItemList, "toEnableItemList" );
            foreach( string itemName in toEnableItemList )
            {
                EnableItem( itemName );
            }
        }

        /// <summary>
        ///  This method allow user to disable specific item
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        public void DisableItem( string itemName )
        {
            DataItem dataItem = GetItem( itemName );
            if( dataItem != null )
            {
                DisableItem( dataItem );
            }
        }

        /// <summary>
        /// This method allow user to disable the specified item.
        /// 
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        public void DisableItem( DataItem dataItem )
        {
            if( dataItem != null )
            {
                dataItem.Enabled = false;
            }
        }


        /// <summary>
        /// This method allow user to disable items specified
        /// in the list.
        /// </summary>
        /// <param name="toDisableItemList">
        /// list of items that need to be disabled
        /// </param>
        public void DisableItems( params string[] toDisableItemList )
        {
            Guard.ArgumentNotNull( toDisableItemList, "toDisableItemList" );
            foreach( string itemName in toDisableItemList )
            {
                DisableItem( itemName );
            }
        }

        /// <summary>
        /// Enable the control associated with the specified UIControl.
        /// </summary>
        /// <param name="control">UI control</param>
        public void EnableControl( IControl control )
        {
            if( control != null )
            {
                control.Enabled = true;
            }
        }

        /// <summary>
        /// Disable the control associated with the specified UIControl.
        /// </summary>
        /// <param name="control">UI control</param>
        public void DisableControl( IControl control )
        {
            if( control != null )
            {
                control.Enabled = false;
            }
        }

        /// <summary>
        /// Enable the control associated with the specified UIControl.
        /// </summary>
        /// <param name="control">UIControl</param>
        public void ShowControl( IControl control )
        {
            if( control != null )
            {

                control.Visible = true;
            }
        }

        /// <summary>
        /// Disable the control associated with the specified UIControl.
        /// </summary>
        /// <param name="control">UIControl</param>
        public void HideControl( IControl control )
        {
            if( control != null )
            {

                control.Visible = false;
            }
        }

        /// <summary>
        /// This method allow user to retrieve the specific group.
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <returns>Refernce to IControl object</returns>
        public IControl GetGroup( string groupName )
        {
            return GetControl( groupName );
        }

        /// <summary>
        /// This method allow user to hide specific group.
        /// </summary>
        /// <param name="groupName">group name</param>
        public void HideGroup( string groupName )
        {
            IControl control = GetControl( groupName );
            if( control != null )
            {
                HideControl( control );
            }
        }

        /// <summary>
        /// This method allow user to hide the group passed in parameter.
        /// </summary>
        /// <param name="toHideGroupList">
        /// list of groups to be hidden.
        /// </param>
        public void HideGroups( params string[] toHideGroupList )
        {
            Guard.ArgumentNotNull( toHideGroupList, "toHideGroupList" );
            foreach( string groupName in toHideGroupList )
            {
                HideGroup( groupName );
            }
        }

        /// <summary>
        /// This method allow user to show specific group.
        /// </summary>
        /// <param name="groupName">group name</param>
        public void ShowGroup( string groupName )
        {
            IControl control = GetControl( groupName );
            if( control != null )
            {
                ShowControl( control );
            }
        }

        /// <summary>
        /// This method allow user to show the group passed in parameter.
        /// </summary>
        /// <param name="toShowGroupList">
        /// list of groups to be shown.
        /// </param>
        public void ShowGroups( params string[] toShowGroupList )
        {
            Guard.ArgumentNotNull( toShowGroupList, "toShowGroupList" );
            foreach( string groupName in toShowGroupList )
            {
                ShowGroup( groupName );
            }
        }

        /// <summary>
        /// This method allow user to enable the specific group
        /// </summary>
        /// <param name="groupName">
        /// Enable the group specified.
        /// </param>
        public void EnableGroup( string groupName )
        {
            IControl control = GetControl( groupName );
            if( control != null )
            {
                EnableControl( control );
            }
        }

        /// <summary>
        /// This method allow user to enable the groups specified in 
        /// the list.
        /// </summary>
        /// <param name="toEnableGroupList">
        /// list of groups to be enabled.
        /// </param>
        public void EnableGroups( params string[] toEnableGroupList )
        {
            Guard.ArgumentNotNull( toEnableGroupList, "toEnableGroupList" );
            foreach( string groupName in toEnableGroupList )
            {
                EnableGroup( groupName );
            }
        }

        /// <summary>
        /// This method will disable the groups specified.
        /// </summary>
        /// <param name="groupName">
        /// Name of the group to be hidden.
        /// </param>
        public void DisableGroup( string groupName )
        {
            IControl control = GetControl( groupName );
            if( control != null )
            {
                DisableControl( control );
            }
        }

        /// <summary>
        /// This method allows user to disable the specific
        /// groups.
        /// </summary>
        /// <param name="toDisableGroupList">
        /// list of groups to be disabled.
        /// </param>
        public void DisableGroups( params string[] toDisableGroupList )
        {
            Guard.ArgumentNotNull( toDisableGroupList, "toDisableGroupList" );
            foreach( string groupName in toDisableGroupList )
            {
                DisableGroup( groupName );
            }
        }

        /// <summary>
        /// Enable or disable the collection of group.
        /// </summary>
        /// <param name="value">True to enable, false to disable</param>
        /// <param name="toEnableOrDisableGroupList">
        /// List of groups to be enabled or disabled.
        /// </param>
        public void EnableOrDisableGroups( bool value, params string[] toEnableOrDisableGroupList )
        {
            if( value )
            {
                EnableGroups( toEnableOrDisableGroupList );
            }
            else
            {
                DisableGroups( toEnableOrDisableGroupList );
            }
        }

        /// <summary>
        /// This method allows user to retrieve all the writeable items
        /// from the bindable items.
        /// </summary>
        /// <param name="bindableItemCollection">DataItemCollection object</param>
        /// <returns>ItemValueCollection object</returns>
        public ItemValueCollection GetWritableItems( DataItemCollection bindableItemCollection )
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();
            if( bindableItemCollection != null )
            {
                foreach( DataItem item in bindableItemCollection )
                {
                    itemValueCollection.Add( GetItemValue( item ) );
                }
            }
            return itemValueCollection;
        }

        /// <summary>
        /// This method will write the item value to items.
        /// </summary>
        /// <param name="bindableItemCollection">
        /// DataItemCollection which needs to be updated.
        /// </param>
        public StatusCode WriteItems( DataItemCollection bindableItemCollection )
        {
            ItemValueCollection collection = GetWritableItems( bindableItemCollection );
            return WriteItems( collection );
        }

        ///<summary>
        /// This method will write the item and wait for 
        /// result.
        /// </summary>
        /// <param name="bindableItemCollection">
        /// List of items.
        /// </param>
        public StatusCode WriteSync( DataItemCollection bindableItemCollection )
        {
            return WriteItems( bindableItemCollection );
        }

        /// <summary>
        /// Asynchronous write request. Returns immediately irrespctive
        /// of the success or falure for all bindable items.
        /// Return status code is for the write request not for response of device.
        /// </summary>
        /// <param name="dataItemCollection">
        /// List of items.
        /// </param>
        public StatusCode WriteAsync( ItemValueCollection dataItemCollection )
        {
            StatusCode statusCode;
            // The collection passed in is written.
            statusCode = WriteItems( dataItemCollection );
            return statusCode;
        }

        /// <summary>
        ///  This method allows to write one single item.
        /// </summary>
        /// <param name="dataItem">DataItem object</param>
        public StatusCode WriteItem( DataItem dataItem )
        {

            ItemValueCollection valueCollection = new ItemValueCollection();
            valueCollection.Add( GetItemValue( dataItem ) );
            StatusCode statusCode = WriteItems( valueCollection );

            // The hot flag is cleared only when the overall write status is good.
            if(StatusCode.IsGood(statusCode) )
            {
                ClearHotItem( dataItem.Name );
            }
            return statusCode;
        }

        /// <summary>
        /// Asynchronous write request. Returns immediately irrespctive
        /// of the success or falure for all bindable items.
        /// Return status code is for the write request not for response of device.
        /// </summary>
        /// <param name="bindableItemCollection">
        /// List of items.
        /// </param>
        public StatusCode WriteAsync( DataItemCollection bindableItemCollection )
        {
            StatusCode statusCode;

            ItemValueCollection dataItemCollection =
               GetWritableItems( bindableItemCollection );
            statusCode = WriteAsync( dataItemCollection );
            return statusCode;
        }

        /// <summary>
        /// This method will write the item value to corresponding items.
        /// </summary>
        /// <param name="valueCollection"></param>
        public StatusCode WriteItems( ItemValueCollection valueCollection )
        {
            // Check if the write operation has value to be written.
            if( valueCollection.Count == 0 )
            {
                // An empty collection returns Good without calling the mediators or the device.
                return StatusCode.Good;
            }
            StatusCode statusCode;
            // To further processing before write operation.
            OnBeforeWrite( valueCollection );
            ItemResultCollection resultCollection;
            DiagnosticInfoCollection diagnosticCollection;
            statusCode = Device.Write( new OperationContext(), valueCollection, out resultCollection,
                                       out diagnosticCollection );
            OnAfterWrite( new ResultItemsEventArgs( statusCode, resultCollection, diagnosticCollection ) );
            return statusCode;
        }
        /// <summary>
        /// This method is similar to GetWritbleItems, except that it get the hot
        /// items.
        /// </summary>
        /// <param name="bindableItemCollection">bindable data item collection</param>
        /// <returns>ItemValueCollection object</returns>
        public ItemValueCollection GetHotItems( DataItemCollection bindableItemCollection )
        {
            ItemValueCollection itemValueCollection = new ItemValueCollection();
            if( bindableItemCollection != null )
            {
                foreach( DataItem item in bindableItemCollection )
                {
                    // Only hot items are returned.
                    if( item.IsHot )
                    {
                        itemValueCollection.Add( GetItemValue( item ) );
                    }
                }
            }
            return itemValueCollection;
        }

        /// <summary>
        /// This method will write the item value of hot item to corresponding items.
        /// </summary>
        /// <param name="bindableItemCollection"></param>
        public StatusCode WriteHotItems( DataItemCollection bindableItemCollection )
        {

            // Get the collection of hot items.
            ItemValueCollection itemValueCollection =
                GetHotItems( bindableItemCollection );
            return WriteHotItems( itemValueCollection );
        }


        ///<summary>
        /// This method will take care of writing all hot items to it's properties. This will be performed asynchronusly
        /// </summary>
        /// <returns>Status code</returns>
        public StatusCode WriteHotItems()
        {
            ItemValueCollection itemValueCollection =
               GetHotItems();

            return WriteHotItems( itemValueCollection );
        }

        public StatusCode WriteHotItemsAsync( int priority )
        {
            ItemValueCollection itemValueCollection = GetHotItems();
            if( itemValueCollection.Count == 0 )
            {
                // This is the one write path that reports an empty set as BadNothingToDo rather
                // than Good.
                return StatusCode.BadNothingToDo;
            }
            OnBeforeWrite( itemValueCollection );
            // The asynchronous result is not kept. Completion is handled only in
            // DeviceWriteCallback, which clears the hot flags and reads the widget again.
            DeviceReadWriteAsyncResult writeAsyncResult = Device.WriteAsync( new OperationContext() { Priority = priority }, itemValueCollection, DeviceWriteCallback ) as DeviceReadWriteAsyncResult;
            // Good here only means the request was queued, not that the device accepted the
            // values.
            StatusCode result = StatusCode.Good;
            return result;
        }

        ///<summary>
        /// This method will write the item value of hot item to corresponding items.
        /// </summary>
        /// <param name="valueCollection"></param>
        public StatusCode WriteHotItems( ItemValueCollection valueCollection )
        {
            // Check if the write operation has value to be written.
            if( valueCollection.Count == 0 )
            {
                return StatusCode.Good;
            }

            StatusCode statusCode;
            // To further processing before write operation.
            OnBeforeWrite( valueCollection );
            ItemResultCollection resultCollection;
            DiagnosticInfoCollection diagnosticCollection;
            statusCode = Device.Write( new OperationContext(), valueCollection,
                                        out resultCollection, out diagnosticCollection );

            // S128
            OnAfterWrite( new ResultItemsEventArgs( statusCode, resultCollection, diagnosticCollection ) );

            // COS implementation and UES.
            if( resultCollection != null )
            {
                foreach( ItemResult itemResult in resultCollection )
                {
                    DataItem dataItem = GetItem( itemResult.Name );

                    if( dataItem != null )
                    {
                        if(StatusCode.IsGood(itemResult.StatusCode))
                        {
                            // A good result marks the item clean. An error result only sets the
                            // status and leaves it hot, so the user's value stays for a retry. A
                            // result that is neither good nor error changes nothing.
                            dataItem.Status = IOStatus.Good ;
                            dataItem.IsHot = false;

                        }
                        else if(StatusCode.IsError(itemResult.StatusCode))
                        {
                            dataItem.Status = IOStatus.Error;

                        }
                    }
                }
            }

            // The whole widget is read again after the write, so the screen shows what the device
            // actually accepted.
            RefreshSync();
            return statusCode;
        }
        #endregion

        #region IWCTController: Read Operation
        ///<summary>
        /// This method return the processed collection to read.
        /// 
        /// What does it mean by processed collection.
        /// The input collection is processed to have filtered value.
        /// Incase the device support may have different behaviour for
        /// different device. 
        /// 
        /// In the case of HMI its just 1 to 1 mapping.
        /// 
        /// In case of LES-Sublink we perform the read in two step mechansim
        /// 
        /// a) ConfigurationRead which using the configurationitem in widget
        ///         -> This will populate the port id aviable on the device.
        /// 
        /// b) Read Using the item in widget. We need to perform the filtering
        ///     and update the item with the port id before we can perform 
        ///     actual read.
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetPortAndPositionRawItemsToRead()
        {
            ItemCollection collection = new ItemCollection();

            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    if( dataItem.Value != null )
                    {
                        collection.Add( dataItem.GetItemToRead() );
                    }
                }
            }
            return collection;
        }

        ///<summary>
        /// This method return the processed collection to read.
        /// 
        /// What does it mean by processed collection.
        /// The input collection is processed to have filtered value.
        /// Incase the device support may have different behaviour for
        /// different device. 
        /// 
        /// In the case of HMI its just 1 to 1 mapping.
        /// 
        /// In case of LES-Sublink we perform the read in two step mechansim
        /// 
        /// a) ConfigurationRead which using the configurationitem in widget
        ///         -> This will populate the port id aviable on the device.
        /// 
        /// b) Read Using the item in widget. We need to perform the filtering
        ///     and update the item with the port id before we can perform 
        ///     actual read.
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetPortItemsToRead()
        {
            ItemCollection collection = new ItemCollection();

            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    // Items whose name contains "PositionRaw" are left out of the port read. Items
                    // with a null value are also skipped.
                    if( dataItem.Value != null && ! dataItem.Name.Contains( "PositionRaw" ) )
                    {
                        collection.Add( dataItem.GetItemToRead() );
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// This method creates the collection of items to read
        /// from the specified bindable data items.
        /// </summary>
        /// <param name="itemsToRefresh">
        /// Bindable data items to be read.
        /// </param>
        /// <returns>ItemCollection object</returns>
        public ItemCollection GetItemsToReadFromBindableCollection( DataItemCollection itemsToRefresh )
        {
            ItemCollection collection = new ItemCollection();
            if( itemsToRefresh != null )
            {
                foreach( DataItem dataItem in itemsToRefresh )
                {
                    collection.Add( dataItem.GetItemToRead() );
                }
            }
            return collection;
        }

        /// <summary>
        /// This method is performing read operation.
        /// 
        /// Since it can throughy used in custom widget.
        /// This method needs to be virtual so that the 
        /// custom widget can override this method and
        /// provide custom behaviour (if there is any reqd).
        /// </summary>
        /// <param name="itemsToRefresh">
        /// DataItemCollection object.
        /// </param>
        public void RefreshSync( DataItemCollection itemsToRefresh )
        {
            ItemCollection itemCollection = GetItemsToReadFromBindableCollection( itemsToRefresh );
            RefreshSync( itemCollection );
        }

        /// <summary>
        /// This method is performing read operation.
        /// 
        /// Since it can throughy used in custom widget.
        /// This method needs to be virtual so that the 
        /// custom widget can override this method and
        /// provide custom behaviour (if there is any reqd).
        /// </summary>
        /// <param name="itemsToRead">
        /// ItemCollection object.
        /// </param>
        public void RefreshSync( ItemCollection itemsToRead )
        {
            ItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection  diagnosticCollection = null;
            OnBeforeRead( itemsToRead );
            StatusCode statusCode = Device.Read( new OperationContext(), 
                itemsToRead, out resultCollection, out diagnosticCollection );
            // A fresh diagnostics collection is passed in place of the one the read returned. The
            // read's diagnostics only reach mediators through the ReadResponse.
            UpdateItemsValue( resultCollection, new DiagnosticInfoCollection() );
            ReadResponse readResponse =
                new ReadResponse( statusCode, resultCollection, diagnosticCollection );
            OnAfterRead( readResponse );
        }

        ///<summary>
        /// This method perform synchronous refresh depending on property "IsSubscribable".
        /// if IsSubscribable is true then subscription will be elignble for update else synchronous 
        /// refresh will be performed.
        /// </summary>
        public void RefreshSync()
        {
            ItemCollection collection = GetItemsToReadCollection();

            // An empty set skips the device read completely, so mediators get no before or after
            // read calls either.
            if(collection.Count > 0 )
            {
                RefreshSync( collection );
            }
            // need to check whether device is disconnect another read
            //  will throw an exception.
        }

        /// <summary>
        /// This method refreshes item collection synchronously and returns the
        /// status code.
        /// 
        /// </summary>
        /// <param name="statusCode">Status returned by the read request.</param>
        public void RefreshSync( out StatusCode statusCode )
        {
            // Good is the result when there is nothing to read.
            statusCode = StatusCode.Good;
            ItemCollection collection = GetItemsToReadCollection();
            if(collection.Count > 0 )
            {
                RefreshSync( collection, out statusCode );
            }
        }

        /// <summary>
        /// This method refreshes item collection synchronously and returns the
        /// status code.
        /// 
        /// </summary>
        /// <param name="statusCode">Status returned by the read request.</param>
        public void RefreshSync( out StatusCode statusCode, bool IsLoadConfigOperation )
        {
            statusCode = StatusCode.Good;
            ItemCollection collection = GetDeviceItemToReadCollection( IsLoadConfigOperation );
            if( collection.Count > 0 )
            {
                RefreshSync( collection, out statusCode );
            }
        }


        /// <summary>
        /// This method is a extended version of RefreshSync which read the 
        /// specified items and also returns the status returned by the read request
        /// operation.
        /// </summary>
        /// <param name="itemsToRead"></param>
        /// <param name="statusCode"></param>
        public void RefreshSync( ItemCollection itemsToRead, out StatusCode statusCode )
        {
            ItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection diagnosticCollection = null;
            OnBeforeRead( itemsToRead );
            statusCode = Device.Read( new OperationContext(), itemsToRead,
                         out resultCollection, out diagnosticCollection );
            UpdateItemsValue( resultCollection, new DiagnosticInfoCollection() );
            ReadResponse response =
                new ReadResponse( statusCode, resultCollection, diagnosticCollection );
            OnAfterRead( response );
        }

        /// <summary>
        /// This method is the async version of RefreshSync.
        /// 
        /// </summary>
        /// <param name="itemsToRefresh"></param>
        public void RefreshAsync( DataItemCollection itemsToRefresh )
        {
            ItemCollection itemCollection = GetItemsToReadFromBindableCollection( itemsToRefresh );
            if(itemCollection.Count > 0 )
            {
                RefreshAsync( itemCollection );
            }
        }

        /// <summary>
        ///  This method will perform read request for the collection
        ///  of items available in  the read Response.
        /// </summary>
        /// <param name="itemsToRead">
        /// ItemCollection object.
        /// </param>
        public virtual void RefreshAsync( ItemCollection itemsToRead )
        {
            // A null collection is not caught here and goes on to the mediators and the device.
            // Only an empty, non-null collection returns early.
            if( itemsToRead != null && itemsToRead.Count == 0 )
            {
                return;
            }
            OnBeforeRead( itemsToRead );

            // Priority 1 and the session ID are fixed here. The session lets CancelRequests drop
            // this read when the widget closes.
            _RefreshAsyncResult = Device.ReadAsync( new OperationContext() { Priority = 1, SessionID = _SessionID },  itemsToRead,
                response =>
                {
                    try
                    {
                        // Device variables are updated before the widget items, so code reacting
                        // to variable changes and the widget items both see the new value.
                        UpdateVariableCollection( response.ResultCollection );
                        UpdateItemsValue( response.ResultCollection, new DiagnosticInfoCollection() );
                        OnAfterRead( response );
                    }
                    catch( Exception ex )
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                          "Error while processing RefreshAsync callback ", ex )             ;
                    }
                } );
        }

        /// <summary>
        /// This method update the updated value to the device variables
        /// </summary>
        /// <param name="resultCollection">Value result collection</param>
        protected void UpdateVariableCollection( ItemValueResultCollection resultCollection )
        {
            if( resultCollection != null )
            {
                foreach( ItemValueResult result in resultCollection )
                {
                    if( result != null && ! string.IsNullOrEmpty( result.Name ) && Device != null )
                    {
                        IVariable variable = Device.GetOrCreateVariable( result.Name );
                        if( variable != null )
                        {
                            variable.UpdateValue( result );
                            variable.FireValueChanged();
                        }
                    }
                }
            }
        }

        public void RefreshAsync( ItemCollection itemsToRead, int priority )
        {
            OnBeforeRead( itemsToRead );

            _RefreshAsyncResult = Device.ReadAsync( new OperationContext() { Priority = priority, SessionID = _SessionID }, itemsToRead,
                response =>
                {
                    try
                    {
                        UpdateVariableCollection( response.ResultCollection);
                        UpdateItemsValue( response.ResultCollection, new DiagnosticInfoCollection() );
                        OnAfterRead( response );
                    }
                    catch( Exception ex )
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                          "Error while processing RefreshAsync callback with priority ", ex )             ;
                    }
                } );
        }

        /// <summary>
        /// This method cancels the requests
        /// </summary>
        public void CancelRequests()
        {
            Device.CancelRequests( _SessionID );
        }

        ///<summary>
        /// This method perform Asynchronous refresh depending on property "IsSubscribable".
        /// if IsSubscribable is true then subscription will be elignble for update else asynchronous 
        /// refresh will be performed.
        /// </summary>
        public void RefreshAsync()
        {
            ItemCollection collection = GetItemsToReadCollection();
            RefreshAsync( collection );
            // need to check whether device is disconnect another read
            //  will throw an exception.
        }           


        #endregion

        #region Write CallBack
        /// <summary>
        /// This method is designed to execute on Async write operation.
        /// </summary>
        /// <param name="response">Write response</param>
        protected virtual void DeviceWriteCallback( WriteResponse response )
        {
            try
            {
                // COS result currently are taken care by HOT items
                foreach( ItemResult result in response.ResultCollection )
                {
                    string itemName = result.Name;
                    object value = result.Result;
                }

                // S202 -TA84898
                ClearHotItems( response.ResultCollection );
                // A synchronous read from inside the write callback runs on the callback's thread.
                RefreshSync();

            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error while processing DeviceWriteCallback ", ex );
            }
        }
        #endregion

        #region I_WCT Controller: Subscription

        private void AddToPrimarySubscription( string itemName )
        {
        }

        /// <summary>
        /// This method will subscribe.
        /// </summary>
        public virtual void Subscribe()
        {
            // A widget whose definition does not allow subscriptions never resumes, so its values
            // come only from explicit reads.
            if( ! CanSubscribe() )
            {
                return;
            }
            ResumeSubscription();
        }

        /// <summary>
        ///  Resume the subscription.
        ///  
        ///  This method needs to be virtual incase the widget may need something
        ///  custom based on the widget behavior.
        /// </summary>
        public virtual void ResumeSubscription()
        {
            if( _Subscriptions != null )
            {
                foreach( IDeviceDataSubscription subscription in _Subscriptions )
                {
                    if( subscription != null )
                    {
                        if(this._BindableItemCollection != null )
                        {

                            
                            // This rebuilds the related item map on every resume and for every
                            // subscription in the collection. An item is appended again each time,
                            // so the same DataItem can appear more than once in a list, and
                            // UpdateRelatedItem then runs once per entry.
                            foreach(DataItem item in this._BindableItemCollection )
                            {
                                foreach(Item relatedItem in item.GetRelatedDataItems() )
                                {
                                    List<DataItem> relatedBindableItemCollection = null;
                                    if( RelatedItemToBindableItemMap.ContainsKey( relatedItem.Name ) )
                                    {
                                     relatedBindableItemCollection =   RelatedItemToBindableItemMap[relatedItem.Name];                                       
                                    }
                                    else
                                    {

                                        relatedBindableItemCollection = new List<DataItem>();
                                        RelatedItemToBindableItemMap[relatedItem.Name] = relatedBindableItemCollection;
                                    }
                                    relatedBindableItemCollection.Add( item );
                                }
                            }
                            
                        
                        }

                        // register the event handler.
                        subscription.DeviceSubscriptionEvent +=
                            Subscription_DeviceSubscriptionEvent;
                        // add subscription to device.
                        Device.AddSubscription( subscription );
                        // resume the device.
                        subscription.Subscribe();
                    }
                }
            }
        }

        /// <summary>
        /// This method pause the subcription.
        /// </summary>
        public virtual void PauseSubscription()
        {
            if( _Subscriptions != null )
            {
                foreach( IDeviceDataSubscription subscription in _Subscriptions )
                {
                    if( subscription != null )
                    {
                        // Pause stops the subscription and detaches the handler but keeps it
                        // registered with the device. UnSubscribe does the opposite: it removes it
                        // from the device without calling Unsubscribe on it.
                        subscription.Unsubscribe();
                        subscription.DeviceSubscriptionEvent -=
                            Subscription_DeviceSubscriptionEvent;
                    }
                }
            }
        }

        /// <summary>
        /// This method unregisters the subcription and 
        /// releases the resources hold by the subscription on the device.
        /// </summary>
        public virtual void UnSubscribe()
        {
            if( _Subscriptions != null )
            {
                foreach( IDeviceDataSubscription subscription in _Subscriptions )
                {
                    if( subscription != null )
                    {
                        // unregister the event handler.
                        subscription.DeviceSubscriptionEvent -=
                            Subscription_DeviceSubscriptionEvent;
                        // remove subscription from device.
                        Device.RemoveSubscription( subscription );
                    }
                }
            }
        }

        /// <summary>
        /// This method is designed to update the value of items
        /// and call widget's OnSubscribe method.
        /// Event handler for device subscription event
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="eventArgs">SubscriptionEvent with subscriptionresponse</param>
        protected virtual void Subscription_DeviceSubscriptionEvent( object sender,
                                                                   SubscriptionEvent eventArgs )
        {
            if( eventArgs != null && eventArgs.Response != null &&
                eventArgs.Response.ResultCollection != null &&
                eventArgs.Response.ResultCollection.Count > 0 )
            {
                ItemValueResultCollection resultCollection = eventArgs.Response.ResultCollection;
                // The result collection itself is the lock object, so any other code that locks
                // the same collection cannot run while these values are applied. The lock is
                // released in the finally block even if an update throws.
                Monitor.Enter( resultCollection );
                try
                {
                    // Subscription data goes through the "if not changed" path, so a value the
                    // user has edited (hot) is not overwritten unless the definition sets
                    // UpdateHotItems.
                    UpdateItemsValueIfNotChanged( eventArgs.Response.ResultCollection,
                                                eventArgs.Response.DiagnosticInfoColleciton );
                }
                finally
                {
                    Monitor.Exit( resultCollection );
                }
                // Mediators are told after the item values are already updated, so they see the
                // new values when AfterSubscribe runs.
                OnSubscribe( eventArgs.Response );
                OnDeviceSubscribe( sender, eventArgs );
                //DCOUE00725632-Wrong Subscription Executed Count Calculation
                _NumberOfSubscriptionExecuted++;
            }
        }

        /// <summary>
        /// This method is used to call the functions which are to be excuted on 
        /// Subscription. This promotes flexibility to be modified as per requirements
        /// during customer releases.
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="eventArgs">SubscriptionEvent with subscriptionresponse</param>
        public virtual void OnDeviceSubscribe( object sender, SubscriptionEvent eventArgs )
        {
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method is called to add data item to bindable
        /// data item collections.
        /// </summary>
        /// <param name="bindableDataItem">
        /// Data Item object that needs to be added 
        /// to bindable data item collection.
        /// </param>
        protected void AddDataItem( DataItem bindableDataItem )
        {
            if( _BindableItemCollection != null )
            {
                // An item that is already present, by reference or by name, is removed and added
                // again, so the newest instance always wins for its name.
                if(_BindableItemCollection.Contains( bindableDataItem ))
                {
                    _BindableItemCollection.Remove( bindableDataItem );  
                    _BindableItemCollection.Add( bindableDataItem );                                   
                }
                else if( _BindableItemCollection.Contains( bindableDataItem.Name ) )
                {
                    _BindableItemCollection.Remove( bindableDataItem.Name );
                    _BindableItemCollection.Add( bindableDataItem );
                   
                }
                else
                {
                    _BindableItemCollection.Add( bindableDataItem );
                }
                // Mediators are told about every add, including replacements.
                OnDataItemAdded( bindableDataItem );
            }
        }
        #endregion

        #region IWCTController: Operations

        /// <summary>
        ///  Publish Event
        /// </summary>
        /// <param name="eventName">
        /// Event to be performed
        /// </param>

        public virtual void PublishEvent( string eventName )
        {
        }


        /// <summary>
        ///  This method perform a series of operation defiend in the widget.xml
        ///  
        ///  node PublishEvents under ->Operation
        /// </summary>
        /// <param name="eventName">
        /// operationName - this like a holder of the 
        /// operation that needs to be performed.
        /// </param>
        /// <returns>
        ///  True : If the operation returns true
        ///  False : If the operation returns false.
        ///  
        /// incase of exception it could be either true or
        /// false. Since the behaviour is defined for each
        /// operation based on the exception handling.
        /// </returns>
        public virtual bool ExecuteEvent( string eventName )
        {
            if( string.IsNullOrEmpty( eventName ) )
            {
                return false;
            }

            EventSubscriptionDefinition eventSubscriptionDefinition = null;

            Log.Info(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "Perform operation " + eventName );
            try
            {
                // Check to primary operation is defined.
                if( Definition.ContainsElement( "EventSubscription" ) )
                {
                    eventSubscriptionDefinition =
                        Definition.GetElement( "EventSubscription" ) as EventSubscriptionDefinition;
                }

                // had to make this change because the device level AfterFinish 
                // was never executing because
                // operation didnt had eventSubscriptionDefinition element
                if( eventSubscriptionDefinition == null && eventName.Equals( "OnFinish" ) )
                {
                    return true;
                }

                // Operation not defind
                if( eventSubscriptionDefinition == null )
                {
                    return false;
                }

                // Incase the operation name is not found.
                // return true. if its one of the onSubscribe
                // else don't know what to return.
                if( ! eventSubscriptionDefinition.ContainsElement( eventName ) )
                {
                    // Missing OnFinish and OnNext events count as success. Any other missing event
                    // counts as failure.
                    if( eventName.Equals( "OnFinish" )
                        || eventName.Equals( "OnNext" ) )
                    {
                        return true;
                    }
                    return false;
                }

                EventDefinition eventDefinition =
                    eventSubscriptionDefinition.GetElement( eventName ) as EventDefinition;

                if( eventDefinition == null )
                {
                    return false;
                }
                if( ! string.IsNullOrEmpty( eventDefinition.IncludeIf ) &&
                    ! Device.IsFeatureSetMatch( eventDefinition.IncludeIf ) )
                {
                    return false;
                }

                // Process  each operations for widget.
                if( eventDefinition.Children != null )
                {
                    // Children run in order. A PublishState child only updates the UI. An
                    // ExecuteOperation child that returns false stops the loop and returns false.
                    foreach( OperationalDefinition operationDefintion in eventDefinition.Children )
                    {
                        // Publish state.
                        if( operationDefintion is PublishStateDefinition )
                        {
                            this.PublishState( operationDefintion.Name );
                        }

                        if( operationDefintion is ExecuteOperationDefinition )
                        {
                            ExecuteOperationDefinition executeOperation = operationDefintion as ExecuteOperationDefinition;
                            if( string.IsNullOrEmpty( executeOperation.IncludeIf ) ||
                                Device.IsFeatureSetMatch( executeOperation.IncludeIf ) )
                            {
                                // only execute the operation if feature set criterita is satisfied
                                try
                                {
                                    IOperation operation = this.GetOrCreateOperation( operationDefintion.Name );
                                    if( operation != null )
                                    {
                                        operation.Device = this.Device;
                                        bool result = operation.Execute();
                                        // The operation instance comes from the controller's
                                        // collection, which keeps it for later calls and
                                        // disposes it with the controller.
                                        operation = null;

                                        if( ! result )
                                        {
                                            return result;
                                        }
                                    }
                                }
                                catch( Exception ex )
                                {
                                    // An exception in one operation is logged and the loop goes on
                                    // to the next child.
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                                      Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                                      "Error while performing the operation" + operationDefintion.Name, ex );
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error while performing operation " + eventName + " On widget " + Definition.Name,
                                  ex );
            }
            // If it doesn't raise exception then return true.
            return true;
        }

        /// <summary>
        /// This method performs primary operation defind under ControlDefintion.
        /// 
        /// The operation to be performed is read from 
        /// ControlDefinition.Operation item.
        /// </summary>
        /// <param name="controlDefinition">ControlDefinition</param>
        /// <returns>True if success else flase.</returns>
        public virtual bool ExecuteEvent( ControlDefinition controlDefinition )
        {
            return true;
        }

        /// <summary>
        /// Perform the requested operation.
        /// </summary>
        /// <param name="operationName">Requested operation name</param>
        /// <returns>Returns true if the operation is successful</returns>
        public virtual bool ExecuteOperation( string operationName )
        {
            bool isExecuteSuccess = false;
            try
            {
                IOperation operation = GetOrCreateOperation( operationName );
                if( operation != null )
                {
                    operation.Device = Device;
                    // As in ExecuteEvent, the operation is not disposed here.
                    isExecuteSuccess = operation.Execute();
                    operation = null;
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error while performing the operation" + operationName, ex );
            }
            return isExecuteSuccess;
        }

        /// <summary>
        /// Perform the requested operation.
        /// </summary>
        /// <param name="controlDefinition">ControlDefinition which has the name of operation and child control</param>
        /// <returns>Returns true if the operation is successful</returns>
        public virtual bool ExecuteOperation( ControlDefinition controlDefinition )
        {
            bool isExecuteSuccess = false;
            try
            {
                IOperation operation = GetOrCreateOperation( controlDefinition.Action );
                if( operation != null )
                {
                    operation.Device = Device;
                    // The control definition is attached so the operation can read the control
                    // that triggered it. The operation name is taken from the control's Action.
                    operation.ControlDefinition = controlDefinition;
                    isExecuteSuccess = operation.Execute();
                    operation = null;
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error occurred while performing the operation " + controlDefinition.Action, ex );
            }
            return isExecuteSuccess;
        }

        /// <summary>
        /// This method is a utility method which need to be used by widget and mediator
        /// basically this will give user a true or false response.
        /// </summary>
        /// <param name="elementDefintion">Object of  ElementDefintion</param>
        /// <returns>True if include condition is satisfied else false.</returns>
        protected bool CanInclude( ElementDefinition elementDefintion )
        {
            return IsExpressionMatch( elementDefintion.IncludeIf );
        }

        protected bool IsExpressionMatch( string expression )
        {
            // An empty expression always matches. CanInclude, CanEnable and CanVisible all rely on
            // this rule.
            if( string.IsNullOrEmpty( expression ) )
            {
                return true;
            }
            if( Device.IsFeatureSetMatch( expression ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method will resolve the enable condition.
        /// 
        /// <example>
        ///  Input  :  ScreenFeatures.squelchControlType = a
        /// </example>
        /// 
        /// </summary>
        /// <param name="expression">enableIf expression</param>
        /// <returns></returns>
        protected bool CanEnable( string expression )
        {
            return IsExpressionMatch( expression );
        }

        /// <summary>
        /// This method will resolve the visible condition.
        /// 
        /// <example>
        ///  Input  :  ScreenFeatures.squelchControlType = a
        /// </example>
        /// 
        /// </summary>
        /// <param name="expression">visibleIf expression</param>
        /// <returns></returns>
        protected bool CanVisible( string expression )
        {
            return IsExpressionMatch( expression );
        }

        /// <summary>
        /// This method helps to identify whether the state can be included
        /// or not.
        /// <example>
        ///   Input would be  "ScreenFeatures.squelchControlType = a "
        /// </example>
        /// 
        /// </summary>
        /// <param name="controlState">control state defintion</param>
        /// <returns></returns>
        protected bool CanEnable( ControlStateDefinition controlState )
        {
            return CanEnable( controlState.EnableIf );
        }

        /// <summary>
        /// This method helps to identify whether the state can be included
        /// or not.
        /// <example>
        /// Input would be  "ScreenFeatures.squelchControlType = a "
        /// </example>
        /// </summary>
        /// <param name="controlState">control state defintion</param>
        /// <returns></returns>
        protected bool CanVisible( ControlStateDefinition controlState )
        {
            return CanVisible( controlState.VisibleIf );
        }

        /// <summary>
        /// This method is designed to sync the device with UI
        /// in one call. It performs the following functionality
        /// 
        /// This Method perform either async or sync read based on 
        /// the attribute in widget.
        /// 
        /// The widget attribute is defined as readasync = "true"
        /// which is under widgetDefintion -> definition -> readasync = "true"
        /// </summary>
        protected void SyncUIWithDevice()
        {
            // IsReadAsync in the widget definition chooses between the callback-based read and the
            // blocking read.
            if( Definition.IsReadAsync )
            {
                RefreshAsync();
            }
            else
            {
                RefreshSync();
            }
        }

        /// <summary>
        /// This method is designed to clear the widget.
        /// </summary>
        protected void ClearWidget()
        {
            // Subscriptions are removed before the items are cleared so no late update targets an
            // item that is gone.
            UnSubscribe();
            if( _BindableItemCollection != null )
            {
                _BindableItemCollection.Clear();
            }
        }
        #endregion

        #region Public
        /// <summary>
        ///  This method will callback function for OnBeforeWrite.
        /// </summary>
        /// <param name="dataItems"></param>
        public void OnBeforeWriteDataItems( ItemValueCollection dataItems )
        {
            OnBeforeWrite( dataItems );
        }

        /// <summary>
        /// This method is designed to add the feature to feature list.
        /// </summary>
        /// <param name="name"></param>
        public void AddFeature( string name )
        {
            // A feature name is added only once. The first feature added also marks the controller
            // as belonging to a feature, and ResetFeatureList does not reset that mark.
            if(! _FeatureList.Contains( name ) )
            {
                _FeatureList.Add( name );
                _IsBelongToFeature = true;
            }
        }

        /// <summary>
        /// This method is designed to add the feature to the featurelist
        /// </summary>
        /// <param name="names"></param>
        public void AddFeatures( List<string> names )
        {
            foreach( string featureName in names )
            {
                AddFeature( featureName );
            }
        }

        /// <summary>
        /// Clear the features in feature list
        /// </summary>
        public void ResetFeatureList()
        {
            _FeatureList.Clear();
        }

        /// <summary>
        /// This methods retrieves all the features from the feature set using expression and adds
        /// them to the feature list.
        /// </summary>
        /// <param name="expression">Feature set exression to get the features</param>
        public void AddFeatureByExpression( string expression )
        {
            if( ! string.IsNullOrEmpty( expression ) )
            {
                ExpressionParser expressionParser = new ExpressionParser( expression );
                AddFeatures( expressionParser.FeatureList );
            }
        }

        ///<summary>
        /// To add Bindable Dataitem object to Bindable data collection
        /// </summary>
        /// <param name="dataItemName">Name of the data item</param>
        /// <returns></returns>
        public DataItem GetOrCreateBindableDataItem( string dataItemName )
        {
            if( !string.IsNullOrEmpty( dataItemName ) )
            {
                IDataItem dataItem = null;
                // check for existense of item if it exists directly return.
                if( _BindableItemCollection != null && _BindableItemCollection.Contains( dataItemName ) )
                {
                    // The existing item is returned as found. If it is not a DataItem, the cast
                    // gives null.
                    dataItem = _BindableItemCollection[dataItemName];
                    return dataItem as DataItem;
                }

                // Creates a new item
                try
                {
                    dataItem = Device.CreateBindableDataItem( dataItemName );
                    if( dataItem == null )
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error while creating BindableDataItem: " + dataItemName );
                        return null;
                    }
                    DataItem bindableDataItem = dataItem as DataItem;
                    // New items get both handlers at once. Existing items found above are returned
                    // without attaching them again.
                    bindableDataItem.UserChangedDataItem +=
                           new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_UserChangedDataItem );
                    bindableDataItem.DeviceValueChanged +=
                            new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_DeviceValueChanged );
                    AddDataItem( bindableDataItem );
                    return dataItem as DataItem;
                }
                catch( Exception ex )
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                      Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                      "Error while creating BindableDataItem ", ex );

                }
            }
            return null;
        }

        ///<summary>
        /// This method will get called when resource provider's language changed event is fired.
        /// </summary>
        /// <param name="culture"></param>
        private void ResourceProvider_LanguageChanged( string culture )
        {
            EnumDataItem dataItem = _Localizable as EnumDataItem;
            // Only a localizable object that has been set is told about the culture change.
            if( _Localizable != null )
            {
                _Localizable.OnCultureChanged( culture );
            }

        }

        /// <summary>
        /// This method is designed to be called when a device
        /// data item's value gets changed on the device. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void DataItem_DeviceValueChanged( object sender, DataItemEventArgs eventArgs )
        {
            OnDeviceValueChanged( eventArgs );
        }

        /// <summary>
        /// Handler for user changed data item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void DataItem_UserChangedDataItem( object sender, DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.UserValueChanged( sender, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error on updating user value changed ", ex );
            }
        }

        /// <summary>
        /// This method checks if value exists.
        /// </summary>
        /// <param name="itemName">Name</param>
        /// <returns>True if value exists else false</returns>
        public bool IsItemExists( string itemName )
        {
            return _BindableItemCollection != null && _BindableItemCollection.Contains( itemName );
        }

        /// <summary>
        /// This method allows user to evaluate whether specific item is visible.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <returns>
        /// Returns True if value exists and visible else false 
        /// </returns>
        public bool IsItemVisible( string itemName )
        {

            if( _BindableItemCollection != null && _BindableItemCollection.Contains( itemName ) )
            {
                DataItem dataItem = _BindableItemCollection[itemName] as DataItem;
                if( dataItem != null )
                {
                    return dataItem.Visible;
                }
            }
            return false;
        }

        /// <summary>
        /// This method allows user to evaluate whether specific item is enabled.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <returns>
        /// Returns True if value exists and enabled else false 
        /// </returns>
        public bool IsItemEnabled( string itemName )
        {

            if( _BindableItemCollection != null && _BindableItemCollection.Contains( itemName ) )
            {
                DataItem dataItem = _BindableItemCollection[itemName] as DataItem;
                if( dataItem != null )
                {
                    return dataItem.Enabled;
                }
            }
            return false;
        }

        ///<summary>
        /// This method allows user to set the user value for an item.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">value to be set</param>
        public void SetUserValue( string itemName, object value )
        {
            if( _BindableItemCollection != null && _BindableItemCollection.Contains( itemName ) )
            {
                DataItem dataItem = _BindableItemCollection[itemName] as DataItem;
                if( dataItem != null )
                {
                    dataItem.SetUserValue( value );
                }
            }
        }

        /// <summary>
        /// This method retrieves the value for an item.
        /// </summary>
        /// <param name="itemName">
        /// Name of item whose value is to be retrieved
        /// </param>
        /// <returns>
        /// Returns the value of the item or null if the item doesn't exists.
        /// </returns>
        public object GetValue( string itemName )
        {
            if( _BindableItemCollection != null && _BindableItemCollection.Contains( itemName ) )
            {
                DataItem dataItem = _BindableItemCollection[itemName] as DataItem;
                if( dataItem != null && dataItem.Value != null )
                {
                    return dataItem.Value;
                }
            }
            return null;
        }

        ///<summary>
        /// This method allows user to set the value for an item.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">value to be set</param>
        public void SetValue( string itemName, object value )
        {
            if( _BindableItemCollection != null && _BindableItemCollection.Contains( itemName ) )
            {
                DataItem dataItem = _BindableItemCollection[itemName] as DataItem;
                if( dataItem != null )
                {
                    dataItem.SetValue( value );
                }
            }
        }

        /// <summary>
        /// This methods will activate all the mediator associated with the widget.
        /// </summary>
        public void WidgetActivate()
        {
            foreach( IWidgetMediator mediator in GetWidgetMediatorCollection() )
            {
                mediator.OnWidgetActivate();
            }
        }
        /// <summary>
        /// This method will deactivate all the mediator associated with the widget.
        /// </summary>
        public void WidgetDeactivate()
        {
            foreach( IWidgetMediator mediator in GetWidgetMediatorCollection() )
            {
                mediator.OnWidgetDeactivate();
            }
        }

        /// <summary>
        /// This method will convert the specified source value to represenative type
        /// and returns it.
        /// </summary>
        /// <typeparam name="T">Target type (returned value)</typeparam>
        /// <param name="sourceValue">source value which needs to be converted</param>
        /// <returns>T -returns the target typed value.</returns>
        public T ConvertTo<T>( object sourceValue ) where T : IConvertible
        {
            // Convert the types. This conversion is important because the return types
            // by the dataitem is always a string and the source could by an integer or
            // a double type.
            if( sourceValue != null )
            {
                // Convert.ChangeType throws when the value cannot be converted, for example a
                // non-numeric string to int.
                return (T)Convert.ChangeType( sourceValue, typeof( T ) );
            }
            // A null value becomes zero of type T, so an item with no value compares equal to 0.
            // For string T the result is "0".
            return (T)Convert.ChangeType( 0, typeof( T ) );
        }

        /// <summary>
        /// This method allows user to retrieve the value from the current items value
        /// by dynamically checking the type.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <returns>value in represenative type.</returns>
        public T GetValue<T>( string itemName ) where T : IConvertible
        {

            try
            {
                if( IsItemExists( itemName ) )
                {

                    DataItem dataItem = GetItem( itemName );
                    // The conversion is inside the try, so a value that cannot be converted is
                    // logged, and zero of T is returned below.
                    return ConvertTo<T>( dataItem.Value );

                }

            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Item not exist to get the value--- public T GetValue<T>(string itemName) where T : IConvertible{ } in WidgetController.cs", ex );

            }
            return ConvertTo<T>( 0 );
        }

        /// <summary>
        /// This methods checks whether the value specified for an item is equals to item's value.
        /// 
        /// uses the IComparable interface method compareTo to check the equivalance. The 
        /// generic method ( these methods handles all the data item conversion) is used so that the user can 
        /// use the dataitem's native value.
        /// 
        /// <example>
        // value.CompareTo(itemValue + 2000) = 0 i.e. value is same as value of itemValue
        // value.CompareTo(itemValue + 2000) = 1 i.e. value is different from value of itemValue
        // value.CompareTo(itemValue + 2000) = -1 i.e. value is same as value of itemValue
        
        /// </example>
        /// </summary>
        /// <typeparam name="T">
        /// Convertible type 
        /// </typeparam>
        /// <param name="itemName">
        /// Name of DataItem
        /// </param>
        /// <param name="value">
        /// value of the type - which needs to be evaluated.
        /// </param>
        /// <returns>
        /// Returns True if the value specified is equals to value of the DataItem.
        /// </returns>
        public bool IsValueEquals<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            // S129 - This added when all the juice has to be squeezed.
            // If item doesn't exist, then exception will be thrown. in
            // dynamically calculating ranges the the exception may have lethal
            // effect on the calculation. So its always safe and sound to catch the exception
            // instread of having twich appular roundings.
            try
            {

                if( IsItemExists( itemName ) )
                {
                    DataItem dataItem = GetItem( itemName );
                    if( dataItem != null )
                    {
                        // A null value converts to zero, so an item without a value counts as
                        // equal to 0.
                        return value.CompareTo( ConvertTo<T>( dataItem.Value ) ) == 0;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception captured while checking condition in IsValueEquals ", ex );
                // Any conversion error is logged and then thrown again as a plain Exception.
                // Callers such as the EnableOrDisable helpers do not catch it.
                throw new Exception();
            }
        }

        /// <summary>
        /// This methods checks whether the value specified for an item is not equal to item's value.
        /// 
        /// uses the IComparable interface method compareTo to check whether value is same or not. 
        /// The 
        /// generic method ( these methods handles all the data item conversion) is used so that
        ///  the user can 
        //  use the dataitem's native value.
        /// 
        /// <example>
        // value.CompareTo(itemValue + 2000) = 0 i.e. value is same as value of itemValue
        // value.CompareTo(itemValue + 2000) = 1 i.e. value is different from value of itemValue
        // value.CompareTo(itemValue + 2000) = -1 i.e. value is same as value of itemValue
        
        /// </example>
        /// </summary>
        /// <typeparam name="T">
        /// Convertible type 
        /// </typeparam>
        /// <param name="itemName">
        /// Name of DataItem
        /// </param>
        /// <param name="value">
        /// value of the type - which needs to be evaluated.
        /// </param>
        /// <returns>
        ///  True if the specified value is not equals to item's value
        ///  else False;
        /// </returns>
        public bool IsValueNotEquals<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            if( ! this.IsValueEquals( itemName, value ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method checks whether the real time value is greater than of the item.
        /// 
        /// uses the IComparable interface method compareTo to check the equivalance. The 
        /// generic method ( these methods handles all the data item conversion) is used so that the user can 
        /// use the dataitem's native value.
        /// 
        /// <example>
        
        /// value.CompareTo(itemValue + 2000) = -1 i.e. value is greater than itemValue + 2000.
        /// <example>
        /// 
        /// </example>
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value"> Value needs to be checked.</param>
        /// <returns>True value is greateer than the the real time value.</returns>
        public bool IsValueGreaterThan<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                // The arguments are reversed: value.CompareTo(item) < 0 is true when the item
                // value is greater than value. Example: value 5, item 8 gives true.
                return value.CompareTo( ConvertTo<T>( dataItem.Value ) ) < 0;
            }
            // A missing item throws rather than returning false, unlike IsValueEquals.
            throw new Exception();

        }



        /// <summary>
        /// This method checks whether the real time value is greater than of the item.
        /// 
        /// uses the IComparable interface method compareTo to check the equivalance. The 
        /// generic method ( these methods handles all the data item conversion) is used so that the user can 
        /// use the dataitem's native value.
        /// 
        /// <example>
        
        /// value.CompareTo(itemValue + 2000) = -1 i.e. value is greater than itemValue + 2000.
        /// <example>
        /// 
        /// </example>
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value"> Value needs to be checked.</param>
        /// <returns>True if value is greateer than or equal to the the real time value.</returns>
        public bool IsValueGreaterThanOrEqualTo<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                // This is true when the item value is at least value. Example: value 5, item 5
                // gives true, item 4 gives false.
                return value.CompareTo( ConvertTo<T>( dataItem.Value ) ) <= 0;
            }
            throw new Exception();

        }

        /// <summary>
        /// This methods checks whether the real time value is lesser than of the item.
        /// 
        /// uses the IComparable interface method compareTo to check the equivalance. The 
        /// generic method ( these methods handles all the data item conversion) is used so that the user can 
        /// use the dataitem's native value.
        /// 
        /// <example>
        /// Input Case1 :  value.CompareTo(itemValue + 2000) = 1 i.e. value is lesser than itemValue + 2000.
        /// Input Case2 :  value.CompareTo(itemValue  coverter*(2000)) = 1 i.e. value is lesser than itemValue  coverter*(2000).
        /// <example>
        /// 
        /// </example>
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value"> Value needs to be checked.</param>
        /// <returns>True if value is less than the the real time value.</returns>
        public bool IsValueLessorThan<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                // This is true when the item value is below value. Example: value 5, item 3 gives
                // true.
                return value.CompareTo( ConvertTo<T>( dataItem.Value ) ) > 0;
            }
            throw new Exception();

        }

        /// <summary>
        /// This methods checks whether the real time value is lesser than of the item.
        /// 
        /// uses the IComparable interface method compareTo to check the equivalance. The 
        /// generic method ( these methods handles all the data item conversion) is used so that the user can 
        /// use the dataitem's native value.
        /// 
        /// <example>
        /// Input Case1 :  value.CompareTo(itemValue + 2000) = 1 i.e. value is lesser than itemValue + 2000.
        /// Input Case2 :  value.CompareTo(itemValue  coverter*(2000)) = 1 i.e. value is lesser than itemValue  coverter*(2000).
        /// <example>
        /// 
        /// </example>
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value"> Value needs to be checked.</param>
        /// <returns>True if value is less than the the real time value.</returns>
        public bool IsValueLessorThanOrEqualTo<T>( string itemName, T value ) where T : IConvertible, IComparable
        {
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                // This is true when the item value is at most value. Example: value 5, item 5
                // gives true, item 6 gives false.
                return value.CompareTo( ConvertTo<T>( dataItem.Value ) ) >= 0;
            }
            throw new Exception();

        }

        #region IWidgetController - Using Item Name
        #region Disable based on value condition

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        ///  This methods allows user to disable items if the condition
        /// value <= = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueGreaterThan<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThan( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }


        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfValueLessorThan<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThan( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        #endregion

        #region Enable based on value condition

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        ///  This methods allows user to Enable items if the condition
        /// value <= = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueGreaterThan<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThan( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfValueLessorThan<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThan( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        #endregion

        #region Show Item based on value condition

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        ///  This methods allows user to Show items if the condition
        /// value <= = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueGreaterThan<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThan( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueLessorThan<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThan( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        #endregion

        #region Hide Item based on value condition

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        ///  This methods allows user to Hide items if the condition
        /// value <= = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueGreaterThan<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThan( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueLessorThan<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThan( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        #endregion
        #endregion

        #region IWidgetController - Using Device Value
        #region Disable based on device value

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value = real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueEqualsTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            // Device comparisons go to the device and not to the bindable item, so they ignore
            // values the user has edited and not yet written.
            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value != real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( ! Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

       
        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value > real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueGreaterThan<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThan( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value >= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThanOrEqualTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }


        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value < real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueLessorThan<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThan( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to disable items if the condition
        /// value <= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toDisableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void DisableIfDeviceValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThanOrEqualTo( itemName, value ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        #endregion

        #region Enable based on value condition

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value = real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfDeviceValueEqualsTo<T>( string itemName, T value,
                                         params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value != real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableItemsIfDeviceValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( ! Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value >= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfDeviceValueGreaterThan<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThan( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }
        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value > real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfDeviceValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value <= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfDeviceValueLessorThan<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThan( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }
        /// <summary>
        /// This methods allows user to Enable items if the condition
        /// value < real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toEnableItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void EnableIfDeviceValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
        }
        #endregion

        #region Hide Item based on value condition

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value = real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueEqualsTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value != real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( ! Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value >= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueGreaterThan<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThan( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value >= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThanOrEqualTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value < real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueLessorThan<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThan( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value <= real time value of device is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfDeviceValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toHideItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThanOrEqualTo( itemName, value ) )
            {
                HideItems( toHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// device value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueEqualsTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( ! Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }
       

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueGreaterThan<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThan( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueGreaterThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueLessorThan<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThan( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value <= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfDeviceValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toShowItemList ) where T : IConvertible, IComparable
        {
            if( Device.IsDeviceValueLessorThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowItemList );
            }
        }

        #endregion
        #endregion

        #region IWidgetController : Enable Or Disable convinence method

        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueEqualsTo<T>( string itemName, T value,
                     params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            // The listed items are always changed one way or the other. The single-direction
            // helpers above leave the items as they are when the condition fails.
            if( IsValueEquals( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }

        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueNotEqualsTo<T>( string itemName, T value,
                             params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( ! IsValueEquals( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }


        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value ( e.g. >= condition )
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                    params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }
        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value. e.g. [<= value]
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableItemsIfItemValueLessorThanOrEqualTo<T>( string itemName, T value,
                                    params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }


        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value. e.g. [ > condtion.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueGreaterThan<T>( string itemName, T value,
                                    params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( IsValueGreaterThan( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }

        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the real time value. e.g. [< condition]
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueLessorThan<T>( string itemName, T value,
                                    params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( IsValueLessorThan( itemName, value ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
        }

        /// <summary>
        ///  To optionally Enable / Disable the items based on the 
        /// Boolean flag.
        /// </summary>
        /// <param name="value">switcher.</param>
        /// <param name="toEnableOrDisableItemList">
        /// To Enable / Disable the items based on the 
        /// Boolean flag.
        /// </param>
        public void EnableOrDisableItems( Boolean value, params String[] toEnableOrDisableItemList )
        {
            if( value )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
        }

        /// <summary>
        ///  To optional Show / Hide groups based on the 
        /// Boolean flag.
        /// </summary>
        /// <param name="value">switcher.</param>
        /// <param name="toShowOrHideGroupList">
        /// To Show / Hide groups based on the 
        /// Boolean flag.
        /// </param>
        public void ShowOrHideGroups( Boolean value, params String[] toShowOrHideGroupList )
        {
            if( value )
            {
                ShowGroups( toShowOrHideGroupList );
            }
            else
            {
                HideGroups( toShowOrHideGroupList );
            }
        }

        /// <summary>
        ///  To optional Show / Hide items based on the 
        /// Boolean flag.
        /// </summary>
        /// <param name="value">switcher.</param>
        /// <param name="toShowOrHideItemList">
        /// To Show / Hide items based on the 
        /// Boolean flag.
        /// </param>
        public void ShowOrHideItems( Boolean value, params String[] toShowOrHideItemList )
        {
            if( value )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value >= real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueGreaterThanOrEqualTo<T>( string itemName, T value,
                                         params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }

        /// <summary>
        ///  This methods allows user to Show or Hide items if the condition
        /// value <= = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueLessorThanOrEqualTo<T>( string itemName, T value,
                                        params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThanOrEqualTo( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value > real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueGreaterThan<T>( string itemName, T value,
                                        params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueGreaterThan( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }


        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value < real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideIfValueLessorThan<T>( string itemName, T value,
                                        params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueLessorThan( itemName, value ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }

        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// any of real time value of item.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">
        /// value of the type - which needs to be evaluated
        ///  </param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueMatchOne<T>( string itemName, T[] values,
                     params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            if( IsValuesEqualsTo( itemName, values ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }

        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// with none of real time values of item.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">
        /// value of the type - which needs to be evaluated
        ///  </param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueNotMatchOne<T>( string itemName, T[] values,
                             params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {

            // This is the inverse of EnableOrDisableIfValueMatchOne: a match disables the items
            // and no match enables them.
            if( IsValuesEqualsTo( itemName, values ) )
            {
                DisableItems( toEnableOrDisableItemList );
            }
            else
            {
                EnableItems( toEnableOrDisableItemList );
            }
            return;
        }
        /// <summary>
        /// This method will enable or disable the items if the value matches
        /// the controller value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfDeviceValueEqualsTo<T>( string itemName, T value,
                     params string[] toEnableItemList ) where T : IConvertible, IComparable
        {

            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                EnableItems( toEnableItemList );
            }
            else
            {
                DisableItems( toEnableItemList );
            }
            return;
        }

        /// <summary>
        /// This methods allows user to Show or Hide items if the condition
        /// value == real time value of item is satisfied from 
        /// 
        /// value collection compared with real time value of the item.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">Values to be evaluated</param>
        public bool IsValuesEqualsTo<T>( string itemName, T[] values ) where T : IConvertible, IComparable
        {
            Boolean result = false;
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                T value = ConvertTo<T>( dataItem.Value );
                // For loop to compare each value in a row
                foreach( T currentValue in values )
                {
                    if( currentValue.CompareTo( value ) == 0 )
                    {
                        result = true;
                    }
                }
                return result;

            }
            // A missing item throws here as well, so every MatchOne and MatchAny helper throws for
            // an unknown name.
            throw new Exception();
        }


        /// <summary>
        /// This api will show or hide items if it matches with any of the real time value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">
        /// value of the type - which needs to be evaluated
        ///  </param>
        /// <param name="toShowOrHideItemList">
        /// Items to be.
        /// </param>
        public void ShowOrHideIfValueMatchAny<T>( string itemName, T[] values,
                     params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {

            if( IsValuesEqualsTo( itemName, values ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
            return;
        }

        /// <summary>
        /// This api is use to show or hide items if it matches none of the real time value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">
        /// value of the type - which needs to be evaluated
        ///  </param>
        /// <param name="toShowOrHideItemList">
        /// Items to be.
        /// </param>
        public void ShowOrHideIfNotValueMatchAny<T>( string itemName, T[] values,
                     params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {

            // A match hides the items and no match shows them, the reverse of
            // ShowOrHideIfValueMatchAny.
            if( IsValuesEqualsTo( itemName, values ) )
            {
                HideItems( toShowOrHideItemList );
            }
            else
            {
                ShowItems( toShowOrHideItemList );
            }
            return;
        }


        /// <summary>
        ///  This api is use to set show or hide items when it compared with lowerRange and upper Range.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="lowerRange">
        /// Lower bound of the range.
        ///  </param>
        /// <param name="upperRange">
        /// Upper bound of the range.
        ///  </param>
        /// <param name="toEnableOrDisableItemList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableIfValueBetween<T>( string itemName, T lowerRange, T upperRange,
                     params string[] toEnableOrDisableItemList ) where T : IConvertible, IComparable
        {
            // S130

            if( IsValueWithInRange( itemName, lowerRange, upperRange ) )
            {
                EnableItems( toEnableOrDisableItemList );
            }
            else
            {
                DisableItems( toEnableOrDisableItemList );
            }
            return;
        }

        /// <summary>
        /// [3.9.0] To optional ShowOrHide the items based on the 
        /// Boolean flag.
        /// </summary>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="toShowOrHideItemList">
        /// To ShowOrHide the items based on the 
        /// Boolean flag.
        /// </param>
        public void ShowOrHideIfValueBetween<T>( string itemName, T lowerRange, T upperRange,
                                        params string[] toShowOrHideItemList ) where T : IConvertible, IComparable
        {
            if( IsValueWithInRange( itemName, lowerRange, upperRange ) )
            {
                ShowItems( toShowOrHideItemList );
            }
            else
            {
                HideItems( toShowOrHideItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Show items if the condition
        /// value == real time value of item is satisfied from 
        /// 
        /// value collection compared with real time value of the item.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">Values to be evaluated</param>
        /// <param name="toShowItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowIfValueMatchAny<T>( string itemName, T[] values,
                                         params string[] toShowItemList ) where T : IConvertible, IComparable
        {

            if( IsValuesEqualsTo( itemName, values ) )
            {
                ShowItems( toShowItemList );
            }
        }

        /// <summary>
        /// This methods allows user to Hide items if the condition
        /// value == real time value of item is satisfied from 
        /// 
        /// value collection compared with real time value of the item.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">Values to be evaluated</param>
        /// <param name="toHideItemList">List of ItemName to be disabled if the evaluation is matching</param>
        public void HideIfValueMatchAny<T>( string itemName, T[] values,
                                         params string[] toHideItemList ) where T : IConvertible, IComparable
        {

            if( IsValuesEqualsTo( itemName, values ) )
            {
                HideItems( toHideItemList );
            }
        }
        #endregion

        #region IWidgetController: Group
        /// <summary>
        /// This method will Enable or disable the items if the value matches
        /// the real time value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableGroupList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableGroupsIfValueEqualsTo<T>( string itemName, T value,
                     params string[] toEnableOrDisableGroupList ) where T : IConvertible, IComparable
        {

            if( IsValueEquals( itemName, value ) )
            {
                EnableGroups( toEnableOrDisableGroupList );
            }
            else
            {
                DisableGroups( toEnableOrDisableGroupList );
            }
            return;
        }

        /// <summary>
        /// This method will Enable or disable the items if the value of the device
        /// matches the controller's value.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated.</param>
        /// <param name="toEnableOrDisableGroupList">
        /// Items to be.
        /// </param>
        public void EnableOrDisableGroupsIfDeviceValueEqualsTo<T>( string itemName, T value,
                     params string[] toEnableOrDisableGroupList ) where T : IConvertible, IComparable
        {

            if( Device.IsDeviceValueEqualsTo( itemName, value ) )
            {
                EnableGroups( toEnableOrDisableGroupList );
            }
            else
            {
                DisableGroups( toEnableOrDisableGroupList );
            }
            return;
        }

        /// <summary>
        /// This methods allows user to Show and hide groups if the condition
        /// value = real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideGroupList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideGroupsIfValueEqualsTo<T>( string itemName, T value,
                                         params string[] toShowOrHideGroupList ) where T : IConvertible, IComparable
        {
            if( IsValueEquals( itemName, value ) )
            {
                ShowGroups( toShowOrHideGroupList );
            }
            else
            {
                HideGroups( toShowOrHideGroupList );
            }
        }

        /// <summary>
        /// This methods allows user to Show or Hide groups if the condition
        /// value != real time value of item is satisfied.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="value">Value to be evaluated</param>
        /// <param name="toShowOrHideGroupList">List of ItemName to be disabled if the evaluation is matching</param>
        public void ShowOrHideGroupsIfValueNotEqualsTo<T>( string itemName, T value,
                                         params string[] toShowOrHideGroupList ) where T : IConvertible, IComparable
        {
            if( ! IsValueEquals( itemName, value ) )
            {
                ShowGroups( toShowOrHideGroupList );
            }
            else
            {
                HideGroups( toShowOrHideGroupList );
            }
        }

        #endregion

        #region IWidgetController: Item - Show & Visible

        /// <summary>
        /// This method will Enable the items if the value matches
        /// any of the values specified.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">Values to be evaluated.</param>
        /// <param name="toEnableItemList">
        /// Items to be.
        /// </param>
        public void EnableIfValueMatchOne<T>( string itemName, T[] values,
                     params string[] toEnableItemList ) where T : IConvertible, IComparable
        {
            // S130

            if( IsValuesEqualsTo( itemName, values ) )
            {
                EnableItems( toEnableItemList );
            }
        }


        /// <summary>
        /// This method will disable the items specified if the item value
        /// matches any of the values specified.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="values">Values to be evaluated.</param>
        /// <param name="toDisableItemList">
        /// Items to be disabled if any of the values specified is matching
        /// the value of item specified.
        /// </param>
        public void DisableIfValueMatchOne<T>( string itemName, T[] values,
                    params string[] toDisableItemList ) where T : IConvertible, IComparable
        {
            if( IsValuesEqualsTo( itemName, values ) )
            {
                DisableItems( toDisableItemList );
            }
        }

        /// <summary>
        /// This method checks whether the item value lies in the range
        /// between lowerRange and upperRange.
        /// </summary>
        /// <typeparam name="T">Convertible type</typeparam>
        /// <param name="itemName">Name of DataItem</param>
        /// <param name="lowerRange">Lower bound of the range</param>
        /// <param name="upperRange">Upper bound of the range</param>
        public bool IsValueWithInRange<T>( string itemName, T lowerRange, T upperRange )
            where T : IConvertible, IComparable
        {
            if( IsItemExists( itemName ) )
            {
                DataItem dataItem = GetItem( itemName );
                T value = ConvertTo<T>( dataItem.Value );
                // Both bounds are inclusive. Example: range 10 to 20 matches 10, 15 and 20 but not
                // 21. If the lower bound is above the upper bound, nothing matches.
                if( lowerRange.CompareTo( value ) <= 0 && upperRange.CompareTo( value ) >= 0 )
                {
                    return true;
                }
                return false;
            }
            throw new Exception();
        }

        #endregion

        #region Mediator

        /// <summary>
        /// This method makes sure the mediator gets cleaned up before the widget gets closed
        /// </summary>
        /// 
        /// re_factored moved the functionality to close event
        public virtual void Cleanup()
        {
            // Cleanup only removes subscriptions. Mediators and requests are handled by Close.
            UnSubscribe();
        }
        #endregion
        /// <summary>
        /// This method let's user set an object based on the key
        /// </summary>
        /// <param name="key">Key for the required object</param>
        /// <param name="value">Object that is to be Set</param>
        public void SetObject( string key, object value )
        {
            // The first value stored under a key wins. Later calls with the same key are ignored
            // and do not replace it.
            if( ! _ObjectCollections.ContainsKey( key ) )
            {
                _ObjectCollections[key] = value;
            }

        }


        /// <summary>
        /// This method let's user get an object based on the key.
        /// </summary>
        /// <param name="key">Key of the required object.</param>
        /// <returns></returns>
        public object GetObject( string key )
        {
            if( _ObjectCollections.ContainsKey( key ) )
            {
                return _ObjectCollections[key];
            }
            return null;
        }

        /// <summary>
        /// To set the state.It is used by PublishState() in WidgetController.cs which is
        /// implemented in Overrided SetState().
        /// </summary>
        /// <param name="stateName"></param>
        public virtual void SetState( string stateName )
        {
        }

        /// <summary>
        /// To enable or disable a control.It is used by PublishState() in WidgetController.cs 
        /// which is implemented in Overrided SetControlState().
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="value"></param>
        public virtual void SetControlState( string itemName, bool value )
        {
            IControl control = GetControl( itemName );
            if( control != null )
            {
                control.Enabled = value;
            }
        }

        /// <summary>
        /// To Launch usecase.
        /// </summary>
        /// <param name="UseCase"></param>
        public virtual void Launchusecase( string UseCase )
        {
        }

        /// <summary>
        /// This method is designed to publish the state defined in the widget.xml.
        /// 
        /// These publish states are used to set the UI.
        /// </summary>
        /// <param name="stateName">State to be published.</param>
        public void PublishState( string stateName )
        {
            try
            {
                // get the state defintion.
                StatesDefinition statesDefinition =
                                     this.Definition.GetElement( "States" ) as StatesDefinition;
                if( statesDefinition == null )
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "Could not get states defintion " + stateName + " on widget " + this.Definition.Name );
                    return;
                }
                StateDefinition stateDefintion = statesDefinition.GetElement( stateName ) as StateDefinition;
                if( stateDefintion == null )
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              "Could not get state defintion " + stateName + " on widget " + this.Definition.Name );
                    return;
                }
                // Check for control defintion
                if( stateDefintion.Children != null )
                {
                    // Each child state is applied only if its IncludeIf matches. An
                    // ItemStateDefinition targets a bindable item, and any other state targets a
                    // control of the same name.
                    foreach( StateDefinition state in stateDefintion.Children )
                    {
                        // Check if the condition for state can be verified.       
                        if( this.CanInclude( state ) )
                        {
                            // make change to item.
                            if( state is ItemStateDefinition )
                            {
                                DataItem dataItem = GetItem( state.Name );
                                if( dataItem != null )
                                {
                                    // Enabled and Visible are applied only when the definition
                                    // mentions them, so a state can change one without resetting
                                    // the other.
                                    if( state.IsEnableMentioned )
                                    {
                                        dataItem.Enabled = state.Enabled;
                                    }
                                    if( state.IsVisibleMentioned )
                                    {
                                        dataItem.Visible = state.Visible;
                                    }
                                }
                            }
                            else // make change to control.
                            {
                                IControl controlItem = GetControl( state.Name );
                                if( controlItem != null )
                                {
                                    if( state.IsEnableMentioned )
                                    {
                                        controlItem.Enabled = state.Enabled;
                                    }
                                    if( state.IsVisibleMentioned )
                                    {
                                        controlItem.Visible = state.Visible;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }
        }

        /// <summary>
        /// This method allows user to close the widget.
        /// </summary>
        public void Close()
        {
            if( _MediatorCollection != null )
            {
                // Mediators get BeforeCloseWidget before the subscriptions are removed, so they
                // can still read current values.
                foreach( IWidgetMediator mediator in _MediatorCollection )
                {
                    mediator.BeforeCloseWidget();
                }
            }
            UnSubscribe();
            if( ResourceProvider != null )
            {
                ResourceProvider.LanguageChanged -=
                    new LanguageChangedDelegate( ResourceProvider_LanguageChanged );
            }
            // Pending reads and writes for this session are cancelled last, after the event
            // handlers are detached, so late callbacks do not reach this controller's subscription
            // handler.
            CancelRequests();
        }

        /// <summary>
        /// This method helps to identify whether the help text can
        /// be displayed or not.
        /// </summary>
        /// <param name="text">help text to be displayed.</param>
        public void ShowControlHelp( string text )
        {
            if( HelpTextChanged != null )
            {
                HelpTextChanged( text );
            }
        }

        /// <summary>
        /// This method helps to identify whether the help label can
        /// be displayed or not.
        /// </summary>
        /// <param name="text">help label text to be displayed.</param>
        public void ShowControlLabel( string text )
        {
            if( HelpLabelChanged != null )
            {
                HelpLabelChanged( text );
            }
        }

        /// <summary>
        /// This method helps to identify whether the save PDF can
        /// be executed or not.
        /// </summary>
        public void SaveToPDF()
        {
            if( SaveAsPDF != null )
            {
                SaveAsPDF();
            }
        }

        /// <summary>
        /// This method helps to identify whether the print can
        /// be executed or not.
        /// </summary>
        public void Print()
        {
            if( OnPrint != null )
            {
                OnPrint();
            }
        }

        /// <summary>
        /// This method helps to identify whether the next operation to
        /// be performed or not.
        /// </summary>
        public void OnNext()
        {
            if(_MediatorCollection != null  )
            {
                foreach(IWidgetMediator mediator in _MediatorCollection )
                {
                    mediator.OnNext();
                }
            }
        }

        /// <summary>
        /// This method helps to identify whether the back operation to
        /// be performed or not.
        /// </summary>
        public void OnBack()
        {
            if( _MediatorCollection != null )
            {
                foreach( IWidgetMediator mediator in _MediatorCollection )
                {
                    mediator.OnBack();
                }
            }
        }

        /// <summary>
        /// This method helps to identify whether the finish operation to
        /// be performed or not.
        /// </summary>
        public void OnFinish()
        {
            if( _MediatorCollection != null )
            {
                foreach( IWidgetMediator mediator in _MediatorCollection )
                {
                    // On finish and on cancel, each mediator runs BeforeCloseWidget just before
                    // its own OnFinish or OnCancel, not after all mediators have been notified.
                    mediator.BeforeCloseWidget();
                    mediator.OnFinish();
                }
            }
            
        }

        /// <summary>
        /// This method helps to identify whether the cancel operation to
        /// be performed or not.
        /// </summary>
        public void OnCancel()
        {
            if( _MediatorCollection != null )
            {
                foreach( IWidgetMediator mediator in _MediatorCollection )
                {
                    mediator.BeforeCloseWidget();
                    mediator.OnCancel();
                }
            }
        }

        /// <summary>
        /// This method helps to identify whether the cancel changes operation to
        /// be performed or not.
        /// </summary>
        public void CancelChanges()
        {
            if( _BindableItemCollection != null )
            {
                foreach( DataItem dataItem in _BindableItemCollection )
                {
                    if( dataItem.IsHot )
                    {
                        // A cancel puts the device value back synchronously. UndoEdits does it by
                        // reading from the device.
                        dataItem.SetValue( dataItem.DeviceValue );
                        dataItem.IsHot = false;
                    }
                }
            }
        }
        #endregion

        #region Events
        ///<summary>
        /// OnDataItemAdded event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemAdded( DataItem dataItem )
        {
            // Mediator exceptions are caught and logged in the overload that takes event args, so
            // one failing mediator stops the others from being called for this event.
            OnDataItemAdded( new DataItemEventArgs( dataItem ) );
        }

        ///<summary>
        /// OnDataItemAdded event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemAdded( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemAdded( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemAdded Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemRemoved event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemRemoved( DataItem dataItem )
        {
            try
            {
                OnDataItemRemoved( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemRemoved Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemRemoved event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemRemoved( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemRemoved( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemRemoved Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemhidden event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemHidden( DataItem dataItem )
        {
            try
            {
                OnDataItemHidden( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemHidden(DataItem dataItem) Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemhidden event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemHidden( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemHidden( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemHidden(DataItemEventArgs eventArgs) Exception occurred", ex );
            }
        }

        /// <summary>
        /// OnDataItemVisible event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemVisible( DataItem dataItem )
        {
            try
            {
                OnDataItemVisible( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemVisible Exception occurred", ex );
            }
        }

        /// <summary>
        ///  OnDataItemVisible event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemVisible( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemVisible( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemVisible Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// DeviceValueChanged method.
        /// 
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="dataItem">
        /// The reference to the Data item which has been changed
        /// on the device.
        /// </param>
        protected void OnDeviceValueChanged( DataItem dataItem )
        {
            try
            {
                OnDeviceValueChanged( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDeviceValueChanged Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// DeviceValueChanged method.
        /// 
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="eventArgs">The reference to the Data item which has been changed
        /// on the device.</param>
        protected void OnDeviceValueChanged( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DeviceValueChanged( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Error while handling device value changed", ex );
            }
        }


        /// <summary>
        /// OnDataItemEnabled event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemEnabled( DataItem dataItem )
        {
            try
            {
                OnDataItemEnabled( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemEnabled Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemEnabled event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemEnabled( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemEnabled( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemEnabled Exception occurred", ex );
            }
        }

        /// <summary>
        /// OnDataItemDisabled event
        /// </summary>
        /// <param name="dataItem">DataItem</param>
        private void OnDataItemDisabled( DataItem dataItem )
        {
            try
            {
                OnDataItemDisabled( new DataItemEventArgs( dataItem ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemDisabled Exception occurred", ex );
            }
        }

        ///<summary>
        /// OnDataItemDisabled event
        /// </summary>
        /// <param name="eventArgs">DataItemEventArgs</param>
        private void OnDataItemDisabled( DataItemEventArgs eventArgs )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.DataItemDisabled( this, eventArgs );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnDataItemDisabled Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// BeforeRead method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="itemsToRead">
        /// ItemCollection object
        /// </param>
        public void OnBeforeRead( ItemCollection itemsToRead )
        {
            try
            {
                if( _WidgetMediators != null )
                {
                    foreach( IWidgetMediator mediator in _WidgetMediators )
                    {
                        mediator.BeforeReadItems( itemsToRead );
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnBeforeRead Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// AfterRead method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="response">ReadResponse object</param>
        public void OnAfterRead( ReadResponse response )
        {
            try
            {
                OnAfterRead( new ResultValueItemsEventArgs( response ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnAfterRead Exception occurred", ex );
            }
        }


        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// BeforeWrite method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="itemsToWriteCollection">ItemValueCollection object</param>
        public void OnBeforeWrite( ItemValueCollection itemsToWriteCollection )
        {
            try
            {
                OnBeforeWrite( new WriteItemsEventArgs( itemsToWriteCollection ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnBeforeWrite Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// AfterWrite method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="statusCode">StatusCode object</param>
        /// <param name="itemsToWrite">ItemValueCollection object</param>
        /// <param name="itemResultCollection">ItemResultCollection object</param>
        /// <param name="diagnosticInfoCollection">
        /// DiagnosticInfoCollection object
        /// </param>
        public void OnAfterWrite( StatusCode statusCode, ItemValueCollection itemsToWrite,
           ItemResultCollection itemResultCollection, DiagnosticInfoCollection diagnosticInfoCollection )
        {
            try
            {
                OnAfterWrite( new ResultItemsEventArgs( statusCode, itemResultCollection,
                                                       diagnosticInfoCollection ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnAfterWrite Exception occurred", ex );
            }
        }

        /// <summary>
        /// This method is designed to call all the widget mediator's
        /// OnSubscribe method.
        /// User can override this method in derived class to 
        /// over ride the default behavior.
        /// </summary>
        /// <param name="response">ReadResponse object</param>
        public void OnSubscribe( ReadResponse response )
        {
            try
            {
                OnSubscribe( new SubscriptionEvent( response, this.Device ) );
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "OnSubscribe Exception occurred", ex );
            }
        }
        #endregion

        #region IDisposeable
        /// <summary>
        /// This method releases the resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            // No finalizer is declared here, so this call only matters for derived classes that
            // add one.
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// This method will clean up the unmanaged code.
        /// </summary>
        /// <param name="isDisposable">
        ///  If True : Clean the resources held by the class
        ///  Else    : Clean the unmanaged code resouce held by the class.
        /// </param>
        protected virtual void Dispose( bool isDisposable )
        {
            try
            {
                if( isDisposable )
                {
                    // clean the subscription
                    if( _Subscriptions != null )
                    {
                        foreach( IDeviceDataSubscription subscription in _Subscriptions )
                        {
                            if( subscription != null )
                            {
                                // The subscription is removed from the device before it is stopped
                                // and its handler is detached, so no further events should reach
                                // this controller.
                                Device.RemoveSubscription( subscription );
                                subscription.Unsubscribe();
                                subscription.DeviceSubscriptionEvent -=
                                        Subscription_DeviceSubscriptionEvent;
                            }
                        }
                        // The fields are set to null after disposal. Methods that check for null
                        // then do nothing, while methods that do not check will throw after
                        // Dispose.
                        _Subscriptions.Dispose();
                        _Subscriptions = null;
                    }

                    // Clean the bindable Item Collection
                    if( _BindableItemCollection != null )
                    {
                        // Handlers are detached from each item before the collection is disposed,
                        // so items that live on do not keep this controller alive through their
                        // events.
                        IEnumerator<IDataItem> enumerator = _BindableItemCollection.GetEnumerator();
                        while( enumerator.MoveNext() )
                        {
                            if( enumerator.Current != null && enumerator.Current is DataItem )
                            {
                                DataItem dataItem = enumerator.Current as DataItem;
                                if( dataItem != null )
                                {
                                    dataItem.UserChangedDataItem -=
                                    new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_UserChangedDataItem );
                                    dataItem.DeviceValueChanged -=
                                            new DataItemEventArgs.DataItemValueChangedEventDelegate( DataItem_DeviceValueChanged );
                                }
                            }
                        }
                        _BindableItemCollection.Dispose();
                        _BindableItemCollection = null;
                    }
                    // clean the mediators
                    if( _MediatorCollection != null )
                    {
                        _MediatorCollection.Dispose();
                        _MediatorCollection = null;
                    }
                    // clean the operations
                    if( _OperationCollection != null )
                    {
                        _OperationCollection.Dispose();
                        _OperationCollection = null;
                    }
                    // clean the controls
                    if( _ControlDictionary != null )
                    {
                        Dictionary<string, List<IControl>>.Enumerator enumerator = _ControlDictionary.GetEnumerator();
                        while( enumerator.MoveNext() )
                        {
                            List<IControl> controlCollection = enumerator.Current.Value;
                            if( controlCollection != null )
                            {
                                List<IControl>.Enumerator controlCollectionEnumerator = controlCollection.GetEnumerator();
                                while( controlCollectionEnumerator.MoveNext() )
                                {
                                    IControl control = controlCollectionEnumerator.Current;
                                    if( control != null )
                                    {
                                        // Each control is removed from the device before it is
                                        // disposed.
                                        Device.RemoveControl( control );
                                        control.Dispose();
                                        // double confirmation
                                        control = null;
                                    }
                                }
                                controlCollection.Clear();
                                controlCollection = null;
                            }
                        }
                        _ControlDictionary.Clear();
                        _ControlDictionary = null;
                    }

                    // explictly defined for rhino profilier.
                    if( Device != null )
                    {
                        // Device becomes null, so any later method that uses Device without a null
                        // check throws.
                        Device = null;
                    }
                    if( _Definition != null )
                    {
                        _Definition = null;
                    }
                }
            }
            catch( Exception ex )
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                  Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "Exception raised:" + ex.Message, ex );
            }
        }
        #endregion

    }
}
