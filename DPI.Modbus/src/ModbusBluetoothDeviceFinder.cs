/*
 * Locates and opens a Modbus server reached over Bluetooth. Initialize reads the target device
 * name, hex address and actuator address from the connection properties into fields. Find opens a
 * channel, writes those fields back into the same properties, creates the data source type named
 * by the channel definition through reflection, and initializes it. Only when that succeeds and no
 * stop was requested is the data source kept, channel traffic forwarded to
 * OnTrafficUpdatedBackEvent subscribers, and PollDevice called for subclasses to override.
 * Initialize must run before Find, and IsInProgres spans each Find call.
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using InTheHand.Net.Sockets;
using InTheHand.Net;

namespace SOLRELIO.Modbus
{
    public class ModbusBluetoothDeviceFinder : DeviceFinderBase, IDeviceFinder, IDisposable
    {
        protected string _Name;
        protected BluetoothAddress _Address;
        protected string _ActuatorAddress;
        protected IModbusDataSource _DataSource;
        /// <summary>
        /// Holds candidate slave addresses, whose count sets TimeRemaining in Initialize.
        /// </summary>
        protected ObservableCollectionEx<int> _DeviceAddressList;

        public IDataSource DataSource
        {
            get { return _DataSource; }
        }

        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        /// <summary>
        /// Per-address poll budget used to compute TimeRemaining. Initialize replaces the default
        /// of 300 with 2000.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 300;

        public ModbusBluetoothDeviceFinder() : base() { _DeviceAddressList = new ObservableCollectionEx<int>(); }

        public int GetTimeRemaining() { return base.TimeRemaining; }
        /// <summary>
        /// Poll the connected device
        /// </summary>
        protected virtual void PollDevice()
        {

        }

        /// <summary>
        /// Connect to the specified Bluetooth device
        /// </summary>
        public virtual void Find()
        {
            try
            {
                // Errors from an earlier run are cleared and the poll address is reset to 0, so
                // GetCurrentPollAddress reports 0 until a new data source is kept.
                ErrorCollection.Clear();
                if (_DataSource != null) { _DataSource.Address = 0; }

                // The stop flag is cleared here and checked again after the data source
                // initializes. A stop set during that step discards the new data source.
                _IsStop = false;
                IsInProgres = true;
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "27");
                if (ConnectionProperties == null)
                {
                    Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Error. No ConnectionProperties information found..");
                    IsInProgres = false;
                    return;
                }
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "28");

                DiagnosticInfo diagnostic = null;
                // A null channel or an error diagnostic ends the call. The diagnostic is added to
                // ErrorCollection, and it may be null when only the channel is missing.
                IChannel channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnostic);
                if (channel == null || (diagnostic != null && StatusCode.IsError(diagnostic.StatusCode)))
                {
                    Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format ("Failed to Initialize the channel for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    ErrorCollection.Add (diagnostic);
                    IsInProgres = false;
                    return;
                }

                int packetSize = ConnectionProperties.ContainsKey("MAX_TIMEOUT") ? ConnectionProperties.GetAsInteger("MAX_TIMEOUT") : 0;

                // The Bluetooth target read by Initialize is written back into the shared
                // properties, which are handed to the data source and its identity below. Calling
                // _Address.ToString here requires Initialize to have set _Address.
                ConnectionProperties["BT_DEST_DEVICE_NAME"] = _Name;
                ConnectionProperties["BT_DEST_DEVICE_ADDRESS"] = _Address.ToString ();
                ConnectionProperties["BT_ACTUATOR_ADDRESS"] = _ActuatorAddress;
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "29");
                string channelType = ConnectionProperties["CONNECTIONTYPE"];
                // The CONNECTIONTYPE value selects the channel definition, which supplies both the
                // data source type and its configuration path.
                ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(channelType);
                if (channelDefinition == null)
                {
                    Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "30");
                // The type is created through its parameterless constructor. A type that does not
                // implement IModbusDataSource gives null, and the call ends.
                IModbusDataSource ds = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IModbusDataSource;
                if (ds == null)
                {
                    Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Failed to Initialize ModbusDataSource");
                    IsInProgres = false;
                    return;
                }
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "31");
                ds.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                ds.ConnectionProperties = ConnectionProperties;
                ds.Identity = new ModbusDeviceIdentity(ConnectionProperties);

                // A Good diagnostic with no stop requested keeps this data source and starts
                // polling. A non-Good diagnostic, or a stop, records the diagnostic and then
                // disconnects and disposes the instance. A null diagnostic takes neither branch.
                diagnostic = ds.Initialize();
                if (diagnostic != null && StatusCode.IsGood(diagnostic.StatusCode) && !_IsStop)
                {
                    _DataSource = ds as SOLRELIO.Modbus.IModbusDataSource;
                    // Traffic events from the channel are relayed through
                    // ChannelTrafficUpdatedEvent to OnTrafficUpdatedBackEvent.
                    channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                    PollDevice();
                }
                else if (diagnostic != null)
                {
                    ErrorCollection.Add(diagnostic);
                    if (ds != null)
                    {
                        ds.Disconnect();
                        ds.Dispose();
                        ds = null;
                    }
                }
                // Also reset in the catch below when an exception occurs.
                IsInProgres = false;
            }
            catch (Exception ex) { Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex); IsInProgres = false; }
        }
        /// <summary>
        /// Reset the device to an initial configuration
        /// </summary>
        public virtual void Reset() { }

        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, SOLRELIO.DataAccess.IOBuffer bufferData)
        {
            // The event is raised only when there is a subscriber, and the properties and buffer
            // are passed through unchanged.
            if (OnTrafficUpdatedBackEvent != null)
                OnTrafficUpdatedBackEvent.Invoke (connectionProperties, bufferData);
        }
        /// <summary>
        /// Initialize the instance of Bluetooth Device Finder
        /// </summary>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            _DeviceAddressList = new ObservableCollectionEx<int>();
            try
            {
                _Name = ConnectionProperties["BT_DEST_DEVICE_NAME"];
                // The address is a hexadecimal string parsed to a 64-bit integer; for example
                // "00AB" gives 171. A bad format throws, and the catch logs it, leaving the fields
                // after it unset.
                _Address = new BluetoothAddress(Int64.Parse(ConnectionProperties["BT_DEST_DEVICE_ADDRESS"],System.Globalization.NumberStyles.HexNumber));
                // The actuator (slave) address, written back under the same key in Find.
                _ActuatorAddress = ConnectionProperties.GetFailSafeString("BT_ACTUATOR_ADDRESS");

                // The product is the list count times 2000. With the freshly created list this is
                // its current count; three addresses would give 6000.
                _SingleDevicePollTimeOut = 2000;
                TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
            }
            catch (Exception ex) { Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Exception captured in ModbusTCP DeviceFinder Initialize function", ex); }
        }
        /// <summary>
        /// Reverse the byte order of the unsigned integer
        /// </summary>
        protected uint ReverseBytesArray(uint ip)
        {
            // GetBytes uses the platform byte order. On a little-endian machine 0x01020304 becomes
            // bytes 04 03 02 01, reversed to 01 02 03 04, which reads back as 0x04030201.
            return (uint)System.BitConverter.ToInt32(System.BitConverter.GetBytes(ip).Reverse().ToArray(), 0);
        }
        /// <summary>
        /// Get the current poll address of the modbus server
        /// </summary>
        public virtual int GetCurrentPollAddress()
        {
            // Returns 0 when no data source has been kept yet, matching the reset at the start of
            // Find.
            if (_DataSource == null) { return 0; }
            return _DataSource.Address;
        }
        /// <summary>
        /// Dispose the instance of ModbusBluetoothDeviceFinder
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            // References are released only on explicit disposal, and base disposal runs in both
            // cases.
            if (isDisposable)
            {
                if (_DeviceAddressList != null) { _DeviceAddressList.Clear(); _DeviceAddressList = null; }
                _DataSource = null;
            }
            base.Dispose(isDisposable);
        }

        /// <summary>
        /// The explicit IDeviceFinder members forward to the base class, so the interface and the
        /// base class work on the same state.
        /// </summary>
        NamedProperties IDeviceFinder.ConnectionProperties
        {
            get { return base.ConnectionProperties; }
            set { base.ConnectionProperties = value; }
        }

        DiagnosticInfoCollection IDeviceFinder.GetErrors()
        {
            return base.GetErrors();
        }

        void IDeviceFinder.UpdateProgress(bool progress)
        {
            base.UpdateProgress(progress);
        }
    }
}
