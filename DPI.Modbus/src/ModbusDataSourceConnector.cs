/*
 * Builds and connects a Modbus data source for one device from a set of named connection
 * properties. Initialize stores the properties, and Connect relies on them when it calls
 * ConnectDevice. ConnectDevice resolves a device identity, looks up the device and data source
 * definitions in the shared DeviceRegistry, creates the configured data source type and
 * initializes it. It then copies the timing delays and identity onto the connector. Success is
 * reported both through the returned DiagnosticInfo and the IsConnected flag, and the explicit
 * IDataSourceConnector members expose the base-class state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    /// <summary>
    ///  Modbus Data Source Connector Class
    /// </summary>
    public class ModbusDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        #region public
        #region method
        
        /// <summary>
        /// initializes connection properties
        /// </summary>
        /// <param name="connectionProperties">named properties used for connection</param>
        /// <returns>status of initialization</returns>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            // Rejects a null or empty property set before anything is stored, so a failed guard
            // leaves the previous ConnectionProperties in place.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");

            // The in-progress flag is raised here and stays raised until a later Connect call
            // clears it.
            _IsInProgress = true;
            this.ConnectionProperties = connectionProperties;

            return StatusCode.Good;
        }

        /// <summary>
        /// connects the device using connection properties.
        /// </summary>
        /// <returns> diagnostic information</returns>
        public DiagnosticInfo Connect()
        {           
                // IsConnected is cleared before the attempt, so it stays false unless
                // ConnectDevice reaches the end of its success path.
                this.IsConnected = false;
                _IsInProgress = true;
                DiagnosticInfo diagInfo = ConnectDevice();
                _IsInProgress = false;
                return diagInfo;
        }

        /// <summary>
        /// connects the device with identify the device type based on the connection paramaters.
        /// </summary>
        /// <returns>connection information</returns>
        public DiagnosticInfo ConnectDevice()
        {
            // Starting from Bad means every early return below reports failure without building a
            // new DiagnosticInfo.
            DiagnosticInfo diagInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            // Diagnostics from a previous connection attempt are discarded.
            _DiagnosticInfoCollection.Clear();

            // The identity is built from the stored connection properties outside the try block,
            // so an exception here propagates to the caller of Connect.
            DeviceIdentity identity = new DeviceIdentity(this.ConnectionProperties);

            try
            {
                if (identity == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "DeviceIdentity is Null");
                    return diagInfo;
                } 

                // The device definition is looked up in the shared registry by this identity; a
                // null result ends the attempt with Bad.
                SOLRELIO.Common.DeviceDefinition deviceDefinition = SOLRELIO.Common.DeviceRegistry.Configuration.GetDeviceDefinition(identity);
                if (deviceDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get DeviceDefinition for the device at the address " + identity.Address);
                    return diagInfo;
                } 

                // One device definition can hold several data sources, and the one chosen here is
                // the one for the identity's connection type.
                DataSourceDefinition dataSourceDefinition = deviceDefinition.GetDataSource(identity.ConnectionType);
                if (dataSourceDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize DataSourceDefinition for the device " + identity.DeviceModel + ".");
                    return diagInfo;
                }

                // This constructor only records the path and loads nothing.
                ModbusDeviceConfiguration deviceConfiguration = new ModbusDeviceConfiguration(dataSourceDefinition.ConfigurationPath);
                if (deviceConfiguration == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get ModbusDeviceConfiguration for the device " + identity.DeviceModel + ".");
                    return diagInfo;
                } 
               
                // The type name from the definition is resolved at run time and created through
                // its parameterless constructor. The as cast yields null when the created object
                // is not a ModbusDataSource.
                ModbusDataSource dataSource = Activator.CreateInstance(TypeLoader.LoadType(dataSourceDefinition.Type)) as ModbusDataSource;
                if (dataSource == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to initialize ModbusDataSource for the device " + identity.DeviceModel + ".");
                    return diagInfo;
                } 

                // Identity, configuration path and properties are assigned before Initialize runs.
                dataSource.Identity = identity;
                dataSource.ConfigurationPath = dataSourceDefinition.ConfigurationPath;
                dataSource.ConnectionProperties = this.ConnectionProperties;
                
                // The returned status is not inspected. The data source is stored and IsConnected
                // is set whatever status it reports, and that status becomes the method's result.
                diagInfo = dataSource.Initialize(); 

                // The read, write and retry delays come from the data source definition and are
                // applied after Initialize.
                dataSource.ReadDelay = dataSourceDefinition.ReadDelay;
                dataSource.WriteDelay = dataSourceDefinition.WriteDelay;
                dataSource.RetryDelay = dataSourceDefinition.RetryDelay;

                this.DataSource = dataSource;
                // The connector's identity is read back from the data source rather than reusing
                // the local variable.
                this.Identity = this.DataSource.Identity;
                // SetupDevice receives the connector only after DataSource and Identity have been
                // assigned.
                if (this.DeviceSetup != null)// for field data
                {
                    DeviceSetup.SetupDevice(this);
                }
                // This line is reached only when no step above threw, so an exception from
                // SetupDevice leaves IsConnected false as Connect set it.
                this.IsConnected = true;

                // A null result from Initialize is treated as success.
                if (diagInfo == null)
                {
                    diagInfo = new DiagnosticInfo { StatusCode = StatusCode.Good };
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged and the method returns Bad, even when Initialize had
                // already returned a good status.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + exception.Message, exception);
                diagInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            }

            return diagInfo;
        }
        #endregion Method
        #endregion Public

        #region IDataSourceConnector Members

        /// <summary>
        /// The explicit interface members below add no logic; each one reads or writes the matching
        /// base-class member.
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

        /// <summary>
        /// MaxTime, ConnectionProperties, DataSource, DiagnosticInfo and Identity are read-only
        /// through the interface even where the base allows writes.
        /// </summary>
        int IDataSourceConnector.MaxTime
        {
            get
            {
                return base.MaxTime;
            }
        }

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

        /// <summary>
        /// SessionID, DeviceSetup, ConnectionID and LoggedInUsers can be set through the interface,
        /// and the new values go straight to the base.
        /// </summary>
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

        #endregion
    }
}
