/*
 * Wraps a data source as a device for the client UI. Reads and writes go to the data source, and
 * their results are pushed into a by-name variable collection that raises change events.
 * Initialize loads the configuration and picks the UI configuration file from connection
 * properties. It then starts a background worker that drains a notification queue and polls
 * communication status every four seconds, and a thread that runs due subscriptions about every 5
 * ms. Controls are indexed by the feature names in their EnableIf, VisibleIf and IncludeIf
 * expressions, so a feature change re-evaluates only the controls that depend on it. The shared
 * _Isstopped flag ends both loops; Stop and Dispose set it, and Dispose then releases every
 * collection the device owns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using InversionOfControl;
using Wintellect.PowerCollections;
using SOLRELIO.RTSACP.XML;
using PropertyDefinition = SOLRELIO.Common.PropertyDefinition;

namespace SOLRELIO.Client
{
    /// <summary>
    /// Represents the basic functionality of the application.
    /// </summary>
    /// <remarks>
    /// The goal of this class is to provide access to the underlying
    /// device or service, and define an abstraction around that
    /// resource, while providing an existing UI framework.
    /// By using this as a base class for a new UI or device,
    /// we should be able to launch new applications with ease.
    /// While all of the classes should work in standalone mode
    /// (without the CFE), they may have dependencies on the CFE
    /// to supply up-to date information to operate properly
    /// </remarks>
    public class ClientFDADevice : Device, IDevice, IDisposable
    {

        #region Fields
        /// <summary>
        /// Read by the notification worker, the subscription thread and the calling thread, so it
        /// is volatile. False from InitializeSubscriptionThread until Stop or Dispose sets it; once
        /// true, both loops exit on their next check and GetSubscriptions returns an empty list.
        /// </summary>
        protected volatile bool _Isstopped;

        /// <summary>
        /// Store a dictionary of Enable criterion
        /// </summary>
        private MultiDictionary<string, IControl> _EnableIfdictionary;

        /// <summary>
        /// Store a dictionary of Visibility criterion
        /// </summary>
        private MultiDictionary<string, IControl> _VisibleIfdictionary;

        /// <summary>
        /// Store a dictionary of Include criterion
        /// </summary>
        private MultiDictionary<string, IControl> _IncludeIfdictionary;
        /// <summary>
        /// Worker that publishes variable change notifications.
        /// </summary>
        protected BackgroundWorker _VariableChangeNotifyWorker;
        /// <summary>
        /// Collection of device data subscriptions
        /// </summary>
        protected DeviceDataSubscriptionCollection _SubscriptionCollection;
        /// <summary>
        /// Contains formatters for converting data item values
        /// </summary>
        private Dictionary<string, IValueFormatter> _Formatters;

        /// <summary>
        /// Set to true by SubscriptionThread as its first step; InitializeSubscriptionThread spins
        /// until it sees true. Nothing resets it, so a second call to InitializeSubscriptionThread
        /// returns without waiting for its new thread.
        /// </summary>
        private bool _SubscriptionStarted;

        /// <summary>
        /// Widget set names compared against WidgetSetName in UpdateVariableCollection; while one
        /// of these sets is current, each asynchronous read result also calls UpdateOldValue on its
        /// variable before the change event fires.
        /// </summary>
        private const string MaxTorqueProfileWidget = "MaxTorqueProfileWidget";
        private const string TorqueProfileWidget = "TorqueProfileWidget";
        private const string TorqueCurveWidget = "TorqueCurveWidget";
        private const string XTERS232TorqueCurveWidget = "XTERS232TorqueCurveWidget";
        private const string PressureProfileWidget = "PressureProfileWidget";
        private const string PSTFSTTorqueProfileWidget = "PSTFSTTorqueProfileWidget";
        private const string PSTCurveWidget = "PSTCurveWidget";
        private const string EFSCurveWidget = "EFSCurveWidget";
        private const string DataLoggerWidget = "DataLoggerWidget";
        private const string SelfCalibrationPressureProfileWidget = "SelfCalibrationPressureProfileWidget";

        /// <summary>
        /// Created on first use by IsFeatureEnabled, IsFeatureSetMatch or InitializeFeatures when
        /// still null; IsFeatureInitialized does not create it and reports false instead.
        /// </summary>
        private IFeatureManager _FeatureManager;

        /// <summary>
        /// Holds the UI configuration loaded by InitializeUIConfiguration; the DeviceConfiguration
        /// property exposes the same instance, and InitializeFormatters prefers it over the base
        /// configuration.
        /// </summary>
        public DeviceConfiguration _Deviceconfiguration;

        public List<IConfigurationElement> ControlList;

        protected string _DeviceName;

        /// <summary>
        /// Set by the caller before Initialize; InitializeUIConfiguration rewrites it in place, so
        /// after initialization it holds the file name that was actually loaded, not the one first
        /// given.
        /// </summary>
        protected string _DeviceConfigurationPath;

        private int _Opmode;

        /// <summary>
        /// Filled by other code under a lock on the queue and drained one item per pass by the
        /// notification worker; Dispose disposes any variables still queued and then sets it to
        /// null.
        /// </summary>
        private Queue<IVariable> _PublishChangeNotificationQueue;

        private object _PriorityLock = new object();

        /// <summary>
        /// Guards _SubscriptionCollection for adds, removes, snapshots and pause or resume passes;
        /// Monitor locks are re-entrant, so GetOrCreateSubscription can call AddSubscription while
        /// already holding it.
        /// </summary>
        protected object _SubscriptionLock = new object();

        /// <summary>
        /// Holds one IVariable per item name; GetOrCreateVariable fills it lazily as reads, writes
        /// and polls report values, and Disconnect or ClearVariableCollection closes and empties
        /// it.
        /// </summary>
        protected VariableCollection _VariableCollection = new VariableCollection();

        private string _DisplayName = string.Empty;

        private int _Keepaliveinterval = 1000;

        private string _WidgetSetName = string.Empty;

        private string _WindowName = string.Empty;
        #endregion

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public ClientFDADevice(IDataSource dataSource) : base(dataSource)
        {
            // Every collection is created here, so later methods can rely on them being non-null
            // until Dispose sets them to null.
            _DataSource = dataSource;
            WidgetCollection = new DeviceWidgetCollection();
            UIWidgets = new UIWidgetCollection();
            _PublishChangeNotificationQueue = new Queue<IVariable>();            
            _EnableIfdictionary = new MultiDictionary<string, IControl>(false);
            _VisibleIfdictionary = new MultiDictionary<string, IControl>(false);
            _IncludeIfdictionary = new MultiDictionary<string, IControl>(false);
            _SubscriptionCollection = new DeviceDataSubscriptionCollection();
            _Formatters = new Dictionary<string, IValueFormatter>();
            _VariableCollection = new VariableCollection();
        }
        
        
        #endregion

        #region Properties

        #region Public Properties

        
        /// <summary>
        /// Virtual so subclasses can supply their own manager; the lazy-creation paths assign
        /// through this setter but then call through the _FeatureManager field.
        /// </summary>
        virtual public IFeatureManager FeatureManager
        {
            get { return _FeatureManager; }
            set { _FeatureManager = value; }
        }

        /// <summary>
        /// Image used to identify the device.
        /// </summary>
        public Object DeviceIcon { get; protected set; }

        /// <summary>
        /// Connection Icon that is used to represent the type of connection
        /// </summary>
        public Object ConnectionTypeIcon { get; protected set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        public String DisplayName
        {
            get
            {
                return _DisplayName;
            }
            protected set
            {
                _DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        

        /// <summary>
        /// Based on the capabilities defined in the device configuration, UI elements may be more visible
        /// </summary>
        /// <value>The device configuration.</value>
        public DeviceConfiguration DeviceConfiguration
        {
            get{return _Deviceconfiguration; }
            set{ _Deviceconfiguration = value; }
        }

        /// <summary>
        /// Name of the device
        /// </summary>
        public String DeviceName
        {
            get { return _DeviceName; }
        }


        /// <summary>
        /// Relative Path of device configuration to the device manager executable
        /// </summary>
        public string DeviceConfigurationPath
        {
            get { return _DeviceConfigurationPath; }
            set { _DeviceConfigurationPath = value; }
        }

        /// <summary>
        /// Operating Mode of the device.
        ///             Android = Controlled by an Android Device
        ///             iOS     = Controlled by an iOS Device
        ///             Tablet  = Controlled by a Tablet (Android or iOS)
        ///             Desktop = Controlled by PC or laptop locally
        ///             Web     = Controlled by PC or laptop remotely (over http)
        /// </summary>
        public int OpMode
        {
            get { return _Opmode; }
            set { _Opmode = value; }
        }


       

        /// <summary>
        /// The keep alive interval polling the device.
        /// </summary>
        public int KeepAliveInterval
        {
            get
            {
                return _Keepaliveinterval;
            }
            set
            {
                _Keepaliveinterval = value;
            }
        }

        /// <summary>
        /// Name of the Widget Set to be displayed.
        /// </summary>
        public string WidgetSetName
        {
            get
            {
                return _WidgetSetName;
            }
            set
            {
                _WidgetSetName = value;
            }
        }

        /// <summary>   
        /// Name of the window to be displayed.
        /// </summary>
        public string WindowName
        {
            get
            {
                return _WindowName;
            }
            set
            {
                _WindowName = value;
            }
        }

        /// <summary>
        /// Number of subscriptions in device.
        /// </summary>
        public int SubscriptionCount
        {
            // Counts every registered subscription, including paused ones and one-time
            // subscriptions that the subscription thread has already deactivated.
            get { return _SubscriptionCollection.Count; }
        }

        /// <summary>
        /// Collection of UI widgets
        /// </summary>
        public UIWidgetCollection UIWidgets
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the connection service.
        /// </summary>
        /// <value>The connection service.</value>
        public INetworkService ConnectionService
        {
            get;
            set;
        }

        /// <summary>
        /// Collection of device widgets
        /// </summary>
        public DeviceWidgetCollection WidgetCollection
        {
            get;
            private set;
        }

        /// <summary>
        /// Application specific condition manager instance
        /// </summary>
        public virtual IConditionManager ConditionManager
        {
            get; set;
        }

        #region Functions

        /// <summary>
        /// Gets the enumeration.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>EnumerationDefinition.</returns>
        public EnumerationDefinition GetEnumeration(string name)
        {
            // Looks the name up in the base device configuration, not in the UI configuration held
            // by DeviceConfiguration.
            return FDADeviceConfiguration.GetEnumeration(name);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Identity is the DeviceID alone: two distinct instances with the same DeviceID
            // compare equal, and null or any object that is not a ClientFDADevice compares
            // unequal.
            var device = obj as ClientFDADevice;
            if (device != null)
            {
                if (device.DeviceID == this.DeviceID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        /// <summary>
        /// Removes all the widgets in device and clean up them.
        /// </summary>
        public void RemoveAllWidgets()
        {
            // Clears the widget collection without disposing the widgets; only Dispose disposes
            // the collection itself.
            if(WidgetCollection != null)
                WidgetCollection.Clear();
        }
        /// <summary>
        /// Determines whether the specified feature is enabled.
        /// </summary>
        /// <param name="name">The feature name.</param>
        /// <returns><c>true</c> if the specified feature is enabled; otherwise, <c>false</c>.</returns>
        public virtual bool IsFeatureEnabled(string name)
        {
            // create a new Feature Manager if Null
            if (this.FeatureManager == null)
            {
                // Lazy creation keeps feature queries working before InitializeFeatures has run,
                // though the new manager's features may not be initialized yet.
                this.FeatureManager = new FeatureManager(this);            
            }

            return _FeatureManager.IsFeatureEnabled(name);
        }
        /// <summary>
        /// Determines whether the feature set matches the given expression.
        /// </summary>
        /// <param name="expressionString">The feature expression.</param>
        /// <returns><c>true</c> if the feature set matches; otherwise, <c>false</c>.</returns>
        public virtual bool IsFeatureSetMatch(string expressionString)
        {

            // create a new Feature Manager if Null
            if (this.FeatureManager == null)
            {
                this.FeatureManager = new FeatureManager(this);
            }


            return _FeatureManager.IsFeatureSetMatch(expressionString);
        }

        /// <summary>
        /// Gets the variable definition.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>VariableDefinition.</returns>
        public VariableDefinition GetVariableDefinition(string name)
        {
            // Returns null, without throwing, when the base configuration is missing, has no
            // variableSection, or holds an element under that name that is not a
            // VariableDefinition. Write, UpdateVariableCollection and GetLabelForItem depend on
            // this null to skip the item.
            Guard.StringNotNullOrEmpty(name, "name");
            if (_FDADeviceConfiguration == null)
                return null;

            Section section = FDADeviceConfiguration.GetSection("variableSection");
            if (section == null)
                return null;

            IConfigurationElement element = section.GetElement(name);
            if (element == null || !(element is VariableDefinition))
                return null;
            return element as VariableDefinition;
        }

        /// <summary>
        /// Converts object to a value type
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public T ConvertTo<T>(object sourceValue) where T : System.IConvertible
        {
            // Convert.ChangeType throws InvalidCastException when the source does not implement
            // IConvertible or has no conversion to T, and FormatException when a string cannot be
            // parsed as T.
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public T ReadValue<T>(string itemName) where T : System.IConvertible
        {
            // A failed read or a null value becomes the conversion of integer 0: for T int that is
            // 0, for bool false, for double 0.0 and for string the text "0". A caller therefore
            // cannot tell a failed read from a real zero. A type with no conversion from int, such
            // as DateTime, throws instead.
            Guard.ArgumentNotNullOrEmptyString(itemName, "itemName");
            object value = null;
            StatusCode status = Read(itemName, out value);
            if (StatusCode.IsGood(status) && value != null)
            {
                return ConvertTo<T>(value);
            }
            else
            {
                return ConvertTo<T>(0);
            }
        }

        /// <summary>
        /// Checks the Item is equal to value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public bool IsDeviceValueEqualsTo<T>(string itemName, T value) where T : System.IComparable, System.IConvertible
        {
            // Equality is checked with the argument as the receiver of CompareTo; with a failed
            // read the comparison is made against 0.
            return value.CompareTo(this.ReadValue<T>(itemName)) == 0;
        }

        /// <summary>
        /// Checks the Item is greater than value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public bool IsDeviceValueGreaterThan<T>(string itemName, T value) where T : System.IComparable, System.IConvertible
        {
            // The argument is the receiver, so the sign is reversed: a device reading of 10
            // against value 5 gives 5.CompareTo(10) < 0, which is true, meaning the device value
            // is greater than the argument.
            return value.CompareTo(this.ReadValue<T>(itemName)) < 0;
        }
        /// <summary>
        /// Checks the Item is less than value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public bool IsDeviceValueLessorThan<T>(string itemName, T value) where T : System.IComparable, System.IConvertible
        {
            // Reversed like the other comparisons: a device reading of 3 against value 5 gives
            // 5.CompareTo(3) > 0, which is true, meaning the device value is less than the
            // argument.
            return value.CompareTo(this.ReadValue<T>(itemName)) > 0;
        }

        /// <summary>
        /// Checks the Item is greater than or equal to value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public bool IsDeviceValueGreaterThanOrEqualTo<T>(string itemName, T value) where T : System.IComparable, System.IConvertible
        {
            // A device reading of 5 against value 5 gives 0 <= 0, which is true, and a reading of
            // 4 gives 5.CompareTo(4) = 1, which is false.
            return value.CompareTo(this.ReadValue<T>(itemName)) <= 0;
        }

        /// <summary>
        /// Checks the Item is less than or equal to value.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>T.</returns>
        public bool IsDeviceValueLessorThanOrEqualTo<T>(string itemName, T value) where T : System.IComparable, System.IConvertible
        {
            // True when the device reading is at or below the argument; a failed read compares as
            // 0, so any non-negative argument passes.
            return value.CompareTo(this.ReadValue<T>(itemName)) >= 0;
        }
        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Subscriptions are removed before the flag is set because GetSubscriptions returns an
            // empty list once _Isstopped is true; in the other order RemoveAllSubscription would
            // find nothing to remove or unsubscribe.
            RemoveAllSubscription();
            _Isstopped = true;
        }

        /// <summary>
        /// Registers a control with device. The control can then be accessed via the controlCollection
        /// property.
        /// </summary>
        /// <param name="control">The control to register.</param>
        public void RegisterControl(IControl control)
        {
            // Each feature named in the expression becomes a key, so a control whose EnableIf
            // mentions two features is listed under both and is re-evaluated when either changes.
            // IncludeIf is not indexed here, unlike in RegisterControlWithRule, and a control
            // without a Definition is ignored.
            if (control.Definition != null)
            {
                if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                {
                    ExpressionParser EnableExpression = new ExpressionParser(control.Definition.EnableIf);
                    foreach (string FeatureName in EnableExpression.FeatureList)
                    {
                        _EnableIfdictionary.Add(FeatureName, control);
                    }
                }

                if (!String.IsNullOrEmpty(control.Definition.VisibleIf))
                {
                    ExpressionParser EnableExpression = new ExpressionParser(control.Definition.VisibleIf);
                    foreach (string FeatureName in EnableExpression.FeatureList)
                    {
                        _VisibleIfdictionary.Add(FeatureName, control);
                    }
                }
               
            }
        }

        /// <summary>
        /// Registers control with rule
        /// </summary>
        /// <param name="control"></param>
        public void RegisterControlWithRule(IControl control)
        {
            // Same indexing as RegisterControl, plus IncludeIf. The Contains check keeps each
            // control-feature pair once, so the method can run again for the same control. Parsing
            // or dictionary errors are logged and swallowed, which can leave a control registered
            // in only some dictionaries.
            try
            {
                if (control.Definition != null)
                {
                    if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                    {
                        ExpressionParser EnableExpression =
                            new ExpressionParser(control.Definition.EnableIf);
                        foreach (string FeatureName in EnableExpression.FeatureList)
                        {
                            // Adds the Control to _enableIfdictionary if the control hasn't been already added.
                            if (!_EnableIfdictionary.Contains(FeatureName,control))
                            {
                                _EnableIfdictionary.Add(FeatureName, control);
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(control.Definition.VisibleIf))
                    {
                        ExpressionParser VisibleExpression =
                            new ExpressionParser(control.Definition.VisibleIf);
                        foreach (string FeatureName in VisibleExpression.FeatureList)
                        {
                            // Adds the Control to _visibleIfdictionary if the control hasn't been already added.
                            if (!_VisibleIfdictionary.Contains(FeatureName,control))
                            {
                                _VisibleIfdictionary.Add(FeatureName, control);
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(control.Definition.IncludeIf))
                    {
                        ExpressionParser IncludeExpression =
                            new ExpressionParser(control.Definition.IncludeIf);
                        foreach (string FeatureName in IncludeExpression.FeatureList)
                        {
                            // Adds the Control to _includeIfdictionary if the control hasn't been already added.
                            if (!_IncludeIfdictionary.Contains(FeatureName, control))
                            {
                                _IncludeIfdictionary.Add(FeatureName, control);
                            }    
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log source is built as assembly name, declaring type and method name, the
                // pattern every log call in this class uses.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Exception raised:" + e.Message, e);
            }
        }

        /// <summary>
        /// Refreshes the Enabled and Visible state of all registered controls
        /// based on their feature definitions.
        /// </summary>
        public void RefreshControl()
        {
            // Values enumerates every key's list, so a control listed under several features is
            // evaluated once per listing with the same result. Each control here was registered
            // with a non-null Definition, which the loops rely on.
            if (_EnableIfdictionary.Values != null)
            {
                foreach (IControl control in _EnableIfdictionary.Values)
                {
                    if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                    {
                        control.Enabled = IsFeatureSetMatch(control.Definition.EnableIf);
                    }
                }
            }

            // IncludeIf runs before VisibleIf and both write Visible, so for a control with both
            // expressions the VisibleIf result is the one left.
            if (_IncludeIfdictionary.Values != null)
            {
                foreach (IControl control in _IncludeIfdictionary.Values)
                {
                    if (!String.IsNullOrEmpty(control.Definition.IncludeIf))
                    {
                        control.Visible = IsFeatureSetMatch(control.Definition.IncludeIf);
                    }
                }
            }

            if (_VisibleIfdictionary.Values != null)
            {
                foreach (IControl control in _VisibleIfdictionary.Values)
                {
                    if (!String.IsNullOrEmpty(control.Definition.VisibleIf))
                    {
                        control.Visible = IsFeatureSetMatch(control.Definition.VisibleIf);
                    }
                }
            }
        }

        public void FeatureChanged(List<string> features)
        {
            // Unlike RefreshControl, only controls keyed under the changed feature names are
            // touched; a name with no registered controls is skipped, and an empty list does
            // nothing.
            foreach (string strFeature in features)
            {
                
                //update  the control in the device when Enableif  feature changed
                if (_EnableIfdictionary.ContainsKey(strFeature))
                {
                    foreach (IControl control in _EnableIfdictionary[strFeature])
                    {
                        if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                        {
                            try
                            {
                                control.Enabled = IsFeatureSetMatch(control.Definition.EnableIf);
                            }
                            catch (Exception e)
                            {
                                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                                          "Exception while setting control Enabled based on Feature",e);
                            }
                        }
                    }
                }
                
                // update the control in the device wehn Visibleif feature changedf
                if (_VisibleIfdictionary.ContainsKey(strFeature))
                {
                    foreach (IControl control in _VisibleIfdictionary[strFeature])
                    {
                        if (!String.IsNullOrEmpty(control.Definition.VisibleIf))
                        {
                            try
                            {
                                control.Visible = IsFeatureSetMatch(control.Definition.VisibleIf);
                            }
                            catch (Exception e)
                            {
                                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                        "Exception while setting control Visible based on Feature",e);
                            }
                        }
                    }
                }
                
                //Add or remove the control in the device wehn include if
                //feature changed
                if (_IncludeIfdictionary.ContainsKey(strFeature))
                {
                    // An IncludeIf change re-runs the control's Initialize instead of setting
                    // Visible as RefreshControl does; an exception from one control is logged and
                    // the remaining controls still run.
                    foreach (IControl control in _IncludeIfdictionary[strFeature])
                    {
                        if (!String.IsNullOrEmpty(control.Definition.IncludeIf))
                        {
                            try
                            {
                                control.Initialize();
                            }
                            catch (Exception e)
                            {
                                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                     Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                     "Exception Includeif Initialization", e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a control from the device. The control is removed from the controlCollection
        /// property.
        /// </summary>
        /// <param name="control">The control to remove.</param>
        public void RemoveControl(IControl control)
        {
            
            // The expressions are parsed again from the control's current Definition, so pairs
            // registered under feature names no longer in the expression stay in the dictionary.
            // The Contains test before Remove means only a failed removal of a pair that is
            // present gets logged.
            if (_EnableIfdictionary != null &&
                _EnableIfdictionary.Values.Contains(control) && control.Definition != null)
            {
                if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                {
                    ExpressionParser EnableExpression =
                        new ExpressionParser(control.Definition.EnableIf);
                    if (EnableExpression.FeatureList != null)
                    {
                        foreach (string FeatureName in EnableExpression.FeatureList)
                        {
                            // Attempt to remove the Control from the _enableIfdictionary
                            // If the removal fails output failure message through logging
                            if (_EnableIfdictionary.Contains(FeatureName, control) &&
                                !_EnableIfdictionary.Remove(FeatureName, control))
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                         Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                         String.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Enable If dictionary", control.Definition.Name));
                            }
                        }
                    }
                }
            }

            if (_VisibleIfdictionary != null &&
                _VisibleIfdictionary.Values.Contains(control) && control.Definition != null)
            {
                if (!String.IsNullOrEmpty(control.Definition.VisibleIf))
                {
                    ExpressionParser VisibleExpression =
                        new ExpressionParser(control.Definition.VisibleIf);
                    if (VisibleExpression.FeatureList != null)
                    {
                        foreach (string FeatureName in VisibleExpression.FeatureList)
                        {
                            // Attempt to remove the Control from the _visibleIfdictionary
                            // If the removal fails output failure message through logging
                            if (_VisibleIfdictionary.Contains(FeatureName,control) &&
                                !_VisibleIfdictionary.Remove(FeatureName,control))
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                          String.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Visible If dictionary", control.Definition.Name));
                            }
                        }
                    }
                }
            }

            if (_IncludeIfdictionary != null &&
                _IncludeIfdictionary.Values.Contains(control) && control.Definition != null)
            {
                if (!String.IsNullOrEmpty(control.Definition.IncludeIf))
                {
                    ExpressionParser IncludeExpression =
                        new ExpressionParser(control.Definition.IncludeIf);
                    if (IncludeExpression.FeatureList != null)
                    {
                        foreach (string FeatureName in IncludeExpression.FeatureList)
                        {
                            // Attempt to remove the Control from the _includeIfdictionary
                            // If the removal fails output failure message through logging
                            if (_IncludeIfdictionary.Contains(FeatureName,control) &&
                                !_IncludeIfdictionary.Remove(FeatureName,control))
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                          String.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Include If dictionary", control.Definition.Name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a bindable data item as a data item based on the XML Data item defintion
        /// </summary>
        /// <param name="dataItemName">the instance name of the data item</param>
        /// <returns>returns a data item fully populated</returns>
        public DataItem CreateBindableDataItem(string dataItemName)
        {
            // Null or empty names return null at once, and a name with no VariableDefinition logs
            // an error and returns null.
            if (!string.IsNullOrEmpty(dataItemName))
            {
                IDataItem bindableDataItem = null;
                VariableDefinition dataItemDefinition = this.GetVariableDefinition(dataItemName);
                // If the definition is null, we would like to log the information
                if(null == dataItemDefinition)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Could not found data item definition for " + dataItemName);
                    return null;
                }

                // TypeOf in the definition names the concrete data item class; the configuration
                // turns that name into a Type for the container to build.
                Type classType = this.FDADeviceConfiguration.GetConfigElementType(dataItemDefinition.TypeOf);

                // instance the CompactContainer object
                CompactContainer cc = new CompactContainer();
                // The definition, this device and the resource provider are registered by name, so
                // the container can supply them when it builds the configured type as IDataItem.
                cc.AddComponentInstance("dataItemDefinition", typeof(VariableDefinition), dataItemDefinition);
                cc.AddComponentInstance("device", typeof(IDevice), this);
                cc.AddComponentInstance("stringProvider", typeof(IResourceProvider), this.ResourceProvider);
                cc.AddComponent("IBindableDataItem", typeof(IDataItem), classType);
                try
                {
                    // A failed resolution is logged and leaves bindableDataItem null, so the
                    // method returns null instead of throwing.
                    bindableDataItem = cc.Resolve<IDataItem>();
                }
                catch (Exception e)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Error while creating BindableDataItem: " + dataItemName,
                                    e);
                }

                // The as-cast also returns null when the resolved IDataItem is not a DataItem.
                return bindableDataItem as DataItem;
            }

            return null;
        }
        #region Feature Manager

        /// <summary>
        /// Initializes the features.
        /// These are the common features that are used across all the applications.
        /// All Applications should have a set of Features/Features that they want to query
        /// against to determine the state of the application. This includes but 
        /// is not limited to    :- 
        /// Device Device is Connected or Not.
        /// Offline Mode Enabled or Not
        /// DISCONNECTED , PROBING and CONNECTED (state of service/message queue)
        /// Feature sets determined / all relevant Features Initialized after first transmission of data from the device.
        /// </summary>
        public void InitializeFeatures()
        {
            // create a new Feature Manager if Null
            if (this.FeatureManager == null)
            {
                // Must run before features are queried for them to report initialized; Initialize
                // calls it last, after subscriptions and formatters are set up.
                this.FeatureManager = new FeatureManager(this);
            }

            // initialize the features
            _FeatureManager.InitializeFeatures();
        }

        /// <summary>
        /// Gets whether the Features have been initialized. All applications should ensure
        /// that Initialize Features is called before any calls to Features or Features so
        /// the feature manager can initialize the features.
        /// </summary>
        /// <returns></returns>
        public bool IsFeatureInitialized()
        {
            // Returns false when no manager exists yet, without creating one.
            bool bInitialized = false;
            if (_FeatureManager != null)
            {
                bInitialized = _FeatureManager.IsFeatureInitialized();                
            }

            return bInitialized;
        }

        /// <summary>
        /// On Feature Changed handler for the application. Implement relevant code to break at a break point to 
        /// understand the orchestration better.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnFeatureChanged(object sender, FeatureChangedEventArgs args)
        {
            // Turns a single feature change event into a one-element list for FeatureChanged; null
            // arguments and unnamed features are ignored.
            if (args == null)
                return;

            if (string.IsNullOrEmpty(args.Name))
                return;

            FeatureChanged(new List<string>() {args.Name });
        }
        #endregion

        /// <summary>
        /// Device Information definition for the specific device. The device information is used throughout the 
        /// device for basic device functionality including displaying the Device Name in the Connection Banner,
        /// Identifying the device in the ListView etc.
        /// </summary>
        public DeviceInformationDefinition DeviceInformation
        {
            // Looked up again on every access. Returns null when the UI configuration has no
            // deviceInformationSection or the DeviceInformation element is not a
            // DeviceInformationDefinition.
            get
            {
                // Get the Device Information section
                Section section = this.DeviceConfiguration.GetSection("deviceInformationSection");

                // create the object
                if (section != null )
                {
                    DeviceInformationDefinition deviceInfoDefinition = 
                        section.GetElement("DeviceInformation") as DeviceInformationDefinition;

                    return deviceInfoDefinition;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the Control Definition of a Snippet to be added to a Parent Control.
        /// The definition is returned based on the control name that was sent to
        /// this method if found in the snippets section.
        /// </summary>
        /// <param name="name">name of the control as defined in the XML controlDefinition tags</param>
        /// <returns></returns>
        public ControlDefinition GetSnippetDefinition(string name)
        {
            // Get the Snippet section
            Section section = this.DeviceConfiguration.GetSection("snippetsSection");

            // Returns null when the snippets section is missing or the element under that name is
            // not a ControlDefinition.
            if (section != null)
            {
                ControlDefinition snippetControl =
                    section.GetElement(name) as ControlDefinition;

                return snippetControl;
            }
            return null;
        }

        /// <summary>
        /// Closes the widget set.
        /// </summary>
        public virtual void CloseWidgetSet()
        {
            
        }


        /// <summary>
        /// Launches the launcher. Some Applications may require different launchers. = use case.
        /// </summary>
        /// <param name="launcherName">The launchername.</param>
        public virtual void LaunchLauncher(string launcherName)
        {
            
        }
        /// <summary>
        /// Prepares to the main window close.
        /// </summary>
        /// <param name="statusCollection">The status collection.</param>
        public virtual void PrepareToMainWindowClose(ref ObservableCollection<string> statusCollection)
        {
        }
       /// <summary>
        /// Determines whether the given condition is valid or not.
        /// </summary>
        /// <param name="name">The name of the condition.</param>
        /// <returns></returns>
        public virtual bool IsConditionValid(string name)
        {
            // Without a condition manager every condition is reported invalid, and the name is
            // logged.
            if (ConditionManager == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                                 Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  "ConditionManager is NULL and IsConditionValid called for Name : " + name);

                return false;
            }

            return ConditionManager.IsConditionValid(name);
        }

        #endregion

        #endregion

        #endregion

        #region  Initialize

        /// <summary>
        /// Initializes the device.
        /// </summary>
        virtual public void Initialize()
        {
            // Order matters: the UI configuration must be loaded before InitializeFormatters reads
            // its formatterSection, and the subscription thread must be running before features
            // initialize. InitializeSubscriptionThread blocks until the thread has started.
            InitializeDeviceConfiguration();
            InitializeUIConfiguration();
            
            InitializeSubscriptionThread();
            InitializeFormatters();
            InitializeFeatures();
        }


        virtual public void InitializeUIConfiguration()
        {
            try
            {

                // Assigned before anything in the try block can fail, so after this method
                // _Deviceconfiguration is non-null even when Load throws; InitializeFormatters
                // then reads from this possibly empty configuration rather than falling back to
                // the base one.
                _Deviceconfiguration = new DeviceConfiguration();
                if (Identity != null && Identity.DeviceModel.Equals("EHO"))
                {
                    // File-name rewriting for this model happens only when the path contains
                    // UIV0.xml, matched case-insensitively, and the connection properties carry a
                    // parameter-set version.
                    if (_DataSource != null && _DataSource.ConnectionProperties.ContainsKey("PARAMETERSETVERSION"))
                    {
                        // IndexOf ignores case but the Replace calls below are case-sensitive, so
                        // a path spelled with different casing passes this check but is left
                        // unchanged.
                        int indexOfUIXmlName = _DeviceConfigurationPath.IndexOf
                        ("UIV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                        string parameterSetVersion = _DataSource.ConnectionProperties.GetValueAsString("PARAMETERSETVERSION");
                        if(!string.IsNullOrEmpty(parameterSetVersion) && indexOfUIXmlName != -1)
                        {
                            // new Version throws FormatException or ArgumentException on a
                            // malformed string; the outer catch then logs a load failure and
                            // nothing is loaded.
                            Version currentParameterVersion = new Version(parameterSetVersion);
                            if (currentParameterVersion.Build < 0)
                                currentParameterVersion = new Version(currentParameterVersion.Major, 0, currentParameterVersion.Minor);
                            // Version picks the UI file by Major and Build, which is the third
                            // part of the version string. For example, "2.0.19" gives UIV2_3.xml,
                            // "2.0.20" gives UIV2_2.xml, "4.0.0" gives UIV2_4.xml and "4.0.1"
                            // gives UIV2_5.xml. A two-part string such as "1.19" is read as
                            // 1.0.19, as the data source does. A Major not listed here leaves the
                            // path unchanged.
                            if (currentParameterVersion.Major == 1 && currentParameterVersion.Build < 19 
                                || currentParameterVersion.Major == 2 && currentParameterVersion.Build < 20 
                                || currentParameterVersion.Major == 3)
                            {
                                _DeviceConfigurationPath=_DeviceConfigurationPath.Replace("UIV0.xml","UIV2_3.xml");
                            }
                            else if ((currentParameterVersion.Major == 1 && currentParameterVersion.Build >= 19)
                                || (currentParameterVersion.Major == 2 && currentParameterVersion.Build >= 20))
                            {
                                _DeviceConfigurationPath = _DeviceConfigurationPath.Replace("UIV0.xml", "UIV2_2.xml");
                            }
                            else if ((currentParameterVersion.Major == 4 &&  currentParameterVersion.Build == 0))
                            {
                                _DeviceConfigurationPath = _DeviceConfigurationPath.Replace("UIV0.xml", "UIV2_4.xml");
                            }
                            else if (currentParameterVersion.Major == 4 && currentParameterVersion.Build > 0)
                            {
                                _DeviceConfigurationPath = _DeviceConfigurationPath.Replace("UIV0.xml", "UIV2_5.xml");
                            }
                        }
                    }
                }
                // This step applies to every model and runs after the version rewrite, so for
                // revision 3 the name UIV2_3.xml becomes UIV2_3_3.xml. Revisions of 0 or 1, or a
                // value that does not parse, leave the path unchanged.
                int devRevision;
                if (_DataSource.ConnectionProperties.ContainsKey("DEVREVISION") && 
                    int.TryParse(_DataSource.ConnectionProperties["DEVREVISION"],out devRevision ) && devRevision > 1)
                {
                    // string.Replace rewrites every ".xml" in the whole path, including any that
                    // appear in directory names.
                    _DeviceConfigurationPath = _DeviceConfigurationPath.Replace(".xml", "_" + devRevision.ToString() + 
                        ".xml");
                }
                // The Info line is written only after Load returns, so a failed load produces only
                // the error logged by the catch below.
                _Deviceconfiguration.Load(_DeviceConfigurationPath);
                Log.Info(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Loading Device Configuration " + _DeviceConfigurationPath);
                
                #region RTS Device UI Modification

                // For this model with a user level present, the loaded UI configuration is edited
                // in memory through the static ModifyUIXml helper, using register mappings read
                // from XML next to the executing assembly.
                if (Identity != null && Identity.DeviceModel.Equals("RTS"))
                {
                    // Reading device user level from ConnectionProperties dictionary(above dictionary contains device user level information).
                    if (_DataSource.ConnectionProperties.ContainsKey("USER_LEVEL"))
                    {
                        XML_Operation operation = new XML_Operation();

                        string strRegisterMappingXmlFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
                                                          _DeviceRegisterMappingPath;

                        RegisterMapping _registerMapping = operation.LoadDataFromXML(
                                                                        strRegisterMappingXmlFolderPath,
                                                                        RegisterMappingFileName,
                                                                        RegisterMappingSchemaFileName);

                        // Int32.Parse throws on a non-numeric USER_LEVEL; the outer catch logs it
                        // as a load failure even though the configuration has already loaded, and
                        // all later UI edits are skipped.
                        ModifyUIXml.CurrentUserLevel = Int32.Parse(_DataSource.ConnectionProperties["USER_LEVEL"]);

                        Log.Info(MethodBase.GetCurrentMethod().DeclaringType.Name + ". Your preferred user level is: '" + ModifyUIXml.CurrentUserLevel.ToString() + "'");

                        ModifyUIXml.FindAllUIControls(_Deviceconfiguration.GetSection("widgetSection"));
                        
                        ModifyUIXml.AddMenuItemsToList(_Deviceconfiguration.GetSection("navigationSection"));

                        // The edits need at least one mapped parameter. The menu names to hide go
                        // into application-wide properties, where they stay until the else branch
                        // below removes them.
                        if (_registerMapping != null && _registerMapping.Parameters != null
                            && _registerMapping.Parameters.Count() > 0)
                        {
                            ModifyUIXml.ModifyParameterCategoryAttribute(_registerMapping.ParameterCategories);
                            ModifyUIXml.ModifyUIAttribute(_registerMapping.Parameters);
                            ModifyUIXml.ModifyButtonAttribute(_registerMapping.Commands);

                            string menuNamesToHide = ModifyUIXml.GetMenuNamesToHide(_registerMapping);
                            System.Windows.Application.Current.Properties["MenuNamesToHide"] = menuNamesToHide;
                        }
                    }
                }

                #endregion

                #region User Level and Setup Level proceess to add and remove members from Application.Current.Properties Dictionary

                // For the listed models a user level from the connection properties drives
                // ModifyUIAttribute; every other model takes the else branch, which removes the
                // application-wide menu-hiding entry.
                if (Identity != null && ((Identity.DeviceModel.Equals("ICON3000") 
                    || Identity.DeviceModel.Equals("XTE3000") 
                    || Identity.DeviceModel.Equals("ICON2000") 
                    || Identity.DeviceModel.Equals("EFS") 
                    || Identity.DeviceModel.Equals("F01"))))
                {
                    // -1 means no user level was found. Int32.TryParse sets 0 when parsing fails,
                    // so a key that is present but not numeric still passes the test below with
                    // level 0.
                    int userlevel = -1;
                    if (Identity.ProtocolType.Equals("Bluetooth") || Identity.ProtocolType.Equals("RS232"))
                    {
                        if (_DataSource.ConnectionProperties.ContainsKey("XTERS232_USERID"))
                        {
                            Int32.TryParse(_DataSource.ConnectionProperties["XTERS232_USERID"], out userlevel);
                        }
                    }

                    if (Identity.ProtocolType.Equals("HART") || Identity.ProtocolType.Equals("Modbus"))
                    {
                        if (Identity.SoftwareRevision.Equals(36866)
                            || Identity.SoftwareRevision.Equals(36867))
                        {
                            if (_DataSource.ConnectionProperties.ContainsKey("USER_LEVEL"))
                            {
                                // Only the two software revisions checked above read USER_LEVEL
                                // over these two protocols; other revisions leave the level at -1
                                // and skip the UI edits.
                                Int32.TryParse(_DataSource.ConnectionProperties["USER_LEVEL"], out userlevel);
                            }
                        }
                    }
                    if (userlevel > -1)
                    {
                        ModifyUIXml.AddAllConfigurableControlsToList(_Deviceconfiguration.GetSection("widgetSection"));

                          // Starts false and becomes true only when a parameter-set version is
                          // present and reaches the threshold for the model, so a device with no
                          // version never gets the feature.
                          bool isGasmaxCalSupported = false;
                        if (Identity.ContainsKey("PARAMETERSETVERSION"))
                        {
                            // Version fields compare numerically, so "7.10" (minor 10) counts as
                            // later than "7.03" (minor 3), while "7.2" (minor 2) falls below it.
                            Version parameterSetVersion = new Version(Convert.ToString(Identity["PARAMETERSETVERSION"]));
                        
                        // Each model family has its own minimum version. A version below the
                        // threshold, or a model outside these groups, leaves the flag false while
                        // ModifyUIAttribute still applies the user level.
                        if ((Identity.DeviceModel.Equals("ICON2000") 
                                && parameterSetVersion.CompareTo(new Version("7.03")) >= 0)
                            ||
                            ((Identity.DeviceModel.Equals("EFS") 
                                || Identity.DeviceModel.Equals("F01"))
                                && (parameterSetVersion.CompareTo(new Version("7.03")) >= 0 
                                    || parameterSetVersion.CompareTo(new Version("9.44")) >= 0)) ||
                            ((Identity.DeviceModel.Equals("ICON3000") 
                            || Identity.DeviceModel.Equals("XTE3000")) 
                            && parameterSetVersion.CompareTo(new Version("9.11")) >= 0))
                        {
                                isGasmaxCalSupported = true;
                            }
                        }

                        ModifyUIXml.ModifyUIAttribute(userlevel, isGasmaxCalSupported);
                    }
                }
                else
                {
                    // Remove MenuNamesToHide key and value from Application.Current.Properties dictionary
                    // (This step is required to remove all other device's MenuNamesToHide value from Application.Current.Properties)
                    if (System.Windows.Application.Current.Properties["MenuNamesToHide"] != null)
                    {
                        // Application.Current.Properties returns null for a missing key, so the
                        // check above does not throw when no device has set the entry.
                        System.Windows.Application.Current.Properties.Remove("MenuNamesToHide");
                    }
                }

                #endregion

            }
            catch (Exception e)
            {
                // Every failure in this method ends here: it is logged with the path as rewritten
                // so far, and Initialize carries on with whatever configuration state was reached.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Failed to load device application configuration file: " + _DeviceConfigurationPath, e);

            }            
        }

        virtual public void InitializeSubscriptionThread()
        {
            // Cleared before either loop starts so a device that was stopped can be restarted by
            // calling this method again.
            _Isstopped = false;
            _VariableChangeNotifyWorker = new BackgroundWorker();
            _VariableChangeNotifyWorker.WorkerSupportsCancellation = true;
            _VariableChangeNotifyWorker.WorkerReportsProgress = true;
            _VariableChangeNotifyWorker.DoWork += new DoWorkEventHandler(_VariableChangeNotifyWorker_DoWork);
            _VariableChangeNotifyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_VariableChangeNotifyWorker_RunWorkerCompleted);
            // The worker runs _VariableChangeNotifyWorker_DoWork on a thread-pool thread. Its
            // ReportProgress calls raise ProgressChanged through the synchronization context
            // captured here, so whoever subscribes to ProgressChanged receives each dequeued
            // variable there.
            _VariableChangeNotifyWorker.RunWorkerAsync();

            //Subscription thread
            Thread thread = new Thread(SubscriptionThread);
            // A new GUID in the name keeps threads of several devices apart in a debugger or log.
            thread.Name = "Subscription Thread :" + Guid.NewGuid();
            thread.Start();

            // Busy-waits in 5 ms steps until SubscriptionThread sets the flag, so Initialize does
            // not go on to InitializeFeatures before subscriptions can run.
            while (!_SubscriptionStarted)
            {
                Thread.Sleep(5);
            }
        }

        virtual public void LoadWidget()
        {
            
        }

        /// <summary>
        /// Logs errors raised by the variable change notify worker.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        protected void _VariableChangeNotifyWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only e.Error is inspected; a loop ended by _Isstopped completes without error and
            // logs nothing.
            try
            {
                if (e.Error != null)
                {
                    Log.Fatal(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                        e.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Error in _VariableChangeNotifyWorker_RunWorkerCompleted", ex);
            }
        }

        #region PublishChange Notification related codes.

        /// <summary>
        /// Gets or sets the queue of variables awaiting change notification. Callers enqueue under a
        /// lock on the queue, which the worker takes to dequeue.
        /// </summary>
        public Queue<IVariable> PublishChangeNotificationQueue
        {
            // The setter replaces the queue outright; items already in the old queue are not
            // carried over, and the worker reads the property afresh on every pass.
            get { return _PublishChangeNotificationQueue; }
            set { _PublishChangeNotificationQueue = value; }
        }

        /// <summary>
        /// To handle communication status over all screens.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        virtual protected void _VariableChangeNotifyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop checks _Isstopped, not CancellationPending, so it ends only through Stop or
            // Dispose. An exception anywhere ends the loop for good after a Fatal log entry.
            try
            {
                HiPerfTimer timerCommunication = new HiPerfTimer();

                // The status poll waits until the queue is empty: while items keep arriving, the
                // DeviceCommunicationStatus update can be delayed past the 4000 ms period.
                int pt = 4000; //4 seconds.

                timerCommunication.Start(pt);
                while (!_Isstopped)
                {
                    // Count is read outside the lock; the Dequeue below relies on this worker
                    // being the only thread taking items out, so a non-empty count seen here still
                    // holds inside the lock.
                    if (PublishChangeNotificationQueue != null 
                        && PublishChangeNotificationQueue.Count > 0)
                    {
                        IVariable var;
                        lock (PublishChangeNotificationQueue)
                        {
                            var = PublishChangeNotificationQueue.Dequeue();
                        }
                        // One variable per pass followed by a 1 ms sleep, so the queue drains at
                        // no more than roughly one item per millisecond.
                        _VariableChangeNotifyWorker.ReportProgress(0, var);
                        Thread.Sleep(1);
                    }
                    else
                    {
                        // When the 4000 ms timer has run out, the data source's communication
                        // status is stored in the DeviceCommunicationStatus variable and a change
                        // event is fired. The timer restarts whether or not a data source exists.
                        if (timerCommunication.IsExpired)
                        {
                            if (DataSource != null)
                            {
                                int communicationStatus = DataSource.GetCommunicationStatus();
                                IVariable variableCommunicationStatus = this.GetOrCreateVariable("DeviceCommunicationStatus");
                                if (variableCommunicationStatus != null)
                                {
                                    variableCommunicationStatus.UpdateValue(communicationStatus);
                                    variableCommunicationStatus.FireValueChanged();
                                }
                            }

                            timerCommunication.Start(pt);
                        }

                        // The 3 ms sleep on idle passes keeps the loop from spinning a core while
                        // still picking up new items quickly.
                        Thread.Sleep(3);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    ex.Message);
            }
        }
        #endregion

        protected void InitializeFormatters()
        {
            // Uses the UI configuration when one exists, otherwise the base configuration. After
            // InitializeUIConfiguration has run, _Deviceconfiguration is never null, so the second
            // branch only serves callers that skip that step.
            Section formatterSection = null;
            if (_Deviceconfiguration != null)
            {
                formatterSection = _Deviceconfiguration.GetSection("formatterSection");
            }

            else
            {
                formatterSection = _FDADeviceConfiguration.GetSection("formatterSection");
            }

            if (formatterSection != null && formatterSection.Children != null)
            {
                foreach (ElementDefinition definition in formatterSection.Children)
                {
                    try
                    {
                        if (definition is FormatterDefinition)
                        {
                            FormatterDefinition formatterDefinition = definition as FormatterDefinition;
                            // The formatter type is named in the definition. A type that cannot be
                            // loaded, or that is not an IValueFormatter, is skipped without a log
                            // entry.
                            Type formatterType = TypeLoader.LoadType(formatterDefinition.Type);
                            if (formatterType != null)
                            {
                                // Activator.CreateInstance needs a public parameterless
                                // constructor; a type without one throws, and the catch below logs
                                // it and moves to the next definition.
                                IValueFormatter Formatter= Activator.CreateInstance(formatterType) as IValueFormatter;
                                if (Formatter != null)
                                {
                                    // Device and Definition are set before Initialize so the
                                    // formatter can read both while it sets itself up.
                                    Formatter.Device = this;
                                    Formatter.Definition = formatterDefinition;
                                    Formatter.Initialize();
                                    // Stored under the definition's name; a later definition with
                                    // the same name replaces the earlier one. GetFormatter falls
                                    // back to the entry named Generic.
                                    _Formatters[definition.Name] = Formatter;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Error in initializing formatter ", e);
                    }
                }
            }
        }
        #endregion

        #region DataSource Related Methods

        /// <summary>
        /// To get unit and update value for unit data iem.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public StatusCode ReadUnitValueForDataItem(OperationContext context, Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo)
        {            
            // Follows the item's Unit property to another item and reads that one. For example, if
            // item A's Unit property holds "B", item B is read and its value returned.
            Guard.ArgumentNotNull(item, "item");
            FDAVariableDefinition dataItemVariableDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);
            if (dataItemVariableDefinition != null && dataItemVariableDefinition.ContainsElement("Unit"))
            {
                PropertyDefinition propertydef = (dataItemVariableDefinition.GetElement("Unit") as PropertyDefinition);
                return ReadUnitItem(context, new Item(propertydef.Value), out value, out diagnosticInfo);
            }
            // With no definition or no Unit property the value is null and the status is Bad,
            // which the enum lookup below treats as no match.
            value = null;
            diagnosticInfo = new DiagnosticInfo();
            return StatusCode.Bad;
        }

        public StatusCode ReadUnitEnumItemForDataItem(OperationContext context, Item item, out EnumItem enumDataValue, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(item, "item");
            StatusCode status = StatusCode.Bad;
            enumDataValue = null;
            diagnosticInfo = null;
            ItemValueResult unitDataValue;

            FDAVariableDefinition dataItemVariableDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);
            // The unit is read first, and its status is what the method returns, whether or not an
            // enum entry is found.
            status = ReadUnitValueForDataItem(context, item, out unitDataValue, out diagnosticInfo);

            if (dataItemVariableDefinition != null && dataItemVariableDefinition.ContainsElement("Unit"))
            {
                PropertyDefinition propertydef = (dataItemVariableDefinition.GetElement("Unit") as PropertyDefinition);

                FDAVariableDefinition unitDataItemVariableDefinition = FDADeviceConfiguration.GetDataItemTag(propertydef.Value);
                if (unitDataItemVariableDefinition != null && unitDataItemVariableDefinition.ContainsElement("Enum"))
                {
                    PropertyDefinition propertyenumdef = (unitDataItemVariableDefinition.GetElement("Enum") as PropertyDefinition);

                    EnumVariableDefinition enumdef = FDADeviceConfiguration.GetDataItemTag(propertyenumdef.Value) as EnumVariableDefinition;
                    if (enumdef != null)
                    {
                        ElementDefinition enumitem = null;
                        // The unit item's Enum property names an EnumVariableDefinition. Its
                        // children are scanned for the first whose value matches the unit value
                        // read above.
                        if(enumdef.Children != null && unitDataValue != null && unitDataValue.Value != null)
                        {
                            foreach (ElementDefinition typ in enumdef.Children)
                            {
                                // Values are compared by string form, so a read value of integer 2
                                // matches a child whose Value is "2". Without a match
                                // enumDataValue stays null while the status can still be Good.
                                if (typ.Value.ToString() == unitDataValue.Value.ToString())
                                {
                                    enumitem = typ;
                                    break;
                                }
                            }

                        }
                        
                        if (enumitem != null)
                        {
                            // The last argument is always -1 here.
                            enumDataValue = new EnumItem(enumitem.Name, enumitem.Value, enumitem.Label, -1);
                        }
                    }
                }
            }

            return status;
        }

        public StatusCode ReadUnitItem(OperationContext context, Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(item, "item");
            
            StatusCode status = StatusCode.Bad;            

            FDAVariableDefinition dataItemVariableDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);

            // Passes straight to the single-context Read overload, which also updates the matching
            // variable.
            return Read(context, item, out value, out diagnosticInfo);
        }

        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="ObjectItemsToRead">The items to read.</param>
        /// <param name="valueResultCollection">The value result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns></returns>
        public StatusCode Read(OperationContext context, ObjectItemCollection ObjectItemsToRead, out
            ItemValueResultCollection valueResultCollection,out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The data source fills both out collections; exceptions it throws are logged and do
            // not leave this method.
            StatusCode status = StatusCode.Good;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            try
            {
                status = _DataSource.Read(context, ObjectItemsToRead,
                    out valueResultCollection, out diagnosticInfoCollection);
            }
            catch (Exception e)
            {
                Log.ErrorException("Error _DataSource.Read " + ObjectItemsToRead.ToString(),e);
            }
            // Callers always get a diagnostics collection, sized to the request when the data
            // source returned none.
            if(diagnosticInfoCollection == null)
                diagnosticInfoCollection = new DiagnosticInfoCollection(ObjectItemsToRead.Count);
            // With no result collection, the status is returned without touching any variable or
            // calling the error hook.
            if (valueResultCollection == null)
                return status;

            if (StatusCode.IsGood(status))
            {
                foreach (ItemValueResult valueResult in valueResultCollection)
                {
                    if (valueResult != null && !string.IsNullOrEmpty(valueResult.Name))
                    {
                        // Each named result creates its variable if needed and fires a change
                        // event, so reads keep the variable collection current for bound UI.
                        IVariable variable = GetOrCreateVariable(valueResult.Name);
                        if (variable != null)
                        {
                            variable.UpdateValue(valueResult);
                            variable.FireValueChanged();
                        }
                        if (!valueResultCollection.Contains(valueResult.Name))
                        {
                            valueResultCollection.Add(valueResult);
                        }
                    }
                }
            }

            // Results are pushed into variables only when the status is good, but the error hook
            // runs whenever the status is an error, with whatever results came back.
            if (StatusCode.IsError(status))
            {
                HandleReadErrorWarningMessage(valueResultCollection);
            }

            return status;
        }
        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="valueResultCollection">The value result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns></returns>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out
            ItemValueResultCollection valueResultCollection,out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Same steps as the ObjectItemCollection overload, for a plain ItemCollection;
            // Read(string, out object), ReadSync and ReadUnitItem all end up here.
            StatusCode status = StatusCode.Good;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            try
            {
                status = _DataSource.Read(context, itemsToRead,
                    out valueResultCollection, out diagnosticInfoCollection);
            }
            catch (Exception e)
            {
                Log.ErrorException("Error _DataSource.Read " + itemsToRead.ToString(),e);
            }
            if(diagnosticInfoCollection == null)
                diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            if (valueResultCollection == null)
                return status;

            if (StatusCode.IsGood(status))
            {
                foreach (ItemValueResult valueResult in valueResultCollection)
                {
                    if (valueResult != null && !string.IsNullOrEmpty(valueResult.Name))
                    {
                        IVariable variable = GetOrCreateVariable(valueResult.Name);
                        if (variable != null)
                        {
                            variable.UpdateValue(valueResult);
                            variable.FireValueChanged();
                        }
                        if (!valueResultCollection.Contains(valueResult.Name))
                        {
                            valueResultCollection.Add(valueResult);
                        }
                    }
                }
            }

            if (StatusCode.IsError(status))
            {
                HandleReadErrorWarningMessage(valueResultCollection);
            }

            return status;
        }

        /// <summary>
        /// Performs a synchronous read that blocks on both device and client: the device read
        /// completes, and the device variables are updated, before it returns.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="valueResultCollection">The value result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns></returns>
        public StatusCode ReadSync(OperationContext context, ItemCollection itemsToRead, out
            ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Simply calls Read, whose data source call returns only when the values are in and
            // the variables have been updated.
            return Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
        }

        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out
            ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection,int addressToRead)
        {
            // The address is passed through to the data source. Unlike the other Read overloads,
            // results update variables whatever the status, so a Bad status can still push values
            // to the UI.
            StatusCode status = StatusCode.Good;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            try
            {
                status = _DataSource.Read(context, itemsToRead,
                    out valueResultCollection, out diagnosticInfoCollection,addressToRead);
            }
            catch (Exception e)
            {
                Log.ErrorException("Error _DataSource.Read " + itemsToRead.ToString(), e);
            }
            if (diagnosticInfoCollection == null)
                diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            if (valueResultCollection == null)
                return status;

             foreach (ItemValueResult valueResult in valueResultCollection)
             {
                 if (valueResult != null && !string.IsNullOrEmpty(valueResult.Name))
                 {
                        IVariable variable = GetOrCreateVariable(valueResult.Name);
                        if (variable != null)
                        {
                            variable.UpdateValue(valueResult);
                            variable.FireValueChanged();
                        }
                        if (!valueResultCollection.Contains(valueResult.Name))
                        {
                            valueResultCollection.Add(valueResult);
                        }
                    }
            }


            if (StatusCode.IsError(status))
            {
                HandleReadErrorWarningMessage(valueResultCollection);
            }

            return status;
        }

        /// <summary>
        /// Empty here; subclasses override it to report read errors. It receives the raw result
        /// collection, which may be partly filled.
        /// </summary>
        virtual protected void HandleReadErrorWarningMessage(ItemValueResultCollection itemValueResultCollection)
        {
        }

        /// <summary>
        /// Reads the value of a FDA item.
        /// </summary>
        /// <param name="FDAName">Name of the FD aname.</param>
        /// <param name="value">The value.</param>
        /// <returns>StatusCode.</returns>
        public StatusCode Read(String FDAName, out object value)
        {
            // Wraps one name in a one-item collection and returns the first result's Value; the
            // value stays null unless the status is good and a non-null result came back.
            Guard.StringNotNullOrEmpty(FDAName, "FDAName");

            DiagnosticInfoCollection diag;
            ItemValueResultCollection valResult;
            ItemCollection itms = new ItemCollection();
            StatusCode status = StatusCode.Bad;
            value = null;
            try
            {
                
                Item itm = new Item();
                itm.Name = FDAName;
                itms.Add(itm);

                value = null;

                status = Read(new OperationContext(), itms, out valResult, out diag);


                if (StatusCode.IsGood(status) && valResult != null && valResult.Count >= 1 && valResult[0] != null)
                {
                    value = valResult[0].Value;
                }

            }
            catch (ArgumentOutOfRangeException argumentOutOfRangeExcep)
            {
                // An ArgumentOutOfRangeException raised while reading is reported with this
                // specific status code rather than a plain Bad.
                status = new StatusCode(0x80AE0000u);
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "Error while reading items " + itms.ToString(), argumentOutOfRangeExcep);
                
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;               
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                     "Error while reading items " + itms.ToString(), e);
            }
           

            return status;
        }

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="writeItemFDAName">Name of the item to write.</param>
        /// <param name="value">The value.</param>
        public StatusCode Write(String writeItemFDAName, object value)
        {
            // Builds a one-item write, so the result collection and diagnostics are discarded and
            // only the status reaches the caller.
            Guard.StringNotNullOrEmpty(writeItemFDAName, "writeItemFDAName");
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            ItemResultCollection resultCollection;
            DiagnosticInfoCollection diagnosticStatus;
            StatusCode status = StatusCode.Bad;
            try
            {
                ItemValue itemValue = new ItemValue();
                itemValue.Name = writeItemFDAName;
                itemValue.Value = value;
                itemsToWrite.Add(itemValue);
                // Priority 1 is set here, and the overload sets it to 1 again on the same context.
                return Write(new OperationContext() { Priority = 1 }, itemsToWrite, out resultCollection, out diagnosticStatus);
            }
            catch (Exception e)
            {
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }

            return status;
        }
        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out
            ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Every data source call in this class runs under priority 1, so writes issued through
            // it cannot ask for another priority.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();
            // Arrays sized to the request are passed by ref; the data source may fill them in
            // place or replace them, so both are null-checked afterwards.
            ItemResult[] results = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagnosticInfo = new DiagnosticInfo[itemsToWrite.Count];
            try
            {
                // The caller's context is changed, not a copy, so the Priority of a context passed
                // in stays 1 after the call.
                context.Priority = 1;
                status = _DataSource.Write(context, itemsToWrite, ref results, ref diagnosticInfo);
                
                if (results != null)
                {
                    foreach (ItemResult result in results)
                    {
                        if (result != null)
                        {
                            if (result != null && StatusCode.IsGood(result.StatusCode))
                            {
                                // A good write whose VariableDefinition sets UpdateOnWrite updates
                                // the local variable from the value sent, without reading it back.
                                // Writing 50 shows 50 in bound controls at once.
                                VariableDefinition def = GetVariableDefinition(result.Name);
                                if (def != null && def.UpdateOnWrite)
                                {
                                    IVariable variable = GetOrCreateVariable(result.Name);
                                    if (variable != null && itemsToWrite.Contains(result.Name) 
                                        && itemsToWrite[result.Name].Value != null)
                                    {
                                        // Results without a definition, with UpdateOnWrite false,
                                        // or whose written value was null leave the variable
                                        // unchanged until the next read.
                                        variable.UpdateValue(itemsToWrite[result.Name].Value);
                                        variable.FireValueChanged();
                                    }
                                }
                            }
                            // Each non-null result is added once, in the order the data source
                            // returned them.
                            if (!resultCollection.Contains(result))
                            {
                                resultCollection.Add(result);
                            }
                        }
                    }

                }

                // Diagnostics are copied in array order so positions line up with the items
                // written.
                if (diagnosticInfo != null)
                {
                    foreach (DiagnosticInfo diag in diagnosticInfo)
                    {
                        diagnosticInfoCollection.Add(diag);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from updating a variable, turns the status to Bad.
                // Results and diagnostics added before the failure stay in the out collections.
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }


            return status;
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        public virtual StatusCode Write(OperationContext context, ObjectItemCollection itemsToWrite, out
            ItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The data source writes the object items and fills the result and diagnostics
            // collections itself. No variable is updated, so bound UI sees these values only on a
            // later read.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemValueResultCollection();
            try
            {
                context.Priority = 1;
                status = _DataSource.Write(context, itemsToWrite,
                     out resultCollection, out diagnosticInfoCollection);
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }


            return status;
        }
        
        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        public virtual StatusCode Write(OperationContext context, bool showWriteProgress, ItemValueCollection itemsToWrite, out
            ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Follows the same steps as the plain ItemValueCollection overload: priority 1,
            // updates for items with UpdateOnWrite, and results and diagnostics copied out.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();
            ItemResult[] results = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagnosticInfo = new DiagnosticInfo[itemsToWrite.Count];
            try
            {
                context.Priority = 1;
                status = _DataSource.Write(context,itemsToWrite, ref results, ref diagnosticInfo);

                if (results != null)
                {
                    foreach (ItemResult result in results)
                    {
                        if (result != null)
                        {
                            if (result != null && StatusCode.IsGood(result.StatusCode))
                            {
                                VariableDefinition def = GetVariableDefinition(result.Name);
                                if (def != null && def.UpdateOnWrite)
                                {
                                    IVariable variable = GetOrCreateVariable(result.Name);
                                    if (variable != null && itemsToWrite.Contains(result.Name)
                                        && itemsToWrite[result.Name].Value != null)
                                    {
                                        variable.UpdateValue(itemsToWrite[result.Name].Value);
                                        variable.FireValueChanged();
                                    }
                                }
                            }
                            if (!resultCollection.Contains(result))
                            {
                                resultCollection.Add(result);
                            }
                        }
                    }

                }

                if (diagnosticInfo != null)
                {
                    foreach (DiagnosticInfo diag in diagnosticInfo)
                    {
                        diagnosticInfoCollection.Add(diag);
                    }
                }
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }


            return status;
        }

        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out
        ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection,int addressToWrite)
        {
            // Same as the plain ItemValueCollection overload, with the address passed to the data
            // source.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();
            ItemResult[] results = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagnosticInfo = new DiagnosticInfo[itemsToWrite.Count];
            try
            {
                context.Priority = 1;
                status = _DataSource.Write(context, itemsToWrite, ref results, ref diagnosticInfo,addressToWrite);


                if (results != null)
                {
                    foreach (ItemResult result in results)
                    {
                        if (result != null)
                        {
                            if (result != null && StatusCode.IsGood(result.StatusCode))
                            {
                                VariableDefinition def = GetVariableDefinition(result.Name);
                                if (def != null && def.UpdateOnWrite)
                                {
                                    IVariable variable = GetOrCreateVariable(result.Name);
                                    if (variable != null && itemsToWrite.Contains(result.Name)
                                        && itemsToWrite[result.Name].Value != null)
                                    {
                                        variable.UpdateValue(itemsToWrite[result.Name].Value);
                                        variable.FireValueChanged();
                                    }
                                }
                            }
                            if (!resultCollection.Contains(result))
                            {
                                resultCollection.Add(result);
                            }
                        }
                    }

                }

                if (diagnosticInfo != null)
                {
                    foreach (DiagnosticInfo diag in diagnosticInfo)
                    {
                        diagnosticInfoCollection.Add(diag);
                    }
                }
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }


            return status;
        }
        
        
        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out
            byte[] result, out DiagnosticInfo diagnosticInfo)
        {
            // Returns the raw response bytes from the data source; no variable is updated.
            StatusCode status = StatusCode.Good;
            diagnosticInfo = new DiagnosticInfo();
            result = null;
            try
            {
                context.Priority = 1;
                status = _DataSource.Write(context, itemToWrite, out result,
                    out diagnosticInfo);
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }

            return status;
        }

        /// <summary>
        /// Writes the FC100.
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="RequestMsgId">The request message id</param>
        /// <param name="ProgramType">The program type</param>
        /// <param name="resultCollection">The database NAK and Timeout resend request</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info.</param>
        public virtual StatusCode WriteFC100(OperationContext context, int RequestMsgId, 
            int ProgramType, ref FWDResponseResult resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The diagnostics array is preallocated with two slots for the data source to fill;
            // whatever the array holds afterwards is copied into the collection.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            context.Priority = 1;
            // The data source updates the caller's response object through the ref parameter, so
            // it stays valid for the caller to inspect after a failure.
            DiagnosticInfo[] diagnosticInfo = new DiagnosticInfo[2];
            try
            {
                status = _DataSource.WriteFC100(context, RequestMsgId, ProgramType,
                    ref resultCollection, ref diagnosticInfo);

                if (diagnosticInfo != null)
                {
                    foreach (DiagnosticInfo diag in diagnosticInfo)
                    {
                        diagnosticInfoCollection.Add(diag);
                    }
                }
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }

            return status;
        }

        /// <summary>
        /// Writes the FC100 Upgrade.
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="RequestMsgId">The request message id</param>
        /// <param name="resultCollection">The database NAK and Timeout resend request</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info.</param>
        public virtual StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId,
            byte[] loadBlock, int nextAddress, bool dummyOperation, bool _isApplicationupgrade, 
            ref FWDResponseResult resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Forwards one load block with its address and flags, copying diagnostics out the same
            // way as WriteFC100.
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            context.Priority = 1;
            DiagnosticInfo[] diagnosticInfo = new DiagnosticInfo[2];
            try
            {
                status = _DataSource.WriteFC100Upgrade(context, RequestMsgId, loadBlock, nextAddress, dummyOperation, _isApplicationupgrade,
                    ref resultCollection, ref diagnosticInfo);

                if (diagnosticInfo != null)
                {
                    foreach (DiagnosticInfo diag in diagnosticInfo)
                    {
                        diagnosticInfoCollection.Add(diag);
                    }
                }
            }
            catch (Exception e)
            {
                status = StatusCode.Bad;
                Log.ErrorException("Error occurred while Writing Value to actuator.", e);
            }

            return status;
        }
        
        /// <summary>
        /// Writes the firmware download items.
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        public virtual StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress,
            short startReg, byte numOfReg,
            int[] regData, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Unlike the other write methods, there is no try/catch and no priority change:
            // exceptions from the data source reach the caller.
            return _DataSource.WriteFWDownloadItems(context, slaveAddress, startReg, numOfReg,
                    regData, out diagnosticInfo);
         }        

        #endregion
        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public virtual void Disconnect()
        {

            // The data source is disconnected first, then every variable is closed and disposed,
            // so references held elsewhere point at disposed variables and later lookups create
            // new ones.
            if (_DataSource != null)
            {
                _DataSource.Disconnect();
            }
            ClearVariableCollection();
        }

        /// <summary>
        /// Shuts down this instance.
        /// </summary>
        virtual public void ShutDown()
        {
        }

        /// <summary>
        /// Clears the variable collection.
        /// </summary>
        public virtual void ClearVariableCollection()
        {
            // Close runs before Dispose on each variable. After the loop the collection is
            // emptied, and the feature manager's state is cleared too.
            if (_VariableCollection != null)
            {
                foreach (IVariable variable in _VariableCollection)
                {
                    variable.Close();
                    variable.Dispose();
                }
                _VariableCollection.Clear();
            }

            if (_FeatureManager != null)
            {
                _FeatureManager.Clear();
            }
        }

        /// <summary>
        /// Clear the selective Variables in the VariableCollection.
        /// It will clear all the Variables in the VariableCollection 
        /// End with the key word.
        /// </summary>
        /// <param name="KeyWordToSerach">The end key word.</param>
        public virtual void ClearSelectiveVariables(string KeyWordToSerach)
        {
        }

        /// <summary>
        /// Pauses the polling in zigbee service.
        /// </summary>
        public virtual void PausePolling()
        {
            // Only passes the request on to the data source; subscriptions and the notification
            // worker keep running.
            if (_DataSource != null)
            {
                _DataSource.PausePolling();
            }
        }

        /// <summary>
        /// Reads the ASYNC.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="deviceReadcallback">The callback.</param>
        public virtual IAsyncResult ReadAsync(OperationContext context,
            ItemCollection itemsToRead,
            DeviceReadCallback deviceReadcallback)
        {
            // The wrapper updates the variable collection before calling the caller's callback, so
            // the callback already sees the new values through GetVariable.
            IAsyncResult result = _DataSource.ReadAsync(context, itemsToRead, response =>
            {
                UpdateVariableCollection(response.ResultCollection);
                deviceReadcallback(response);
            });
            return result;
        }

        /// <summary>
        /// Updates the variable collection.
        /// </summary>
        /// <param name="resultCollection">The result collection.</param>
        public void UpdateVariableCollection(ItemValueResultCollection resultCollection)
        {
            // Variables are created on demand for every named result. Unlike the synchronous Read,
            // the status is not checked here.
            if (resultCollection != null)
            {
                foreach (ItemValueResult result in resultCollection)
                {
                    if (result != null && !string.IsNullOrEmpty(result.Name))
                    {
                        IVariable variable = GetOrCreateVariable(result.Name);
                        if (variable != null)
                        {
                            variable.UpdateValue(result);

                            //if close reset screen enable ,then the data stored in
                            //previous array will cleared.

                            if (WidgetSetName.Equals(MaxTorqueProfileWidget)
                                || WidgetSetName.Equals(TorqueProfileWidget)
                                || WidgetSetName.Equals(TorqueCurveWidget)
                                || WidgetSetName.Equals(XTERS232TorqueCurveWidget)
                                || WidgetSetName.Equals(PressureProfileWidget)
                                || WidgetSetName.Equals(SelfCalibrationPressureProfileWidget)
                                || WidgetSetName.Equals(PSTFSTTorqueProfileWidget)
                                || WidgetSetName.Equals(PSTCurveWidget) ||
                                WidgetSetName.Equals(EFSCurveWidget)
                                || WidgetSetName.Equals(DataLoggerWidget))
                            {
                                // Runs between UpdateValue and FireValueChanged, so listeners on
                                // these widget sets see the variable's stored old value already
                                // moved up.
                                variable.UpdateOldValue();
                            }
                            
                            variable.FireValueChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the requests.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        public void CancelRequests(Guid sessionID)
        {
            // Passes the session on to the data source; subscriptions created with that session
            // keep their entries here.
            this._DataSource.CancelRequests(sessionID);
        }

        /// <summary>
        /// Writes the ASYNC.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <returns></returns>
        public virtual IAsyncResult WriteAsync(OperationContext context,
            ItemValueCollection itemsToWrite,
            DeviceWriteCallback deviceWriteCallback)
        {
            // Priority 1 is set on the caller's context before the write. The callback updates
            // local variables from the written values before passing the response on.
            context.Priority = 1;
            IAsyncResult result = _DataSource.WriteAsync(context, itemsToWrite, response =>
            {
                UpdateVariableCollection(itemsToWrite, response.ResultCollection);
                deviceWriteCallback(response);
            });

            return result;
        }

        /// <summary>
        /// Updates the variable collection.
        /// </summary>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="results">The results.</param>
        public void UpdateVariableCollection(ItemValueCollection itemsToWrite, ItemResultCollection results)
        {
            // Same rule as the synchronous Write: only good results whose definition sets
            // UpdateOnWrite, and whose written value is not null, update the variable.
            if (results != null)
            {
                foreach (ItemResult result in results)
                {
                    if (result != null && StatusCode.IsGood(result.StatusCode))
                    {
                        VariableDefinition def = GetVariableDefinition(result.Name);
                        if (def != null && def.UpdateOnWrite)
                        {
                            IVariable variable = GetOrCreateVariable(result.Name);
                            if (variable != null && itemsToWrite.Contains(result.Name)
                                && itemsToWrite[result.Name].Value != null)
                            {
                                variable.UpdateValue(itemsToWrite[result.Name].Value);
                                variable.FireValueChanged();
                            }
                        }
                    }
                }
            }
        }
        #region Subscription Related

        /// <summary>
        /// Creates the subscription.
        /// </summary>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription()
        {
            // A new GUID string becomes the name. The subscription is not added to the collection,
            // so the subscription thread never runs it until AddSubscription is called.
            return CreateSubscription(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Creates the subscription.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription(string name)
        {
            // Built but not registered; AddSubscription or GetOrCreateSubscription is needed for
            // the subscription thread to see it.
            return new DeviceDataIntervalSubscription(name, this);
        }

        /// <summary>
        /// Creates the subscription.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription(string name,Guid sessionID)
        {
            return new DeviceDataIntervalSubscription(name, this,sessionID);
        }

        public IDeviceDataSubscription GetOrCreateSubscription(string name)
        {
            // Check and create happen under one lock, so two callers asking for the same name get
            // the same instance.
            lock (_SubscriptionLock)
            {

                if (_SubscriptionCollection.Contains(name))
                {
                    return GetSubscription(name);
                }

                IDeviceDataSubscription subscription = new DeviceDataIntervalSubscription(name, this);
                AddSubscription(subscription);

                return subscription;
            }
        }

        /// <summary>
        /// Adds the specified subscription.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        public virtual void AddSubscription(IDeviceDataSubscription subscription)
        {
            // Adding the same subscription twice keeps one entry.
            lock (_SubscriptionLock)
            {
                if (!_SubscriptionCollection.Contains(subscription))
                {
                    _SubscriptionCollection.Add(subscription);
                }
            }
        }

        /// <summary>
        /// Gets the subscription.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IDeviceDataSubscription GetSubscription(string name)
        {
            // Reads without taking the lock; callers needing a consistent view hold
            // _SubscriptionLock, as GetOrCreateSubscription does.
            if (_SubscriptionCollection.Contains(name))
            {
                return _SubscriptionCollection[name];
            }

            return null;
        }

        /// <summary>
        /// Removes the subscription.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        public void RemoveSubscription(IDeviceDataSubscription subscription)
        {
            // Unsubscribe runs even when the subscription was not in the collection; any exception
            // is logged and swallowed.
            lock (_SubscriptionLock)
            {
                try
                {
                    if (_SubscriptionCollection != null && _SubscriptionCollection.Contains(subscription))
                        _SubscriptionCollection.Remove(subscription);

                    // Runs inside the lock, so the subscription thread's next snapshot cannot
                    // include a subscription that is midway through teardown.
                    subscription.Unsubscribe();

                }
                catch (Exception e)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                      Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                      "error while removing subscription", e);
                }

            }
        }

        /// <summary>
        /// Removes the subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public void RemoveSubscription(string subscriptionId)
        {
            // An unknown id is ignored.
            IDeviceDataSubscription subscription = GetSubscription(subscriptionId);
            if (subscription != null)
            {
                RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// Pauses the subscription.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        public void PauseSubscription(IDeviceDataSubscription subscription)
        {
                    // The subscription stays registered, so ResumeAllSubscription can subscribe it
                    // again; passing null throws.
                    subscription.Unsubscribe();
        }

        /// <summary>
        /// Pauses the subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public void PauseSubscription(string subscriptionId)
        {
            // Unlike RemoveSubscription, the subscription stays in the collection; an unknown id
            // does nothing.
            IDeviceDataSubscription subscription = GetSubscription(subscriptionId);
            if (subscription != null)
            {
                subscription.Unsubscribe();
            }
        }
        #endregion

        #region Timer functions

        /// <summary>
        /// Removes all subscription.
        /// </summary>
        public void RemoveAllSubscription()
        {
            
            // Locks the collection object itself while GetSubscriptions and RemoveSubscription
            // lock _SubscriptionLock. Monitor locks are re-entrant, so the nested locks on the
            // same thread do not deadlock.
            if (_SubscriptionCollection != null)
            {
                // Removes nothing once _Isstopped is set, because GetSubscriptions then returns an
                // empty snapshot; Stop relies on calling this first.
                lock (_SubscriptionCollection)
                {

                    // Spin over a local list to prevent the collection changed exception thrown when
                    // items removed from original subscription list being used by other operations.
                    foreach (IDeviceDataSubscription subscription in GetSubscriptions())
                    {
                        RemoveSubscription(subscription);
                    }                               
                }

            }
        }

        /// <summary>
        /// Pauses all subscriptions.
        /// </summary>
        public void PauseAllSubscription()
        {

            // Unsubscribes every registered subscription while holding the lock; all of them stay
            // in the collection for ResumeAllSubscription.
            lock (_SubscriptionLock)
            {

                if (_SubscriptionCollection != null)
                {
                    foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
                    {
                        subscription.Unsubscribe();
                    }

                }
            }


        }

        /// <summary>
        /// Resumes all subscriptions.
        /// </summary>
        public void ResumeAllSubscription()
        {

            // Subscribes every registered subscription under the lock, including ones paused one
            // at a time and one-time subscriptions that have already run.
            lock (_SubscriptionLock)
            {

                if (_SubscriptionCollection != null)
                {
                    foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
                    {
                        subscription.Subscribe();
                    }

                }
            }


        }
        #endregion

        #region Subscription Thread methods
        /// <summary>
        /// Gets the subscriptions.
        /// </summary>
        /// <returns></returns>
        private DeviceDataSubscriptionCollection GetSubscriptions()
        {
            // A fresh collection is returned every time, so callers can add or remove
            // subscriptions while iterating it.
            DeviceDataSubscriptionCollection subscriptions = new DeviceDataSubscriptionCollection();
            // Returns an empty snapshot once stopped or when nothing is registered; the lock is
            // taken only when there is something to copy.
            if (!_Isstopped && _SubscriptionCollection != null && _SubscriptionCollection.Count > 0)
            {
                lock (_SubscriptionLock)
                {
                    foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
                    {
                        // Stopping midway returns only the subscriptions copied so far.
                        if (_Isstopped)
                            break;
                        subscriptions.Add(subscription);
                    }
                }

            }
            return subscriptions;
        }

        /// <summary>
        /// Subscription thread.
        /// </summary>
        private void SubscriptionThread()
        {

            // Set before the loop so InitializeSubscriptionThread can return as soon as this
            // thread is running.
            _SubscriptionStarted = true;
            // One pass per 5 ms at most. A subscription added during a pass is picked up by the
            // next snapshot, and one removed during a pass may still run once in the current pass.
            while (!_Isstopped)
            {
                try
                {
                    // Spin over a local list to prevent the collection changed exception thrown when
                    // items removed from original subscription list being used by other operations.
                    foreach (IDeviceDataSubscription subscription in GetSubscriptions())
                    {
                        try
                        {

                            // A one-time subscription that has already updated is skipped. The
                            // subscription deactivated here is the current one.
                            if (subscription.UpdateOneTime && subscription.IsUpdatedOnce)
                            {
                                if (subscription != null)
                                {
                                    if (subscription.IsActive)
                                    {
                                        subscription.IsActive = false;
                                    }
                                }
                                continue;
                            }

                            // A subscription runs only when it is active and its interval has run
                            // out; inactive or not-yet-due ones wait for a later pass.
                            if (subscription.IsActive && subscription.IsExpired)
                            {
                                subscription.Execute();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception from one subscription is logged and the rest of the
                            // snapshot still runs.
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                                "Exception occurred while fetching subscription in SubscriptionThread ", ex);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                        "Exception occurred in SubscriptionThread ", e);
                }
                finally
                {
                    // Sleeps in finally so a failing pass cannot turn the loop into a tight spin.
                    Thread.Sleep(5);
                }
            }
        }

        #endregion

        public IValueFormatter GetFormatter(string name)
        {
            // After Dispose, _Formatters is null and every lookup returns null.
            if (_Formatters == null)
            {
                return null;
            }

            if (_Formatters.ContainsKey(name))
            {
                return _Formatters[name];
            }

            // An unknown name falls back to the formatter named Generic. If the formatter section
            // defines none, the indexer throws KeyNotFoundException; a null name throws
            // ArgumentNullException from ContainsKey.
            return _Formatters["Generic"];
        }
        #region Variable

        /// <summary>
        /// Gets the or create variable.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IVariable GetOrCreateVariable(string name)
        {
            // Reads, writes, polls and subscriptions all go through this lookup, so a variable
            // exists for any item name that has ever reported a value.
            if (HasVariable(name))
            {
                return GetVariable(name);
            }
            else
            {
                // The new variable is initialized before it is added, so other code never finds a
                // variable in the collection that is not yet set up.
                IVariable variable = new Variable(name, this);
                variable.Initialize();
                AddVariable(variable);
                return variable;
            }
        }

        /// <summary>
        /// Adds the variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        public void AddVariable(IVariable variable)
        {
            // The first variable with a given name is kept and later ones are ignored. After
            // Dispose the collection is null and the add is skipped.
            if (!HasVariable(variable.Name))
            {

                if(_VariableCollection != null)
                    _VariableCollection.Add(variable);
            }
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IVariable GetVariable(string name)
        {
            // Returns null for unknown names and after Dispose.
            if (_VariableCollection != null && _VariableCollection.Contains(name))
            {
                return _VariableCollection[name];
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified name has variable.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool HasVariable(string name)
        {
            if (_VariableCollection != null && _VariableCollection.Contains(name))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Application Commands & Events
        /// <summary>
        /// Prepare to close device.
        /// </summary>
        /// <returns>True if device can be closed, False if closing device should be canceled.</returns>
        virtual public bool PrepareToClose()
        {
            // Always allows closing here; subclasses override it to veto.
            return true;
        }
        
        virtual public void Close()
        {
        }

        /// <summary>
        /// Prints device information.
        /// </summary>
        virtual public void Print()
        {
        }

        /// <summary>
        /// Launches the use case.
        /// </summary>
        /// <param name="useCaseName">Name of the use case.</param>
        virtual public Boolean LaunchUseCase(String useCaseName)
        {
            // Always reports success here; subclasses override it to launch the named use case.
            return true;
        }

        /// <summary>
        /// Launches the use case.
        /// </summary>
        /// <param name="menuDefinition">The menu item definition.</param>
        virtual public void LaunchUseCase(MenuItemDefinition menuDefinition)
        {
        }
        #endregion

        #region Widget
        /// <summary>
        /// Gets the widget.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IWidgetController GetWidget(string name)
        {
            // Returns null for a missing name or for an entry that is not an IWidgetController.
            IWidgetController widget = null;
            if (WidgetCollection.Contains(name))
            {
                widget = WidgetCollection[name] as IWidgetController;
            }

            return widget;
        }

        /// <summary>
        /// Adds the widget.
        /// </summary>
        /// <param name="widget">The widget.</param>
        public void AddWidget(IWidgetController widget)
        {
            // A null widget is ignored.
            if (widget == null)
                return;

            // The collection is recreated when Dispose has set it to null, so widgets can still be
            // added afterwards.
            if (WidgetCollection == null)
            {
                WidgetCollection = new DeviceWidgetCollection();
            }

            // A widget with the same name is replaced, so the newest registration wins.
            if (WidgetCollection.Contains(widget.Name))
            {
                WidgetCollection.Remove(widget.Name);
            }

            WidgetCollection.Add(widget as IWidgetController);
        }

        public void AddWidget(IWidget iWidget)
        {

        }

        /// <summary>
        /// Removes the widget.
        /// </summary>
        /// <param name="widget">The widget.</param>
        public void RemoveWidget(IWidgetController widget)
        {
            // Removal is by name, so a different widget object registered under the same name is
            // removed as well.
            if (widget != null && WidgetCollection.Contains(widget.Name))
                WidgetCollection.Remove(widget.Name);
        }

        /// <summary>
        /// Removes the widget.
        /// </summary>
        /// <param name="widgetName">Name of the widget.</param>
        public void RemoveWidget(string widgetName)
        {
            if (!String.IsNullOrEmpty(widgetName) && WidgetCollection.Contains(widgetName))
            {
                IWidgetController widget = GetWidget(widgetName);
                WidgetCollection.Remove(widgetName);
            }
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// Gets the label for item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns></returns>
        public string GetLabelForItem(string itemName)
        {
            // Falls back to the item name itself when no VariableDefinition exists; otherwise the
            // definition's Label is looked up as a resource key.
            string label = itemName;
            VariableDefinition def = GetVariableDefinition(itemName);
            if (def != null)
            {
                label = ResourceProvider.GetString(def.Label);
            }
            return label;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool isDisposable)
        {
            // Managed resources are released only when disposing; ControlFactory is cleared and
            // the base Dispose is called in both cases.
            if (isDisposable)
            {
                // Set first so both the notification worker and the subscription thread exit on
                // their next check before the collections they read are disposed and nulled.
                _Isstopped = true;
                if (_SubscriptionCollection != null)
                {
                    _SubscriptionCollection.Dispose();
                    _SubscriptionCollection = null;
                }

                if (WidgetCollection != null)
                {
                    WidgetCollection.Dispose();
                    WidgetCollection = null;
                }

                if (_VariableChangeNotifyWorker != null)
                {
                    // CancelAsync only sets CancellationPending; the worker loop actually stops
                    // through _Isstopped set above, and the handlers are detached so a late
                    // completion does not reach this instance.
                    _VariableChangeNotifyWorker.CancelAsync();
                    _VariableChangeNotifyWorker.DoWork -= new DoWorkEventHandler(_VariableChangeNotifyWorker_DoWork);
                    _VariableChangeNotifyWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_VariableChangeNotifyWorker_RunWorkerCompleted);
                    _VariableChangeNotifyWorker.Dispose();
                    _VariableChangeNotifyWorker = null;
                }

                if (_Deviceconfiguration != null)
                {
                    _Deviceconfiguration.Dispose();
                    _Deviceconfiguration = null;
                }

                if (this.ConditionManager != null)
                {
                    this.ConditionManager.Dispose();
                    this.ConditionManager = null;
                }

                // Each formatter is disposed before the dictionary is cleared and set to null;
                // GetFormatter then returns null.
                if (_Formatters != null)
                {
                    IEnumerator Enumerator = _Formatters.Values.GetEnumerator() as IEnumerator;
                    if (Enumerator != null)
                    {
                        while (Enumerator.MoveNext())
                        {
                            IValueFormatter formatter = Enumerator.Current as IValueFormatter;
                            if (formatter != null)
                            {
                                formatter.Dispose();
                                formatter = null;
                            }
                        }

                    }
                    _Formatters.Clear();
                    _Formatters = null;
                }

                if (_VariableCollection != null)
                {
                    _VariableCollection.Dispose();
                    _VariableCollection = null;
                }

                // Variables still waiting in the queue are disposed with it. The worker checks the
                // queue property for null on each pass, so it reads nothing after this.
                if (_PublishChangeNotificationQueue != null)
                {
                    IEnumerator Enumerator = _PublishChangeNotificationQueue.GetEnumerator() as IEnumerator;
                    if (Enumerator != null)
                    {
                        while (Enumerator.MoveNext())
                        {
                            IVariable variable = Enumerator.Current as IVariable;
                            if (variable != null)
                            {
                                variable.Dispose();
                                variable = null;
                            }
                        }

                    }
                    _PublishChangeNotificationQueue.Clear();
                    _PublishChangeNotificationQueue = null;
                }

                if (_FeatureManager != null)
                {
                    _FeatureManager.Dispose();
                    _FeatureManager = null;
                }

                // Controls registered in any of the three dictionaries are disposed here. A
                // control listed under several features or expressions is disposed once per
                // listing, so control Dispose methods must tolerate repeat calls.
                DisposeControlsInMultiDictionary(_EnableIfdictionary);
                _EnableIfdictionary = null;

                DisposeControlsInMultiDictionary(_VisibleIfdictionary);
                _VisibleIfdictionary = null;

                DisposeControlsInMultiDictionary(_IncludeIfdictionary);
                _IncludeIfdictionary = null;

                if (this.UIWidgets != null)
                {
                    this.UIWidgets.Dispose();
                    this.UIWidgets = null;
                }

            }

            // Cleared even when called from a finalizer path with isDisposable false.
            ControlFactory = null;
            
            base.Dispose(isDisposable);
        }

        private void DisposeControlsInMultiDictionary(MultiDictionary<String, IControl> controlDictionary)
        {
            if (controlDictionary == null)
            {
                return;
            }

            // ToList takes a snapshot first, so disposing a control cannot change the sequence
            // being walked.
            controlDictionary.Values.ToList().ForEach((IControl control) =>
            {
                if (control != null)
                {
                    control.Dispose();
                }
            }
            );

            // Cleared after disposal so no disposed control stays reachable through the
            // dictionary.
            controlDictionary.Clear();
        }

        #region IDisposable Members
        /// <summary>
        /// Preform on User Logout
        /// </summary>
        void IDisposable.Dispose()
        {
            // The interface call is forwarded to the parameterless Dispose inherited from the base
            // class.
            this.Dispose();
        }
        #endregion
        #endregion
    }
}
