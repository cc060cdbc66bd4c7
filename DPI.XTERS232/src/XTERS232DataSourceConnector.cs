/*
 * Sets up a device data source from connection properties. Initialize only stores the properties
 * and marks work in progress, while Connect clears IsConnected and runs ConnectDevice on the
 * calling thread. ConnectDevice resolves the device definition and picks the data source
 * definition for the identity's connection type. It then creates the data source type named there
 * by reflection, hands it identity, configuration path and properties, initializes it and copies
 * the delays. IsConnected follows the status that initialization returns, and each lookup failure
 * or exception returns a diagnostic with Bad status.
 */
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    ///  A XTE.RS232 connector that initializes the XTE.RS232 data source.
    ///  The connector allows sharing the XTE.RS232 data source. 
    /// </summary>
    public class XTERS232DataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        #region IDataSourceConnector Members

        /// <summary>
        /// Nothing is contacted here. This must run before Connect, because ConnectDevice builds
        /// the device identity from ConnectionProperties.
        /// </summary>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");

            _IsInProgress = true;
            ConnectionProperties = connectionProperties;

            return StatusCode.Good;
        }

        public DiagnosticInfo Connect()
        {
            IsConnected = false;
            _IsInProgress = true;
            // with in single thread so keep this in the current thread 
            return ConnectDevice();
        }

        #endregion

        #region Public & Protected Members

        public DiagnosticInfo ConnectDevice()
        {
            // Starts as Bad so each early return below reports failure without building another
            // diagnostic.
            var diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            // Diagnostics from an earlier attempt are discarded before this one starts.
            _DiagnosticInfoCollection.Clear();
            var deviceIdentity = new DeviceIdentity(ConnectionProperties);

            try
            {
                if (deviceIdentity == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "DeviceIdentity is Null");
                    return diagnosticInfo;
                }

                var deviceDef = DeviceRegistry.Configuration.GetDeviceDefinition(deviceIdentity);

                if (deviceDef == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to get DeviceDefinition for the device at the address {0}", deviceIdentity.Address));
                    return diagnosticInfo;
                }

                var dataSourceDef = deviceDef.GetDataSource(deviceIdentity.ConnectionType);

                if (dataSourceDef == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize DataSourceDefinition for the device {0}.", deviceIdentity.DeviceModel));
                    return diagnosticInfo;
                }

                IXTERS232DeviceConfiguration config = new XTERS232DeviceConfiguration(dataSourceDef.ConfigurationPath);

                if (config == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to get XTERS232DeviceConfiguration for the device {0}.", deviceIdentity.DeviceModel));
                    return diagnosticInfo;
                }

                // The concrete type is named in configuration; an instance of any other type
                // becomes null through as and takes the error branch.
                var DataSourceType = TypeLoader.LoadType(dataSourceDef.Type);
                XTERS232DataSource dataSource = Activator.CreateInstance(DataSourceType) as XTERS232DataSource;

                if (dataSource == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to initialize XTERS232DataSource for the device {0}.", deviceIdentity.DeviceModel));
                    return diagnosticInfo;
                }

                dataSource.Identity = deviceIdentity;
                dataSource.ConfigurationPath = dataSourceDef.ConfigurationPath;
                dataSource.ConnectionProperties = ConnectionProperties;
                // Delays are assigned only after Initialize returns, so initialization runs with
                // the delay values the new instance starts with.
                diagnosticInfo = dataSource.Initialize();
                dataSource.ReadDelay = dataSourceDef.ReadDelay;
                dataSource.WriteDelay = dataSourceDef.WriteDelay;
                dataSource.RetryDelay = dataSourceDef.RetryDelay;

                // Published before the status check, so DataSource and Identity are set even when
                // initialization reported failure.
                DataSource = dataSource;
                Identity = DataSource.Identity;

                // Device setup runs whatever the initialization status was, with this connector as
                // its argument.
                if (DeviceSetup != null)
                {
                    DeviceSetup.SetupDevice(this);
                }

                // A null diagnostic from the data source counts as not connected and is returned
                // as null.
                if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    IsConnected = true;
                }
                else
                {
                    IsConnected = false;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                // Any exception, including one from device setup, replaces the result with a fresh
                // Bad diagnostic; IsConnected is not changed here.
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            }
            return diagnosticInfo;
        }
        #endregion

        #region Private Members
        #endregion

    }
}
