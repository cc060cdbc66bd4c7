using System;
using System.Net;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Finds a Modbus TCP device at IPADDRESS / TCPPORT: opens a data source on it and polls it.
    /// PollDevice is empty here; the product layer reads the device identity.
    /// </summary>
    public class ModbusTCPDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        #region Fields

        protected IPAddress _IPAddress;

        /// <summary>
        /// 502 stays the port whenever TCPPORT is absent from the connection properties.
        /// </summary>
        protected int _Port = 502;

        protected IModbusDataSource _Source;

        #endregion

        public ModbusTCPDeviceFinder()
        {
        }

        public IDataSource DataSource { get { return _Source; } }

        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            // Both values share one try, so a TCPPORT that fails to convert stops IPADDRESS from
            // being read. The error is logged and not rethrown.
            try
            {
                if (ConnectionProperties.ContainsKey("TCPPORT"))
                {
                    _Port = ConnectionProperties.GetAsInteger("TCPPORT");
                }
                if (ConnectionProperties.ContainsKey("IPADDRESS"))
                {
                    _IPAddress = IPAddress.Parse(ConnectionProperties["IPADDRESS"]);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured while Initializing connectionProperties", ex);
            }
        }

        /// <summary>
        /// Opens the finder data source of the connection type on the configured address and
        /// polls it once.
        /// </summary>
        public virtual void Find()
        {
            // Each call starts from a clean state: errors from an earlier find are cleared and any
            // earlier stop request is dropped.
            IsInProgres = true;
            ErrorCollection.Clear();
            _IsStop = false;
            try
            {
                // Every early return still runs the finally block, so IsInProgres is always false
                // again when Find returns.
                if (ConnectionProperties == null)
                {
                    Log.Error("Connection properties information not found.");
                    return;
                }
                ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(ConnectionProperties["CONNECTIONTYPE"]);
                if (channelDefinition == null)
                {
                    Log.Error("Failed to Initialize the ChannelDefinition for the type " + ConnectionProperties["CONNECTIONTYPE"]);
                    return;
                }
                IModbusDataSource modbusDataSource = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IModbusDataSource;
                if (modbusDataSource == null)
                {
                    Log.Error("Failed to Initialize ModbusDataSource");
                    return;
                }
                modbusDataSource.CallingSourceName = CallingSource.DeviceFind;
                modbusDataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                modbusDataSource.ConnectionProperties = ConnectionProperties;
                modbusDataSource.Identity = new ModbusDeviceIdentity(ConnectionProperties);
                DiagnosticInfo diagInfo = modbusDataSource.Initialize();
                // The source is kept and polled only when it initialized with a good status and no
                // stop was requested meanwhile. A null result adds nothing to ErrorCollection.
                if (diagInfo != null && StatusCode.IsGood(diagInfo.StatusCode) && !_IsStop)
                {
                    _Source = modbusDataSource;
                    // The handler is attached before PollDevice so that traffic during the poll is
                    // forwarded.
                    modbusDataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
                    PollDevice();
                }
                else if (diagInfo != null)
                {
                    ErrorCollection.Add(diagInfo);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            finally
            {
                IsInProgres = false;
            }
        }

        public virtual void Reset()
        {
        }

        protected virtual void PollDevice()
        {
        }

        public virtual int GetCurrentPollAddress()
        {
            // Returns 0 until a find has kept a source, and again after Dispose.
            return _Source == null ? 0 : _Source.Address;
        }

        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // With no subscribers, channel traffic is dropped.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // The kept source is disposed only on an explicit Dispose, and the field is nulled so
            // a second call does nothing.
            if (isDisposable && _Source != null)
            {
                _Source.Dispose();
                _Source = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
