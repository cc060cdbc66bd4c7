using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Defines a set of methods that are used to make data source connections. 
    /// </summary>
    /// <remarks>
    /// This interface provides a set of mathods that are used for configuration, login, and validation of data source connections.
    /// </remarks>
    public class FFDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {

        /// <summary>
        ///  Used to set the connection properties for a device.
        /// </summary>
        /// <param name="connectionProperties">
        /// A hash table containing the connection paramters for the device
        /// including IP Address, Device Address, and Connection Type.
        /// </param> 
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            // Rejects a null or empty property set before any state changes, so a failed call
            // leaves the previous connection properties in place.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");
            // Marked in progress here as in Connect; Initialize only stores the properties and
            // does not contact the device.
            _IsInProgress = true;
            ConnectionProperties = connectionProperties;
            return StatusCode.Good;
        }

        /// <summary>
        ///  Connects to a device and validates the device.
        /// </summary>
        /// <seealso cref="DataSourceConnectorBase"/> 
        public DiagnosticInfo Connect()
        {
            // Cleared first so a failed or partial connect never leaves the connector reporting a
            // previous connection as live.
            IsConnected = false;
            _IsInProgress = true;
            return ConnectDevice();
        }
       
        /// <summary>
        /// Resolves identity, device definition and data source definition in turn, and any missing
        /// step returns the Bad result built below. Called directly, it skips the IsConnected reset
        /// that Connect does first.
        /// </summary>
        public DiagnosticInfo ConnectDevice()
        {
            DiagnosticInfo di = new DiagnosticInfo()
            {
                StatusCode = StatusCode.Bad
            };
            // Cleared before the first lookup, so an early Bad return still leaves no diagnostics
            // from an earlier attempt.
            this._DiagnosticInfoCollection.Clear();
            // Built from the properties stored by Initialize, so Initialize must run before a
            // connect.
            DeviceIdentity identity = new DeviceIdentity(ConnectionProperties);

            // A constructor never returns null, so this check never returns early; failures in
            // building the identity surface as exceptions instead.
            if (identity == null)
                return di;

            DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(identity);
          
            if (deviceDefinition == null)
                return di;     
            // The data source is chosen by the identity's connection type, so each connection type
            // needs its own entry in the device definition.
            DataSourceDefinition dataSourceDefinition = deviceDefinition.GetDataSource(identity.ConnectionType);
           
            if (dataSourceDefinition == null)
                return di;

            // This configuration object is built but never loaded or passed on; the data source
            // receives only the path.
            FFDeviceConfiguration _DeviceConfiguration = new FFDeviceConfiguration(dataSourceDefinition.ConfigurationPath);
            if (_DeviceConfiguration == null)
                return di;          

            // Any failure from here returns a Bad result without touching DataSource, so an
            // earlier data source stays assigned.
            var dataSource = Activator.CreateInstance(TypeLoader.LoadType(dataSourceDefinition.Type)) as FFDataSource;
            if (dataSource == null)
                return di;
            // These three are set before Initialize so the data source can use them while
            // initialising.
            dataSource.Identity = identity;
            dataSource.ConfigurationPath = dataSourceDefinition.ConfigurationPath;
            dataSource.ConnectionProperties = ConnectionProperties;
            // Delays are assigned after Initialize, so anything Initialize does with ReadDelay,
            // WriteDelay or RetryDelay sees their prior values.
            di = dataSource.Initialize();
            // A null result passes this check; the connector is then marked connected and null is
            // returned.
            if (di != null && StatusCode.IsError(di.StatusCode))
                return di;
            dataSource.ReadDelay = dataSourceDefinition.ReadDelay;
            dataSource.WriteDelay = dataSourceDefinition.WriteDelay;
            dataSource.RetryDelay = dataSourceDefinition.RetryDelay;
            DataSource = dataSource;

            // Retrieve the identity for the device from the data source.
            Identity = DataSource.Identity;

            // Setup the device connector with the device setup object for the device.
            if (DeviceSetup != null)
                DeviceSetup.SetupDevice(this);
            // Set only when Initialize did not return a Bad status; callers must check the returned
            // DiagnosticInfo, not only IsConnected.
            IsConnected = true;
            return di;
        }

        /// <summary>
        /// The explicit interface members below just forward to the base class so the connector
        /// satisfies IDataSourceConnector without changing base behaviour.
        /// </summary>
        bool IDataSourceConnector.IsConnected
        {
            get
            {
                return base.IsConnected;
            }
            set
            {
                base.IsConnected = value;
            }
        }

        int IDataSourceConnector.MaxTime
        {
            get
            {
                return base.MaxTime;
            }
        }

        /// <summary>
        /// Read-only through the interface, so callers holding only IDataSourceConnector change
        /// connection properties through Initialize.
        /// </summary>
        NamedProperties IDataSourceConnector.ConnectionProperties
        {
            get
            {
                return base.ConnectionProperties;
            }
        }

        IDataSource IDataSourceConnector.DataSource
        {
            get
            {
                return base.DataSource;
            }
        }

        DiagnosticInfo IDataSourceConnector.DiagnosticInfo
        {
            get
            {
                return base.DiagnosticInfo;
            }
        }

        DeviceIdentity IDataSourceConnector.Identity
        {
            get
            {
                return base.Identity;
            }
        }

        object IDataSourceConnector.SessionID
        {
            get
            {
                return base.SessionID;
            }
            set
            {
                base.SessionID = value;
            }
        }

        IDeviceSetup IDataSourceConnector.DeviceSetup
        {
            get
            {
                return base.DeviceSetup;
            }
            set
            {
                base.DeviceSetup = value;
            }
        }

        string IDataSourceConnector.ConnectionID
        {
            get
            {
                return base.ConnectionID;
            }
            set
            {
                base.ConnectionID = value;
            }
        }

        List<string> IDataSourceConnector.LoggedInUsers
        {
            get
            {
                return base.LoggedInUsers;
            }
            set
            {
                base.LoggedInUsers = value;
            }
        }
    }
}
