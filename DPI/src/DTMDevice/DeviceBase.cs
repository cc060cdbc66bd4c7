/*
 * Abstract base for devices that loads a device configuration through a dependency container and
 * then looks up variable and enumeration definitions in it. Subclasses set
 * _FDADeviceConfigurationPath and then call InitializeDeviceConfiguration, which resolves the
 * configuration and loads it from that path. After that, GetVariableDefinition and GetEnumeration
 * read from the loaded configuration. Subclasses implement reading, writing, cancelling, caching
 * and feature checks, and raise change notifications through OnPropertyChanged. Dispose releases
 * the resource provider held by the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;

using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Util;


namespace SOLRELIO.DTMDevice
{
    public abstract class DeviceBase : IDeviceBase, INotifyPropertyChanged, IDisposable
    {    
        /// <summary>
        /// Set only by the constructor that takes a container. InitializeDeviceConfiguration calls
        /// Resolve on it, so an instance built with the parameterless constructor needs a subclass
        /// to assign this field before that call.
        /// </summary>
        protected IDPIContainer _SOLRELIOContainer;
        protected IResourceProvider _ResourceProvider;
        protected IFeatureManager _FeatureManager;

        protected FDADeviceConfiguration _FDADeviceConfiguration;

        protected OperationMode _OperationMode;


        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors below, which add and remove
        /// handlers on this field.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

              
        public IResourceProvider ResourceProvider 
        { 
            get { return _ResourceProvider; } 
            set { _ResourceProvider = value; } 
        }


        public IFeatureManager FeatureManager 
        { 
            // Read-only from outside; only subclasses can assign _FeatureManager.
            get { return _FeatureManager; }
        }


        public FDADeviceConfiguration FDADeviceConfiguration
        {
            get { return _FDADeviceConfiguration; }
            set { _FDADeviceConfiguration = value; }
        } 


        public OperationMode OperationMode
        {
            get { return _OperationMode; }
            set { _OperationMode = value; }
        }


        /// <summary>
        /// Stays empty until a subclass sets it; while it is empty, InitializeDeviceConfiguration
        /// loads nothing and returns false.
        /// </summary>
        protected string _FDADeviceConfigurationPath = string.Empty; 


        public DeviceBase(IDPIContainer container)
        {
            _SOLRELIOContainer = container;
        }


        public DeviceBase()
        {
        }


        /// <summary>
        /// Returns true only when the container yields a configuration and Load reports success for
        /// the path. A resolved configuration is kept in the field even when the path is empty and
        /// nothing is loaded, so later lookups run against an unloaded configuration instead of
        /// hitting the null check.
        /// </summary>
        public virtual bool InitializeDeviceConfiguration()
        {
            bool result = false;

            _FDADeviceConfiguration = _SOLRELIOContainer.Resolve<FDADeviceConfiguration>();
            if ( _FDADeviceConfiguration == null ) 
                Log.Error ( "DeviceBase :: InitializeDeviceConfiguration : Failed to create _FDADeviceConfiguration instance" );
            else if ( !string.IsNullOrEmpty ( _FDADeviceConfigurationPath ) ) 
                result = _FDADeviceConfiguration.Load ( _FDADeviceConfigurationPath );

            return result;
        }


        #region Abstract methods
        public abstract bool Initialize();
        
        
        /// <summary>
        /// Cancels the identified requests currently sent to the device
        /// </summary>
        /// <param name="sessionID">Session identifier for which requests to cancel</param>
        /// <param name="ignoreWriteRequests">True to ignore any writes, false to also cancel follow on writes</param>
        /// <returns>Nothing</returns>
        public abstract void CancelRequests ( string sessionID, bool ignoreWriteRequests = true );
        
        
        public abstract bool IsFeatureEnabled(string name);

        
        public abstract bool IsFeatureSetMatch(string exprn);
        
        
        public abstract IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback);
        
        
        public abstract IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);
        
        
        public abstract bool ExpireCache();
        
        
        public abstract bool ExpireCacheParameters(List<string> parameters);
        #endregion


        #region Public Property changed event members
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }


        /// <summary>
        /// Raises PropertyChanged with this device as sender and info as the property name; does
        /// nothing when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));                    
            }
        }
        #endregion


        #region Device Configuration accessor methods
        /// <summary>
        /// Looks the name up in the "variableSection" section of the loaded configuration. It
        /// returns null and logs an error when the configuration is null, when the section is
        /// missing, or when the element is missing or is not a VariableDefinition, so callers must
        /// check for null. For example, a name whose element is some other configuration type
        /// yields null, not a cast exception.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            Guard.StringNotNullOrEmpty(name, "name");

            VariableDefinition variableDefintion;

            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceBase :: GetVariableDefinition : Failed to get variable definition, FDADeviceConfiguration is null");
                return null;
            }

            SOLRELIO.Configuration.Section variableSection = FDADeviceConfiguration.GetSection("variableSection");

            if (variableSection == null)
            {
                Log.Error(string.Format("DeviceBase :: GetVariableDefinition : Failed to get variable definition for variable {0}, dataItemSection is null or not in xml", name));
                return null;
            }

            SOLRELIO.Configuration.IConfigurationElement element = variableSection.GetElement(name);

            // The type test lets the later 'as' cast only ever produce a non-null
            // VariableDefinition.
            if (element == null || (!(element is VariableDefinition)))
            {
                Log.Error(string.Format("DeviceBase :: GetVariableDefinition : Failed to get variable definition for variable {0}, failed to create Configuration element", name));
                return null;
            }

            variableDefintion = element as VariableDefinition;

            return variableDefintion;
        }


        public EnumerationDefinition GetEnumeration(string name)
        {
            EnumerationDefinition enumerationDefinition = null;

            // A null or empty name logs an error and returns null without touching the
            // configuration.
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("DeviceBase :: GetEnumeration : Failed to get enumeration Definition, argument(name) is null");
                return enumerationDefinition;
            }

            // Defers entirely to the configuration's own enumeration lookup.
            return FDADeviceConfiguration.GetEnumeration(name);
        }
        #endregion


        #region Dispose
        /// <summary>
        /// Public implementation of the Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose ( )
        {
            Dispose ( true );
            GC.SuppressFinalize ( this );
        }
        
        
        /// <summary>
        /// Protected implementation of the Dispose pattern callable by consumers or 
        /// garbage collector.
        /// </summary>
        /// <param name="disposable">
        /// True to dispose the managed resources, when false it indicates we should not access managed resources.
        /// This happens when finalizer thread executes the dispose.
        /// </param> 
        protected virtual void Dispose ( bool disposable )
        {
            // The resource provider is disposed only on an explicit Dispose. Because the public
            // setter can replace the provider, the one assigned at that moment is the one
            // disposed.
            if ( disposable )
            {
                if ( _ResourceProvider != null )
                    _ResourceProvider.Dispose ( );
            }
        }
        #endregion
    }
}
