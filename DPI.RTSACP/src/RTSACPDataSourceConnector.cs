/*
 * Resolves stored connection properties into a device-specific data source and reports whether it
 * came up. Initialize stores the properties. Connect clears the connected flag and delegates to
 * ConnectDevice, which reads those stored properties. ConnectDevice builds a device identity,
 * finds its device definition in the registry and the data source definition for its connection
 * type, then creates that data source by reflection and initializes it. The data source and its
 * identity are kept on the connector, an optional DeviceSetup is applied, and IsConnected follows
 * the status returned by the data source's Initialize.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTSACP Data Source Connector
    /// </summary>
    public class RTSACPDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        /// <summary>
        /// Initializes this connector with the given properties
        /// </summary>
        /// <param name="connectionProperties">The connection properties</param>
        /// <returns>Operation status</returns>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");
            _IsInProgress = true;
            ConnectionProperties = connectionProperties;

            return StatusCode.Good;
        }

        /// <summary>
        /// Connects this instance
        /// </summary>
        /// <returns>Connection status</returns>
        public DiagnosticInfo Connect()
        {
            // Clearing the flag first means a ConnectDevice call that fails early or throws leaves
            // the connector reported as not connected.
            IsConnected = false;
            _IsInProgress = true;

            return ConnectDevice();
        }

        /// <summary>
        /// Connects to the device
        /// </summary>
        /// <returns>Device identity</returns>
        public DiagnosticInfo ConnectDevice()
        {
            // Starts as Bad, so every early return and the exception path report failure; only the
            // result of ds.Initialize can replace it.
            DiagnosticInfo retValue = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            // Diagnostics from a previous connection attempt are discarded before this one starts.
            _DiagnosticInfoCollection.Clear();

            DeviceIdentity deviceID = new DeviceIdentity(ConnectionProperties);

            try
            {
                if (deviceID == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "DeviceIdentity is Null");
                    return retValue;
                }

                // The registry maps the identity built from the connection properties to a device
                // definition; no match ends the attempt with Bad.
                DeviceDefinition deviceType = DeviceRegistry.Configuration.GetDeviceDefinition(deviceID);

                if (deviceType == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to get DeviceDefinition for the device at the address {0}", deviceID.Address));
                    return retValue;
                }

                // The data source definition is chosen by the identity's connection type; it
                // supplies the class name, configuration path and the three delays used below.
                DataSourceDefinition dataSourceDefinition = deviceType.GetDataSource(deviceID.ConnectionType);

                if (dataSourceDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to Initialize DataSourceDefinition for the device {0}.", deviceID.DeviceModel));
                    return retValue;
                }

                IRTSACPDeviceConfiguration rtsacpConfiguration = new RTSACPDeviceConfiguration(dataSourceDefinition.ConfigurationPath);

                if (rtsacpConfiguration == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to get RTSACPDeviceConfiguration for the device {0}.", deviceID.DeviceModel));
                    return retValue;
                }

                // The data source class is named in the definition and created through its
                // parameterless constructor; a type that is not an RTSACPDataSource makes the
                // as-cast yield null and ends the attempt.
                Type t = TypeLoader.LoadType(dataSourceDefinition.Type);

                RTSACPDataSource ds = Activator.CreateInstance(t) as RTSACPDataSource;

                if (ds == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to initialize RTSACPDataSource for the device {0}.", deviceID.DeviceModel));
                    return retValue;
                }

                // Identity, configuration path and properties are assigned before Initialize, so
                // Initialize runs with them.
                ds.Identity = deviceID;
                ds.ConfigurationPath = dataSourceDefinition.ConfigurationPath;
                ds.ConnectionProperties = ConnectionProperties;

                retValue = ds.Initialize();

                // The delays are copied only after Initialize returns, so they are not yet set
                // while Initialize runs.
                ds.ReadDelay = dataSourceDefinition.ReadDelay;
                ds.WriteDelay = dataSourceDefinition.WriteDelay;
                ds.RetryDelay = dataSourceDefinition.RetryDelay;

                // The data source is stored even when Initialize returned a non-good status;
                // IsConnected below is what tells the two cases apart.
                DataSource = ds;
                Identity = DataSource.Identity;

                // DeviceSetup is optional and receives the whole connector, after DataSource and
                // Identity are in place.
                if (DeviceSetup != null)
                {
                    DeviceSetup.SetupDevice(this);
                }
                if (retValue != null && StatusCode.IsGood(retValue.StatusCode))
                    IsConnected = true;
                else
                    IsConnected = false;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown; retValue keeps the status it had,
                // which is Bad if the throw came before ds.Initialize returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }

            return retValue;
        }
    }
}
