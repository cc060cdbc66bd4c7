/*
 * Finds one Bluetooth device for the XTE RS232 protocol. Initialize reads the device name,
 * Bluetooth type and address from the connection properties. Find then opens a channel, writes
 * those values back into the properties and creates the data source named by the channel
 * definition. If that data source initializes, Find keeps it, forwards channel traffic through
 * OnTrafficUpdatedBackEvent and calls PollDevice. Initialize must run before Find, because Find
 * uses the fields and ConnectionProperties that Initialize sets. Find reports failure by logging,
 * by adding diagnostics to ErrorCollection and by clearing IsInProgres, not by throwing.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using Ninject;
using System;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    using SOLRELIO.DataAccess;
    using SOLRELIO.Util;
    using InTheHand.Net;

    public class XTENativeBluetoothDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        /// <summary>
        /// Device name, Bluetooth address, Telit BLE address and Bluetooth type are filled by
        /// Initialize and copied back into ConnectionProperties by Find. Only one of the two
        /// address fields is set, chosen by _BluetoothType.
        /// </summary>
        protected string _Name;
        protected BluetoothAddress _Address;
        protected ulong _TelitBLEAddress;
        protected BluetoothType _BluetoothType;

        #region Internal Variables

        /// <summary>
        /// Gets the data source used by DeviceFinder so that it can be used later on
        /// </summary>
        public IDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
        }

        #endregion

        public XTENativeBluetoothDeviceFinder()
        {
            // Starts with an empty list so that Dispose and Initialize never meet a null list;
            // Initialize replaces it with a new one.
            _DeviceAddressList = new ObservableCollectionEx<int>();
        }
        /// <summary>
        /// Initialize overwrites this default of 300 with 2000.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 300;

        /// <summary>
        /// Datasource used by DeviceFinder to communicate with the device
        /// </summary>
        protected IXTERS232DataSource _DataSource = null;

        /// <summary>
        /// Collection of addresses supported by the protocol
        /// </summary>
        protected ObservableCollectionEx<int> _DeviceAddressList = null;

        /// <summary>
        /// Gets the timeout for device polling
        /// </summary>
        /// <returns></returns>
        public int GetTimeRemaining()
        {
            // Holds the value that Initialize computes as address count times per-device timeout.
            return TimeRemaining;
        }
        /// <summary>
        /// Polls a specific device
        /// </summary>
        protected virtual void PollDevice()
        {
        }

        /// <summary>
        /// Finds the device details.
        /// </summary>
        public virtual void Find()
        {
            try
            {
                ErrorCollection.Clear();
                // Resets the previous data source's address, so GetCurrentPollAddress reports 0
                // until a new poll sets one.
                if (_DataSource != null) _DataSource.Address = 0;
                // Clears any stop request before the run; the check after ds.Initialize reads this
                // flag again, so a stop requested during setup drops the new data source.
                _IsStop = false;
                IsInProgres = true;
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("27"));
                if (ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Error. No ConnectionProperties information found.."));
                    IsInProgres = false;
                    return;
                }
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("28"));
                DiagnosticInfo diagnostic = null;
                IChannel channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnostic);
                // The channel counts as failed when it is null or when the returned diagnostic
                // carries an error status code.
                if (channel == null || (diagnostic != null && StatusCode.IsError(diagnostic.StatusCode)))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to Initialize the channel for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    ErrorCollection.Add(diagnostic);
                    IsInProgres = false;
                    return;
                }

                int maxTimeOut = 1000;
                if (ConnectionProperties.ContainsKey("MAX_TIMEOUT"))
                {
                    maxTimeOut = ConnectionProperties.GetAsInteger("MAX_TIMEOUT");
                }


                // Copies the values parsed in Initialize back into the shared properties, because
                // the data source and identity built below read them from there.
                ConnectionProperties["BT_DEST_DEVICE_NAME"] = _Name;
                ConnectionProperties["BLUETOOTH_TYPE"] = Convert.ToString(_BluetoothType);
                // A Telit BLE address is written as a decimal number; every other type uses the
                // BluetoothAddress string form.
                if(_BluetoothType == BluetoothType.Telit_BLE)
                {
                    ConnectionProperties["BT_DEST_DEVICE_ADDRESS"] = Convert.ToString(_TelitBLEAddress);
                }
                else
                {
                    ConnectionProperties["BT_DEST_DEVICE_ADDRESS"] = _Address.ToString();
                }
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("29"));
                var connectionType = ConnectionProperties["CONNECTIONTYPE"];
                // The connection type picks the channel definition, which names the data source
                // type to create and its configuration path.
                ChannelDefinition def = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
                if (def == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }

                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("30"));

                Type dataSourceType = TypeLoader.LoadType(def.DeviceFinderDataSourceType);
                // The `as` cast gives null when the loaded type does not implement
                // IXTERS232DataSource, and that case is logged below.
                IXTERS232DataSource ds = Activator.CreateInstance(dataSourceType) as IXTERS232DataSource;
                if (ds == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Failed to Initialize XTERS232DataSource");
                    IsInProgres = false;
                    return;
                }

                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("31"));
                // The configuration path, properties and identity are all set before Initialize,
                // which uses them.
                ds.ConfigurationPath = def.DeviceFinderDataSourceConfigurationPath;
                ds.ConnectionProperties = ConnectionProperties;
                ds.Identity = new XTERS232DeviceIdentity(ConnectionProperties);
                diagnostic = ds.Initialize();
                // The data source is kept only if its Initialize reports a good status and no stop
                // was requested meanwhile.
                if (diagnostic != null && (StatusCode.IsGood(diagnostic.StatusCode)) && !_IsStop)
                {
                    _DataSource = ds;
                    // Hooks channel traffic so that it reaches subscribers of
                    // OnTrafficUpdatedBackEvent through ChannelTrafficUpdatedEvent.
                    channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(this.ChannelTrafficUpdatedEvent);
                    PollDevice();
                }
                else
                {
                    // When Initialize returns a bad status, the diagnostic is recorded and the new
                    // data source is disconnected and disposed.
                    if (diagnostic != null)
                    {
                        ErrorCollection.Add(diagnostic);
                        if (ds != null)
                        {
                            ds.Disconnect();
                            ds.Dispose();
                            ds = null;
                        }
                    }
                }

                // IsInProgres is cleared on the normal path, on each early return and in the catch
                // block.
                IsInProgres = false;
            }
            catch (Exception ex)
            {
                // Any exception during setup is logged here and not rethrown to the caller.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                IsInProgres = false;
            }
        }
        /// <summary>
        /// Reset the current operation
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Event to track traffic updated
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        /// <summary>
        /// Function to call back the channel updates to device finder layer
        /// </summary>
        /// <param name="connectionProperties">Connection properties to the device.</param>
        /// <param name="bufferData">Buffer to the device.</param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // With no subscribers the traffic update is dropped.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }
        /// <summary>
        /// Initializes the specified connection properties of the device.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            // Replaces the address list with a new, empty one on each call.
            _DeviceAddressList = new ObservableCollectionEx<int>();
            try
            {
                _Name = ConnectionProperties["BT_DEST_DEVICE_NAME"];
                if (ConnectionProperties.ContainsKey("BLUETOOTH_TYPE"))
                {
                    // Enum.TryParse sets _BluetoothType to the enum's default value when the text
                    // does not parse; if the key is absent, the field keeps its earlier value.
                    Enum.TryParse(ConnectionProperties["BLUETOOTH_TYPE"], out _BluetoothType);
                }

                if(_BluetoothType == BluetoothType.Telit_BLE)
                {
                    // Telit BLE addresses are parsed as decimal unsigned numbers, while other
                    // addresses are parsed as hex, for example "1A" gives 26.
                    _TelitBLEAddress = ulong.Parse(ConnectionProperties["BT_DEST_DEVICE_ADDRESS"]);
                }
                else
                {
                    _Address = new BluetoothAddress(long.Parse(ConnectionProperties["BT_DEST_DEVICE_ADDRESS"], System.Globalization.NumberStyles.HexNumber));
                }
                _SingleDevicePollTimeOut = 2000;
                // The list was just recreated empty, so this gives 0 × 2000 = 0.
                TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
                
            }
            catch (Exception ex)
            {
                // A parse failure is logged and swallowed, so the fields set before the failure
                // keep their new values.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    "Exception captured in XTERS232 DeviceFinder Initialize function", ex);
            }
        }

        /// <summary>
        /// Gets the address which is being polled currently
        /// </summary>
        /// <returns>address which is currently polled</returns>
        public virtual int GetCurrentPollAddress()
        {
            // Returns 0 while no data source has been kept by Find.
            return _DataSource != null ? _DataSource.Address : 0;
        }
        /// <summary>
        /// Dispose SOLRELIO.XTERS232 objects
        /// </summary>
        /// <param name="isDisposable">is Disposable or not</param>
        protected override void Dispose(bool isDisposable)
        {
            // Only releases the address list and the data source reference; the base class then
            // disposes its own state.
            if (isDisposable)
            {
                if (_DeviceAddressList != null)
                {
                    _DeviceAddressList.Clear();
                    _DeviceAddressList = null;
                }
                _DataSource = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
