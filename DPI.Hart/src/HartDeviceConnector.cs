/*
 * Connects to a HART device by building and initializing the matching data source. Initialize
 * stores the connection properties. Connect clears the connected flag and runs ConnectDevice,
 * which builds an identity from those properties and finds the device definition by device code.
 * It then picks the data source definition by connection type, creates the data source from its
 * type name and initializes it. On success, it copies the delays, stores the data source and its
 * identity, runs DeviceSetup if present, and only then sets IsConnected. Every early exit returns
 * a Bad result or the data source's own diagnostic.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Class to connect to a Physical device using HART protocol
    /// </summary>
    public class HartDeviceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        #region IDataSourceConnector Properties...

        /// <summary>
        /// The explicit interface members only forward to the base class members of the same name.
        /// </summary>
        bool IDataSourceConnector.IsConnected
        {
            get { return IsConnected; }
            set { IsConnected = value; }
        }

        int IDataSourceConnector.MaxTime
        {
            get { return MaxTime; }
        }
        NamedProperties IDataSourceConnector.ConnectionProperties
        {
            get { return ConnectionProperties; }
        }

        IDataSource IDataSourceConnector.DataSource
        {
            get { return DataSource; }
        }

        DiagnosticInfo IDataSourceConnector.DiagnosticInfo
        {
            get { return DiagnosticInfo; }
        }

        DeviceIdentity IDataSourceConnector.Identity
        {
            get { return Identity; }
        }

        object IDataSourceConnector.SessionID
        {
            get { return SessionID; }
            set { SessionID = value; }
        }

        IDeviceSetup IDataSourceConnector.DeviceSetup
        {
            get
            {
                return DeviceSetup;
            }
            set
            {
                DeviceSetup = value;
            }
        }

        string IDataSourceConnector.ConnectionID
        {
            get
            {
                return ConnectionID;
            }
            set
            {
                ConnectionID = value;
            }
        }

        List<string> IDataSourceConnector.LoggedInUsers
        {
            get
            {
                return LoggedInUsers;
            }
            set
            {
                LoggedInUsers = value;
            }
        }

        #endregion

        #region Public Methods...

        /// <summary>
        /// Method to Initialize the HART device connector
        /// </summary>
        /// <param name="connectionProperties">Represents ConnectionProperties</param>
        /// <returns>StatusCode the operation</returns>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            // Rejects null or empty properties; no connection is attempted until Connect.
            Guard.CollectionNotNullOrEmpty(connectionProperties,"connectionPropertiesss");
            _IsInProgress = true;
            base.ConnectionProperties = connectionProperties;
            return StatusCode.Good;
        }

        /// <summary>
        /// Method to connect the device
        /// </summary>
        /// <returns>DiagnosticInfo the operation</returns>
        public DiagnosticInfo Connect()
        {
            // Cleared first, so a failed attempt leaves the connector disconnected; calling
            // ConnectDevice directly skips this reset.
            IsConnected = false;
            _IsInProgress = true;
            return ConnectDevice();
        }
        #endregion

        #region Private Method
        
        /// <summary>
        /// Establishes a connection to the device
        /// </summary>
        /// <returns>Returns DiagnosticInfo</returns>
        public DiagnosticInfo ConnectDevice()
        {
            // Default result for every failure before the data source is initialized.
            DiagnosticInfo diagnoInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            _DiagnosticInfoCollection.Clear();

            // The identity is built entirely from ConnectionProperties, so Initialize must have
            // set them.
            DeviceIdentity deviceIdentity = new DeviceIdentity(ConnectionProperties);
            if (deviceIdentity == null)
            {
                Log.Error("DeviceIdentity is Null");
                return diagnoInfo;
            }

            // The device code chooses the definition, and the connection type then chooses which
            // of its data sources to use.
            DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(deviceIdentity.DeviceCode);
            if (deviceDefinition == null)
            {
                Log.Error(string.Format("Failed to get DeviceDefinition for the device at the address {0}", deviceIdentity.Address));
                
                return diagnoInfo;
            }

            DataSourceDefinition dsDefinition = deviceDefinition.GetDataSource(deviceIdentity.ConnectionType);
            if (dsDefinition == null)
            {
                Log.Error(string.Format("Failed to Initialize DataSourceDefinition for the device {0}.", deviceIdentity.DeviceModel));

                return diagnoInfo;
            }

            // Created from the data source definition's configuration path; the data source itself
            // is also given the same path.
            IHartDeviceConfiguration config = new HartDeviceConfiguration(dsDefinition.ConfigurationPath);
            
            if (config == null)
            {
                Log.Error(string.Format("Failed to get ModbusDeviceConfiguration for the device {0}.",deviceIdentity.DeviceModel));

                return diagnoInfo;
            }

            var dsType = TypeLoader.LoadType(dsDefinition.Type);
            // A type that loads but is not a HartDataSource gives null, which is logged and
            // returns the Bad result.
            HartDataSource hartDataSource = Activator.CreateInstance(dsType) as HartDataSource;
            if (hartDataSource == null)
            {
                Log.Error(string.Format("Failed to initialize ModbusDataSource for the device {0}.",deviceIdentity.DeviceModel));
                
                return diagnoInfo;
            }

            hartDataSource.Identity = deviceIdentity;
            hartDataSource.ConfigurationPath = dsDefinition.ConfigurationPath;
            hartDataSource.ConnectionProperties = ConnectionProperties;
            // A failed Initialize is returned at once, so the connector is not marked connected.
            diagnoInfo = hartDataSource.Initialize();
            // A null diagnostic is returned as null to the caller.
            if (diagnoInfo == null || !StatusCode.IsGood(diagnoInfo.StatusCode))
            {
                Log.Error(string.Format("Failed to initialize HartDataSource for the device {0}.", deviceIdentity.DeviceModel));

                return diagnoInfo;
            }

            // Delays are copied only after a successful Initialize, so a failed data source never
            // receives them.
            hartDataSource.ReadDelay = dsDefinition.ReadDelay;
            hartDataSource.WriteDelay = dsDefinition.WriteDelay;
            hartDataSource.RetryDelay = dsDefinition.RetryDelay;

            // Save the data source into the connector.
            DataSource = hartDataSource;

            // Let the connector know that the DataSource has been established
            Identity = DataSource.Identity;

            // Perform setup if device setup object defined
            if (DeviceSetup != null)
            {
                // Runs after DataSource and Identity are set, so setup can use them, but
                // IsConnected is still false while it runs.
                DeviceSetup.SetupDevice(this);
            }

            // Device is connected
            IsConnected = true;

            // On success, the caller receives the diagnostic from the data source's Initialize.
            return diagnoInfo;
        }
        #endregion
    }
}
