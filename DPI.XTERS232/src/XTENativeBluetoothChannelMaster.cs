/*
 * Sends XTERS232 request frames to one device over Bluetooth and returns the parsed replies, using
 * either a classic serial-port stream from InTheHand's BluetoothClient or a BLE GATT UART service
 * with credit-based flow control, chosen by _BluetoothType. Initialize reads the destination, link
 * type and timeout from the connection properties, and Connect then pairs and connects or
 * discovers the GATT service, calling Startup on success. Run is a state machine (None, Ready,
 * Send, Receive, Retry, Completed) that takes queued requests, writes them with Send or
 * SendTelitBLERequest, and parses replies with ProcessIncomingData. Replies go into the shared
 * _DataBuffer, tracked by _CurrentPosition (bytes received), _ProcessCursorPosition (bytes parsed)
 * and _FrameStart. On the BLE path the UART_TX_DATA notification handler appends bytes to
 * _DataBuffer on its own thread, and Run copies its byte count into _CurrentPosition. Respond
 * copies the finished frame into the request's response.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SOLRELIO.Util;
using SOLRELIO.Network;
using System.ComponentModel;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using System.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using static Windows.Devices.Bluetooth.BluetoothConnectionStatus;
using Windows.Storage.Streams;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Class for native Bluetooth connection 
    /// </summary>
    public class XTENativeBluetoothChannelMaster : ChannelBase
    {
        #region Data Members

        /// <summary>
        /// A member of type BluetoothClient.
        /// </summary>
        protected BluetoothClient _Client;

        /// <summary>
        /// A member of type BluetoothLEDevice.
        /// </summary>
        private BluetoothLEDevice _telitBLEDeviceClient;

        /// <summary>
        /// Max Buffer Size.
        /// </summary>
        protected static readonly int MaxBuffSize = 10024;

        /// <summary>
        /// A member of type Stream.
        /// </summary>
        protected Stream _Reader;

        /// <summary>
        /// A member of type Stream.
        /// </summary>
        protected Stream _Writer;

        /// <summary>
        /// A member of type BluetoothComponent
        /// </summary>
        protected BluetoothComponent localComponent;

        /// <summary>
        /// A member of type Stream.
        /// </summary>
        protected Stream _Stream;

        /// <summary>
        /// Name of the destination bluetooth device.
        /// </summary>
        protected string _DestinationName;

        /// <summary>
        /// Address of the destination bluetooth device.
        /// </summary>
        protected string _DestinationAddress;

        /// <summary>
        /// Type of the bluetooth connection.
        /// </summary>
        protected BluetoothType _BluetoothType;

        #region Gatt Objects

        /// <summary>
        /// A member as GattDeviceService.
        /// </summary>
        private GattDeviceService TERMINAL_IO_GATT_Service;

        /// <summary>
        /// A member as GattCharacteristic.
        /// </summary>
        private GattCharacteristic UART_TX_CREDIT_characteristic;

        /// <summary>
        /// A member as GattCharacteristic
        /// </summary>
        private GattCharacteristic UART_TX_DATA_characteristic;

        /// <summary>
        /// A member as GattCharacteristic.
        /// </summary>
        private GattCharacteristic UART_RX_CREDIT_characteristic;

        /// <summary>
        /// A member as GattCharacteristic.
        /// </summary>
        private GattCharacteristic UART_RX_DATA_characteristic;

        /// <summary>
        /// A member as GattCharacteristic.
        /// </summary>
        private GattCharacteristic UART_TX_MTU_characteristic;

        /// <summary>
        ///  A member as GattCharacteristic.
        /// </summary>
        private GattCharacteristic UART_RX_MTU_characteristic;

        /// <summary>
        /// A member of string type of TERMINAL_IO_GATT_SERVICE_UUID.
        /// </summary>
        private const string TERMINAL_IO_GATT_SERVICE_UUID = "0000fefb-0000-1000-8000-00805f9b34fb";

        /// <summary>
        /// A member of string type UART_RX_UUID.
        /// </summary>
        private const string UART_RX_UUID = "00000001-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of string type UART_TX_UUID.
        /// </summary>
        private const string UART_TX_UUID = "00000002-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of string type UART_RX_CREDITS_UUID.
        /// </summary>
        private const string UART_RX_CREDITS_UUID = "00000003-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of string type UART_TX_CREDITS_UUID.
        /// </summary>
        private const string UART_TX_CREDITS_UUID = "00000004-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of string type UART_RX_MTU_UUID
        /// </summary>
        private const string UART_RX_MTU_UUID = "00000009-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of string type UART_TX_MTU_UUID
        /// </summary>
        private const string UART_TX_MTU_UUID = "0000000A-0000-1000-8000-008025000000";

        /// <summary>
        /// A member of int type of MAX_RX_CREDITS_COUNT.
        /// </summary>
        private const int MAX_RX_CREDITS_COUNT = 64;

        /// <summary>
        /// A member of int type of MIN_RX_CREDITS_COUNT
        /// </summary>
        private const int MIN_RX_CREDITS_COUNT = 16;

        #endregion

        /// <summary>
        /// A member of ushort type as Identifier.
        /// </summary>
        protected ushort _Identifier = 0;

        /// <summary>
        /// A member of bool type as isDeviceConnected.
        /// </summary>
        private bool _isDeviceConnected = false;

        /// <summary>
        /// A member of XTERS232RequestState type specify send state.
        /// </summary>
        protected XTERS232RequestState _SendState = XTERS232RequestState.None;

        /// <summary>
        /// A member of type HiPerfTimer.
        /// </summary>
        protected HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// A member of int type as _TimeoutPeriod.
        /// </summary>
        protected int _TimeoutPeriod = 3000;

        /// <summary>
        /// A member of byte type as DataBuffer.
        /// </summary>
        protected byte[] _DataBuffer = new byte[MaxBuffSize];

        /// <summary>
        /// A member of int type as _FrameStart.
        /// </summary>
        protected int _FrameStart = 0;

        /// <summary>
        /// A member of int type  as _CurrentPosition.
        /// </summary>
        protected int _CurrentPosition = 0;

        /// <summary>
        /// A member of int type as _ProcessCursorPosition.
        /// </summary>
        protected int _ProcessCursorPosition = 0;

        /// <summary>
        /// A member of type XTERS232FrameState specify frame state
        /// </summary>
        protected XTERS232FrameState _FrameState = XTERS232FrameState.STX;

        /// <summary>
        /// A member of UInt32 type as error code
        /// </summary>
        protected UInt32 _ErrorCode = 0;

        /// <summary>
        /// A member of XTERS232 frame response
        /// </summary>
        protected XTERS232Frame _ResponseFrame = null;

        /// <summary>
        /// Background exception message.
        /// </summary>
        private string _ExceptionMessage = string.Empty;

        /// <summary>
        /// A member of int type as _telitBLENumberOfBytesRecieved
        /// </summary>
        private int _telitBLENumberOfBytesRecieved = 0;

        /// <summary>
        /// A member of byte type as MAX_CREDITS_ALLOWED.
        /// </summary>
        private byte MAX_CREDITS_ALLOWED = 255;

        /// <summary>
        /// A member of int type as MAX_MTU_ALLOWED.
        /// </summary>
        private int MAX_MTU_ALLOWED = 20;

        /// <summary>
        /// A member of int type as localCredits.
        /// </summary>
        private int _localCredits = 0;

        /// <summary>
        /// A member of int type as _remoteCredits
        /// </summary>
        private int _remoteCredits = 0;

        /// <summary>
        /// A member of static object type as lockObj.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// A member of type readonly object as _bleLockObject
        /// </summary>
        private static readonly object _bleLockObject = new object();

        #endregion 

        #region Constructor

        /// <summary>
        /// Constructs a channel for master using XTERS232 protocol.
        /// </summary>
        public XTENativeBluetoothChannelMaster()
        {
        }

        /// <summary>
        /// Constructs a channel for master using XTERS232 protocol with native bluetooth connection.
        /// </summary>
        /// <param name="connectionProperties"></param>
        public XTENativeBluetoothChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Initializes the specified connection properties for XTERS232 bluetooth protocol.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // Base initialization runs first; everything below reads from _ConnectionProperties
            // rather than directly from the parameter.
            base.Initialize(connectionProperties);
            // Parsing only happens while no destination name is set, so a later Initialize call
            // after a successful one leaves name, address, link type and timeout unchanged.
            if (string.IsNullOrEmpty(_DestinationName))
            {
                // These guards throw on null or empty properties and when any of the three listed
                // keys is absent; DELAY is not in the required list.
                Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
                Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

                //Check For Required connectionProperties 
                Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties",
                    new object[] { "BT_DEST_DEVICE_NAME", "BT_DEST_DEVICE_ADDRESS", "BLUETOOTH_TYPE" });

                // The address stays a string because each link type parses it differently: the BLE
                // path needs a decimal ulong, while the classic path compares it with
                // DeviceAddress.ToString() and parses it as hexadecimal for pairing.
                _DestinationName = (string)_ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_NAME");
                _DestinationAddress = (string)_ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_ADDRESS");

                // Enum.TryParse here is case-sensitive and also accepts numeric strings; any text
                // that matches no member falls back to Classic, so "Telit_BLE" selects the GATT
                // path and "telit_ble" does not.
                if (Enum.TryParse(_ConnectionProperties.GetFailSafeString("BLUETOOTH_TYPE"), out BluetoothType bluetoothType))
                {
                    _BluetoothType = bluetoothType;
                }
                else
                {
                    _BluetoothType = BluetoothType.Classic;
                }
                // DELAY becomes both the classic stream's read and write timeouts (milliseconds)
                // and the default response timer period in Run.
                _TimeoutPeriod = _ConnectionProperties.GetAsInteger("DELAY");
            }
        }

        /// <summary>
        /// Connects the bluetooth device.
        /// </summary>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns></returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Collects the human-readable failure text; the finally block copies it into
            // diagnosticInfo only when the final status is not good.
            string statusCodeDetail = string.Empty;
            //This block is added to point source of exception
            _ExceptionMessage = string.Empty;
            // Starts as Bad so that any path which never reaches an explicit Good, such as the
            // classic ten-second wait running out, reports failure.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Bad;

            try
            {
                // BLE path: connection and GATT setup happen in ConnectBLETelitDevice, and the
                // connected flag is set from its result.
                if (_BluetoothType == BluetoothType.Telit_BLE)
                {
                    // The fixed pause comes before each BLE attempt, and both credit counters
                    // start from zero so a reconnect does not inherit counts from an earlier
                    // session.
                    Thread.Sleep(3000);
                    _isDeviceConnected = false;
                    _localCredits = 0;
                    _remoteCredits = 0;
                    // Task.Run with .Result blocks this thread until discovery and setup finish;
                    // an exception inside surfaces as an AggregateException and is handled by the
                    // general catch below.
                    var results = Task.Run(async () => await ConnectBLETelitDevice()).Result;
                    if (results)
                    {
                        // ConnectionStatusChanged can later overwrite this flag when the device
                        // reports Connected or Disconnected.
                        _isDeviceConnected = true;
                        diagnosticInfo.StatusCode = StatusCode.Good;

                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Connected to the Device Successfully.");
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Failed to connect the device.");
                        diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                        statusCodeDetail = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _DestinationName, _DestinationAddress);
                    }
                }
                else
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId,
                          $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                          $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                          $".{MethodInfo.GetCurrentMethod().Name}", "Bluetooth type is Classic.");
                    // Classic path: Pairing uses this new client for device discovery before
                    // BeginConnect uses it to open the link.
                    _Client = new BluetoothClient();
                    //Pairing Devices                
                    var selecteddevice = Pairing();
                    Thread.Sleep(1000);
                    // The flag is cleared before BeginConnect because BTDeviceConnected sets it
                    // from the callback and the wait loop below polls it.
                    _isDeviceConnected = false;
                    if (selecteddevice != null)
                    {
                        DateTime ConnectionStartTime = DateTime.Now;
                        _Client.Authenticate = false;
                        // BeginConnect returns at once; the callback sets _isDeviceConnected
                        // whenever the operation completes, successful or not, so the
                        // _Client.Connected test below is what tells success apart.
                        _Client.BeginConnect(selecteddevice.DeviceAddress, BluetoothService.SerialPort, BTDeviceConnected, selecteddevice);
                        // Polls every 500 ms and gives up after 10 seconds; if the callback never
                        // fires this takes about 20 polls and leaves the status Bad.
                        while (_isDeviceConnected == false)
                        {
                            Thread.Sleep(500);
                            double TimerValue = DateTime.Now.Subtract(ConnectionStartTime).TotalSeconds;
                            if (TimerValue >= 10)
                            {
                                diagnosticInfo.StatusCode = StatusCode.Bad;
                                break;
                            }
                        }
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "33");

                        // Requires both the callback flag and the client's own Connected state
                        // before opening the stream.
                        if (_isDeviceConnected == true && _Client.Connected)
                        {
                            Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "Device connected...");
                            // localComponent is created from the connected client before the
                            // stream is fetched.
                            localComponent = new BluetoothComponent(_Client);
                            _Stream = _Client.GetStream();
                            // Reader and writer are the same stream object, so the DELAY-based
                            // timeouts apply to both directions of that single stream.
                            _Reader = _Stream;
                            _Reader.ReadTimeout = _TimeoutPeriod;
                            _Writer = _Stream;
                            _Writer.WriteTimeout = _TimeoutPeriod;

                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "34");

                            // Setting Good here makes the finally block call Startup after a short
                            // pause.
                            diagnosticInfo.StatusCode = StatusCode.Good;

                        }
                        else
                        {
                            // Reached when the wait timed out or the callback ran but the client
                            // is not connected.
                            diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                            statusCodeDetail = string.Format("Bluetooth connection failed: The actuator: '{0}' refused the connection request. Please ensure the device is powered on, within range, and accepting connections.", _DestinationName, _DestinationAddress);

                            Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", $"The Bluetooth connection could not be established " +
                                $"because the target device declined the connection request. " +
                                $"Please ensure the device is powered on, within range, and accepting connections." +
                                $" Actuator Name =  {_DestinationName} " +
                                $"Actuator Address ={_DestinationAddress}");
                        }
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "35");
                    }
                    else
                    {
                        // Pairing returned no device, so no connect is attempted.
                        diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                        statusCodeDetail = string.Format("Failed to establish a connection with '{0}' due to pairing failure.", _DestinationName, _DestinationAddress);

                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", $"{statusCodeDetail}. Actuator Name ={_DestinationName} Actuator Address ={_DestinationAddress}");
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                // Each catch maps its exception to the same CannotConnectToServer status and
                // differs only in the detail text; the exception message is kept for
                // diagnosticInfo.Data in the finally block.
                statusCodeDetail = string.Format("The Name parameter is null.");
                _ExceptionMessage = ex.Message;

                Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", ex.Message);
                diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // ArgumentOutOfRangeException gets its own detail text but the same status as the
                // other catches.
                statusCodeDetail = string.Format("The Name {0} and LocalAddress {1} parameter is not in range.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", ex.Message);
                diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
            }
            catch (SocketException ex)
            {
                // A SocketException from the classic connect gets the same refusal text that the
                // BLE failure path uses.
                statusCodeDetail = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", ex.Message);
                diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
            }
            catch (Exception ex)
            {
                // Catches everything else, including the AggregateException from the BLE task and
                // a FormatException from parsing the address in Pairing.
                statusCodeDetail = string.Format("Error occurred while connecting to Name {0} and LocalAddress {1}.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", ex.Message);
                diagnosticInfo.StatusCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
            }
            finally
            {
                // Runs after success and after every catch, so the failure details and the Startup
                // call come from one place.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    Log.Error($"Error Message:{statusCodeDetail}" +
                        $"Exception :{ _ExceptionMessage}");
                    diagnosticInfo.AdditionalInfo = statusCodeDetail;
                    // The full connection properties are attached to the diagnostics so the
                    // failing configuration is visible to the caller.
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage;
                }
                else
                {
                    // Startup runs only after a good status, after a 100 ms pause.
                    Thread.Sleep(100);
                    this.Startup();
                }
            }
            // The returned code is the same value stored in diagnosticInfo.StatusCode.
            var result = diagnosticInfo.StatusCode;
            return result;
        }

        /// <summary>
        /// Connects to the Telit BLE device and sets up its UART service.
        /// </summary>
        private async Task<bool> ConnectBLETelitDevice()
        {
            // Stays false unless every step of service discovery, subscription and the initial MTU
            // and credit writes succeeds.
            var isDeviceConnected = false;
            // The address must parse as a decimal ulong; text with hex letters or separators fails
            // here, and the method returns false without contacting anything.
            if (!ulong.TryParse(_DestinationAddress, out var result))
            {
                return isDeviceConnected;
            }

            int ctr;
            // Up to three lookups, one second apart; when _telitBLEDeviceClient is already set
            // from an earlier Connect, the loop body never runs and that object is reused.
            for (ctr = 0; ctr < 3 && _telitBLEDeviceClient == null; ctr++)
            {
                try
                {
                    // A null result means the device was not found yet, which triggers the
                    // one-second wait before the next try.
                    _telitBLEDeviceClient = await BluetoothLEDevice.FromBluetoothAddressAsync(result);
                    // If the device is not available yet, wait 1 sec before the next attempt.
                    if (_telitBLEDeviceClient == null)
                    {
                        await Task.Delay(1000);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception also waits one second and is logged, then the loop tries again
                    // until three attempts are used.
                    await Task.Delay(1000);
                    Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                        $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" + $".{MethodInfo.GetCurrentMethod().Name}",
                        "Failed to connect with the BLE device. Error Message" +
                        $"{ex.Message}");
                }

            }

            if (_telitBLEDeviceClient != null)
            {
                // Status changes from here on update _isDeviceConnected through
                // ConnectionStatusChanged.
                _telitBLEDeviceClient.ConnectionStatusChanged += ConnectionStatusChanged;

                // TERMINAL_IO GATT SERVICE 
                var terminalIO_GATT_Service_UUID = new Guid(TERMINAL_IO_GATT_SERVICE_UUID);
                GattDeviceServicesResult terminalIO_GATT_Service_result;
                // The service query is repeated with no delay until it succeeds or 50 attempts are
                // made.
                int count = 0;
                do
                {
                    terminalIO_GATT_Service_result = await _telitBLEDeviceClient.GetGattServicesForUuidAsync(terminalIO_GATT_Service_UUID);
                    count++;
                }
                while (terminalIO_GATT_Service_result != null && terminalIO_GATT_Service_result.Status != GattCommunicationStatus.Success && count < 50);

                // Proceeds only when the last query succeeded with at least one service; otherwise
                // the method returns false, and this path does not call Shutdown.
                if (terminalIO_GATT_Service_result.Status == GattCommunicationStatus.Success && terminalIO_GATT_Service_result.Services.Count > 0)
                {
                    Log.Info("Service Discovered.");
                    // The first service matching the UUID is used for all characteristic lookups.
                    TERMINAL_IO_GATT_Service = terminalIO_GATT_Service_result.Services[0];

                    if (TERMINAL_IO_GATT_Service != null)
                    {

                        // The six characteristics are looked up one after another, each status is
                        // logged, and a failed lookup does not stop the later ones; the combined
                        // check below decides.
                        var UART_TX_MTU_UUID_Characteristic_UUID = new Guid(UART_TX_MTU_UUID);
                        GattCharacteristicsResult UART_TX_MTU_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_TX_MTU_UUID_Characteristic_UUID);
                        Log.Info("Info -1. Status = " + Convert.ToString(UART_TX_MTU_result.Status == GattCommunicationStatus.Success));
                        var UART_RX_MTU_UUID_Characteristic_UUID = new Guid(UART_RX_MTU_UUID);
                        GattCharacteristicsResult UART_RX_MTU_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_RX_MTU_UUID_Characteristic_UUID);
                        Log.Info("Info 0. Status = " + Convert.ToString(UART_RX_MTU_result.Status == GattCommunicationStatus.Success));


                        var UART_TX_CREDIT_UUID_Characteristic_UUID = new Guid(UART_TX_CREDITS_UUID);
                        GattCharacteristicsResult UART_TX_CREDIT_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_TX_CREDIT_UUID_Characteristic_UUID);
                        Log.Info("Info 1. Status = " + Convert.ToString(UART_TX_CREDIT_result.Status == GattCommunicationStatus.Success));


                        var UART_TX_DATA_UUID_Characteristic_UUID = new Guid(UART_TX_UUID);
                        GattCharacteristicsResult UART_TX_DATA_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_TX_DATA_UUID_Characteristic_UUID);
                        Log.Info("Info 2. Status = " + Convert.ToString(UART_TX_DATA_result.Status == GattCommunicationStatus.Success));


                        var UART_RX_CREDIT_UUID_Characteristic_UUID = new Guid(UART_RX_CREDITS_UUID);
                        GattCharacteristicsResult UART_RX_CREDIT_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_RX_CREDIT_UUID_Characteristic_UUID);
                        Log.Info("Info 3. Status = " + Convert.ToString(UART_RX_CREDIT_result.Status == GattCommunicationStatus.Success));

                        var UART_RX_DATA_UUID_Characteristic_UUID = new Guid(UART_RX_UUID);
                        GattCharacteristicsResult UART_RX_DATA_result = await TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(UART_RX_DATA_UUID_Characteristic_UUID);

                        Log.Info("Info 4. Status = " + Convert.ToString(UART_RX_DATA_result.Status == GattCommunicationStatus.Success));

                        // All data exchange goes through characteristics. See if the service was found, and if so, set up notifications for the appropriate characteristics on the service.
                        if (UART_TX_MTU_result.Status == GattCommunicationStatus.Success && UART_TX_MTU_result.Characteristics.Count > 0 &&
                            UART_RX_MTU_result.Status == GattCommunicationStatus.Success && UART_RX_MTU_result.Characteristics.Count > 0 &&
                            UART_TX_CREDIT_result.Status == GattCommunicationStatus.Success && UART_TX_CREDIT_result.Characteristics.Count > 0 &&
                            UART_TX_DATA_result.Status == GattCommunicationStatus.Success && UART_TX_DATA_result.Characteristics.Count > 0 &&
                            UART_RX_CREDIT_result.Status == GattCommunicationStatus.Success && UART_RX_CREDIT_result.Characteristics.Count > 0 &&
                            UART_RX_DATA_result.Status == GattCommunicationStatus.Success && UART_RX_DATA_result.Characteristics.Count > 0)
                        {
                            // All six lookups must have succeeded with at least one characteristic
                            // each; the first match of each is kept in a field for the data,
                            // credit and MTU handlers.
                            Log.Info("Info 5 = All Characteristics discovered successfully.");
                            UART_TX_MTU_characteristic = UART_TX_MTU_result.Characteristics[0];
                            UART_RX_MTU_characteristic = UART_RX_MTU_result.Characteristics[0];
                            UART_TX_CREDIT_characteristic = UART_TX_CREDIT_result.Characteristics[0];
                            UART_TX_DATA_characteristic = UART_TX_DATA_result.Characteristics[0];
                            UART_RX_CREDIT_characteristic = UART_RX_CREDIT_result.Characteristics[0];
                            UART_RX_DATA_characteristic = UART_RX_DATA_result.Characteristics[0];

                            // Guards against any taken characteristic being null, which ends with
                            // Shutdown and a false result.
                            if (UART_TX_MTU_characteristic == null || UART_RX_MTU_characteristic == null ||
                                UART_TX_CREDIT_characteristic == null || UART_TX_DATA_characteristic == null ||
                                UART_RX_CREDIT_characteristic == null || UART_RX_DATA_characteristic == null)
                            {
                                Log.Info("Info 7 - Anyone of the characteristics is null.");
                                isDeviceConnected = false;
                                Shutdown();
                            }
                            else
                            {
                                // The handler is attached before indications are enabled, so
                                // values sent as soon as the descriptor write completes still
                                // reach it.
                                UART_TX_MTU_characteristic.ValueChanged += UART_TX_MTU_characteristic_ValueChanged;

                                GattCommunicationStatus uartTxMTUStatus = await UART_TX_MTU_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Indicate);

                                // The remote-credit characteristic's indication result gates
                                // everything after it; if enabling it fails, the method returns
                                // false without Shutdown.
                                UART_TX_CREDIT_characteristic.ValueChanged += UART_TX_CREDIT_characteristic_ValueChanged;

                                GattCommunicationStatus uartTxCharacteristicsStatus = await UART_TX_CREDIT_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Indicate);
                                Log.Info("Info 10 +Event 1");
                                if (uartTxCharacteristicsStatus == GattCommunicationStatus.Success)
                                {
                                    Log.Info("Info 11 = Successfull");

                                    // Data arrives by notification into
                                    // UART_TX_DATA_characteristic_ValueChanged, which appends to
                                    // _DataBuffer.
                                    UART_TX_DATA_characteristic.ValueChanged += UART_TX_DATA_characteristic_ValueChanged;

                                    Log.Info("Info 12 +Event 2");

                                    // Data uses Notify while the MTU and credit characteristics
                                    // use Indicate.
                                    var uartTxDataCharacteristicsStatus = await UART_TX_DATA_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                                    Log.Info("Info 13 Status = " + Convert.ToString(uartTxDataCharacteristicsStatus == GattCommunicationStatus.Success));

                                    if (uartTxDataCharacteristicsStatus == GattCommunicationStatus.Success)
                                    {
                                        Log.Info("Info 14");
                                        // The value is written as two bytes, low byte first: 155
                                        // gives [155, 0].
                                        var mtuRX = 155;
                                        var MTU_RX_Size = new byte[2];
                                        MTU_RX_Size[1] = (byte)(mtuRX >> 8);
                                        MTU_RX_Size[0] = (byte)(mtuRX);

                                        // Setup continues only when the MTU write reports Success.
                                        var status = await UART_RX_MTU_characteristic.WriteValueWithResultAsync(MTU_RX_Size.AsBuffer());
                                        if (status.Status== GattCommunicationStatus.Success)
                                        {
                                            Log.Info("Info 15");
                                            // The first grant sends MAX_CREDITS_ALLOWED (255) in
                                            // one byte, but _localCredits stays 0. The first data
                                            // notification then takes it to -1, which triggers
                                            // ReNew_TX_CREDIT at once.
                                            var initialCreditsRX = new byte[] { MAX_CREDITS_ALLOWED };
                                            var writeResult = await UART_RX_CREDIT_characteristic.WriteValueWithResultAsync(initialCreditsRX.AsBuffer());
                                            Log.Info("Info 16 Status =" + Convert.ToString(writeResult.Status == GattCommunicationStatus.Success));

                                            if (writeResult.Status == GattCommunicationStatus.Success)
                                            {
                                                Log.Info("Info 17");
                                                // Connected only after the initial credit grant
                                                // succeeds.
                                                isDeviceConnected = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when any characteristic lookup failed or returned none;
                            // Shutdown releases what was set up.
                            Log.Info("Info 18 - Failed to discover charcateristics and services.");
                            isDeviceConnected = false;
                            Shutdown();
                        }
                    }
                }
            }
            else
            {
                // Logs the numerically parsed address after all three lookups returned nothing.
                Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                    $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" + $".{MethodInfo.GetCurrentMethod().Name}", "Failed to connect with the device. Address:  " + result);
            }

            return isDeviceConnected;
        }

        /// <summary>
        /// Identifies data sent by Telit BLE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void UART_TX_DATA_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Runs on a GATT callback thread, concurrently with Run's Receive state, which reads
            // _telitBLENumberOfBytesRecieved.
            try
            {
                Log.Info("Reciever Data");

                IBuffer receiveData = args.CharacteristicValue;
                // ToArray is the WindowsRuntime extension that copies the IBuffer contents into a
                // managed array.
                byte[] data = receiveData.ToArray();
                // One local credit is consumed per notification, whatever its length and even when
                // the data is dropped below.
                _localCredits--;

                // A packet that does not fit in the space left is dropped whole. For example, with
                // 10024 bytes of buffer and 10010 stored, a 20-byte packet exceeds the 14 free
                // bytes and is discarded.
                if (data != null && data.Length > _DataBuffer.Length - _telitBLENumberOfBytesRecieved)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Data received from Telit BLE device exceeds the receive buffer and was discarded. Length:  " + data.Length);
                }
                else if (data != null && data.Length != 0)
                {
                    // Both branches copy to the same place, because the offset equals the stored
                    // count and is 0 in the else case.
                    if (_telitBLENumberOfBytesRecieved > 0)
                    {
                        Array.Copy(data, 0, _DataBuffer, _telitBLENumberOfBytesRecieved, data.Length);
                    }
                    else
                    {
                        Array.Copy(data, 0, _DataBuffer, 0, data.Length);
                    }
                    // The count grows only after the copy, so Run never sees a count covering
                    // bytes not yet written; only Reset sets it back to 0.
                    _telitBLENumberOfBytesRecieved = _telitBLENumberOfBytesRecieved + data.Length;
                }

                // Credits are renewed once 16 or fewer remain, and the handler blocks on the write
                // until the device answers.
                if (_localCredits <= MIN_RX_CREDITS_COUNT)
                {
                    var results = ReNew_TX_CREDIT();
                    results.Wait();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one bad packet or failed renewal does
                // not stop later notifications.
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Exception at value recieved from Telit BLE device. Message:  " + ex.Message);
            }
        }

        /// <summary>
        /// Identifies MTU sent by Telit BLE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void UART_TX_MTU_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // The value is two bytes, low byte first: [0xF4, 0x00] gives 244. That becomes
            // MAX_MTU_ALLOWED, the chunk size in SendTelitBLERequest.
            IBuffer receiveData = args.CharacteristicValue;
            byte[] data = receiveData.ToArray();
            int temp = 0;
            temp |= (data[1] << 8);
            temp |= (byte)(data[0] & 0xff);
            // A zero value falls back to the starting size of 20.
            if (temp > 0)
            {
                MAX_MTU_ALLOWED = (int)temp;
            }
            else
            {
                MAX_MTU_ALLOWED = 20;
            }
        }

        private void UART_TX_CREDIT_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Each indication's first byte adds to _remoteCredits, capped at MAX_RX_CREDITS_COUNT.
            // For example, 50 held plus 30 granted gives 80, stored as 64. SendTelitBLERequest
            // subtracts one per successful write.
            Log.Info("Recieved new Credits");
            IBuffer receiveData = args.CharacteristicValue;
            byte[] creditsData = receiveData.ToArray();
            Log.Info( $"{DateTime.Now.ToString()}: UART Credit Recieved = {String.Join(" ", creditsData)}");
            // An empty indication is logged and grants nothing.
            if (creditsData != null && creditsData.Count() > 0)
            {
                _remoteCredits = _remoteCredits + creditsData[0];
                if (_remoteCredits > MAX_RX_CREDITS_COUNT)
                {
                    _remoteCredits = MAX_RX_CREDITS_COUNT;
                }
            }
            else
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                           $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" + $".{MethodInfo.GetCurrentMethod().Name}",
                           "Recieved the Data Credit and it is null or 0");
            }
        }

        /// <summary>
        /// Identify device connection Status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Only Connected and Disconnected change the shared flag; this runs on a WinRT
            // callback thread after Connect has returned.
            BluetoothConnectionStatus connectionStatus = sender.ConnectionStatus;
            Log.Info("Connection Status = " + Convert.ToString(connectionStatus));
            if (connectionStatus == Connected)
            {
                _isDeviceConnected = true;
            }
            else if (connectionStatus == Disconnected)
            {
                _isDeviceConnected = false;
            }
        }
        /// <summary>
        /// Identify that device accepted connection Async.
        /// </summary>
        /// <param name="result"></param>
        void BTDeviceConnected(IAsyncResult result)
        {
            // Called by BeginConnect when the connect attempt finishes; the flag is set even if
            // the attempt failed, which Connect resolves with _Client.Connected.
            if (result.IsCompleted)
            {
                _isDeviceConnected = true;
            }
        }

        /// <summary>
        /// Pairing bluetooth device
        /// </summary>
        /// <returns></returns>
        private BluetoothDeviceInfo Pairing()
        {
            // The numbered debug messages here and in Connect mark progress through pairing.
            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "37");
            BluetoothDeviceInfo selectedDevice = null;
            // Lists up to 255 remembered devices without searching for unknown ones, so a device
            // that was never paired is not found here.
            BluetoothDeviceInfo[] results = _Client.DiscoverDevices(maxDevices: 0xff, authenticated: false, remembered: true, unknown: false, discoverableOnly: false);

            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "38");
            // Both the address text and the name must match exactly; if several entries match, the
            // last one wins.
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i].DeviceAddress.ToString() == _DestinationAddress && results[i].DeviceName == _DestinationName)
                {
                    selectedDevice = results[i];
                }
            }

            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "39");
            // Not remembered, so a pair request is sent with a fixed PIN and then, after five
            // seconds, with a second fixed PIN.
            if (selectedDevice == null)
            {
                var PairingCheck = string.Empty;
                PairingCheck = "1234";
                // Here the address is parsed as hexadecimal, such as "001122AABBCC"; text that is
                // not hex throws a FormatException, which Connect's general catch handles.
                var isValid = BluetoothSecurity.PairRequest(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)), PairingCheck);
                if (isValid == true)
                {
                    // After pairing, the device info is built from the address alone, with no name
                    // check.
                    selectedDevice = new BluetoothDeviceInfo(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)));
                    Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "40");

                }
                else
                {
                    // Waits five seconds before the second PIN.
                    Thread.Sleep(5000);
                    PairingCheck = "0000";
                    isValid = BluetoothSecurity.PairRequest(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)), PairingCheck);
                    if (isValid == true)
                    {
                        selectedDevice = new BluetoothDeviceInfo(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)));
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "40");

                    }
                    else
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                $".{MethodInfo.GetCurrentMethod().Name}", "Pairing failed");
                    }
                }
            }

            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "41");
            // Null means no remembered match and both pair attempts failed.
            return selectedDevice;
        }

        /// <summary>
        /// Processes the queued requests until the master is stopped.
        /// </summary>
        protected override void Run()
        {
            // These counters only count; nothing reads them.
            int totalRequests = 0, processdRequests = 0;
            try
            {
                // _IsRunning stays true until the finally block, however the loop ends.
                _IsRunning = true;
                FrameProcessStatus frameProcessStatus = FrameProcessStatus.None;
                // Each pass handles one state and then sleeps 1 ms, except where continue skips
                // that sleep; the loop ends only when _StopMaster is set.
                while (!_StopMaster)
                {
                    switch (_SendState)
                    {
                        // None only checks the queue and takes nothing from it; GetNextRequest in
                        // Ready does that.
                        case XTERS232RequestState.None:
                            {
                                //Request From Client
                                if (_RequestQueue.Count > 0)
                                {
                                    totalRequests++;
                                    _SendState = XTERS232RequestState.Ready;
                                    // Each request starts with a clear error code, so a failure
                                    // from the previous request is not reported again.
                                    _ErrorCode = 0u;
                                }
                                else
                                    Thread.Sleep(5);
                                break;
                            }

                        case XTERS232RequestState.Ready:
                            {
                                processdRequests++;
                                // The queue may be empty again by now; a null request returns to
                                // None without responding.
                                CurrentRequest = GetNextRequest();
                                if (CurrentRequest == null)
                                {
                                    _SendState = XTERS232RequestState.None;
                                    continue;
                                }

                                _SendState = XTERS232RequestState.Send;
                                break;
                            }

                        case XTERS232RequestState.Send:
                            {
                                try
                                {
                                    // Each send attempt, including retries, gets a fresh traffic
                                    // record that SetIOBufferRequest and SetIOBufferResponse fill.
                                    _CurrTrafficData = new IOBuffer();
                                    if (_BluetoothType == BluetoothType.Telit_BLE)
                                    {
                                        // The BLE send is awaited synchronously; a false result
                                        // goes straight to Retry without starting the response
                                        // timer.
                                        var result = SendTelitBLERequest();
                                        result.Wait();
                                        var testresult = result.Result;
                                        if (testresult == false)
                                        {
                                            _SendState = XTERS232RequestState.Retry;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Send rethrows write failures, so they land in the
                                        // catches below and complete the request with an error.
                                        Send();
                                    }
                                    // A new frame object is needed because ProcessIncomingData
                                    // stores each header byte into _ResponseFrame.
                                    _ResponseFrame = new XTERS232Frame();
                                    // A per-request SpecialRequiredDelay replaces the default
                                    // DELAY timeout for this response only.
                                    if (CurrentRequest.Context.SpecialRequiredDelay > 0)
                                    {
                                        _Timer.Start(CurrentRequest.Context.SpecialRequiredDelay);
                                    }
                                    else
                                    {
                                        _Timer.Start(_TimeoutPeriod);
                                    }
                                    _SendState = XTERS232RequestState.Receive;
                                }
                                catch (Win32Exception)
                                {
                                    // Win32Exception is caught before the general catch; both mark
                                    // the request CannotConnectToServer and go to Completed,
                                    // differing only in the message.
                                    var result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                                    result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                    result.Response.DiagnosticInfo.AdditionalInfo =
                                        "Error While writing to serial port";
                                    _ErrorCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                                    _SendState = XTERS232RequestState.Completed;
                                }
                                catch (Exception)
                                {
                                    var result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                                    result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                    result.Response.DiagnosticInfo.AdditionalInfo =
                                       "Error While writing to Bluetooth port";
                                    _ErrorCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                                    _SendState = XTERS232RequestState.Completed;
                                }
                                break;
                            }

                        case XTERS232RequestState.Receive:
                            {
                                // While the timer runs, each pass reads what has arrived; once it
                                // has expired the attempt is retried.
                                if (!_Timer.IsExpired)
                                {
                                    try
                                    {
                                        // If BluetoothType is selected as BLE
                                        if (_BluetoothType == BluetoothType.Telit_BLE)
                                        {
                                            lock (_telitBLEDeviceClient)
                                            {
                                                // Waits at most 20 × 30 ms, about 600 ms, for the
                                                // notification handler to store the first bytes.
                                                var maxBLEResponseTime = 20;
                                                while (_telitBLENumberOfBytesRecieved == 0 && maxBLEResponseTime > 0)
                                                {
                                                    Thread.Sleep(30);
                                                    maxBLEResponseTime--;
                                                }
                                                if (_telitBLENumberOfBytesRecieved > 0)
                                                {
                                                    // Parsing runs up to the byte count the notification
                                                    // handler has appended. NotEnoughData sleeps 10 ms
                                                    // and picks up any newer count. The loop ends when
                                                    // the parser returns Completed or Error, or when
                                                    // _Timer expires, and the next pass then retries.
                                                    _CurrentPosition = _telitBLENumberOfBytesRecieved;
                                                    do
                                                    {
                                                        frameProcessStatus = ProcessIncomingData();
                                                        if (frameProcessStatus == FrameProcessStatus.NotEnoughData)
                                                        {
                                                            Thread.Sleep(10);
                                                            _CurrentPosition = _telitBLENumberOfBytesRecieved;
                                                        }
                                                    }
                                                    while (frameProcessStatus != FrameProcessStatus.Error && frameProcessStatus != FrameProcessStatus.Completed && !_Timer.IsExpired);
                                                }
                                                else
                                                {
                                                    // Nothing arrived in the wait, which counts as a
                                                    // parse error and leads to Retry.
                                                    frameProcessStatus = FrameProcessStatus.Error;
                                                }

                                                // If parsing stopped because the timer expired with
                                                // a partial frame, the state stays Receive, and the
                                                // next pass sees the expired timer and goes to
                                                // Retry.
                                                if (frameProcessStatus == FrameProcessStatus.Completed)
                                                {
                                                    _SendState = XTERS232RequestState.Completed;
                                                }
                                                if (frameProcessStatus == FrameProcessStatus.Error)
                                                {
                                                    _SendState = XTERS232RequestState.Retry;
                                                }
                                            }
                                        }
                                        else // Else BluetoothType is Classic
                                        {
                                            lock (_Client)
                                            {
                                                if (_Reader != null)
                                                {
                                                    // Reads only what is already available, limited by
                                                    // the space left. With 7 bytes waiting and position
                                                    // 0 it reads up to 7; with none waiting the count is
                                                    // 0, the parser reports NotEnoughData, and the state
                                                    // stays Receive for the next pass.
                                                    int bytesIn = _Reader.Read(_DataBuffer, _CurrentPosition, Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition));
                                                    _CurrentPosition += bytesIn;
                                                    // Parses as far as the data allows, reading more
                                                    // only after a 10 ms pause.
                                                    do
                                                    {
                                                        frameProcessStatus = ProcessIncomingData();
                                                        if (frameProcessStatus == FrameProcessStatus.NotEnoughData)
                                                        {
                                                            Thread.Sleep(10);
                                                            // The loop stops when no further bytes are waiting
                                                            // or the buffer is full, leaving the state at
                                                            // Receive so the timer check governs the next pass.
                                                            if (_Client.Available > 0 && _CurrentPosition < _DataBuffer.Length)
                                                            {
                                                                bytesIn = _Reader.Read(_DataBuffer, _CurrentPosition, Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition));
                                                                _CurrentPosition += bytesIn;
                                                            }
                                                            else
                                                                break;
                                                        }
                                                    }
                                                    while (frameProcessStatus != FrameProcessStatus.Error && frameProcessStatus != FrameProcessStatus.Completed);
                                                    if (frameProcessStatus == FrameProcessStatus.Completed)
                                                    {
                                                        _SendState = XTERS232RequestState.Completed;
                                                    }
                                                    if (frameProcessStatus == FrameProcessStatus.Error)
                                                    {
                                                        _SendState = XTERS232RequestState.Retry;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        // A read or parse exception on either path ends the
                                        // request as CannotConnectToServer without retrying.
                                        Log.Error(Thread.CurrentThread.ManagedThreadId,
                                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                                            $".{MethodInfo.GetCurrentMethod().Name}", "Error while reading from serial port " + exp.Message);

                                        _ErrorCode = (uint)StatusCode.Bad_OutOfService_CannotConnectToServer;
                                        _SendState = XTERS232RequestState.Completed;
                                    }
                                }
                                else
                                {
                                    _SendState = XTERS232RequestState.Retry;
                                }
                                break;
                            }

                        case XTERS232RequestState.Retry:
                            {
                                // RetryCount lives on the request's async result, so it
                                // accumulates across every send attempt of the same request.
                                var result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                                if (result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                                {
                                    // The failed attempt's partial data is logged as invalid
                                    // traffic before resending.
                                    SetIOBufferResponse(false);
                                    result.RetryCount++;
                                    // The error code is cleared so a retry that succeeds reports
                                    // no error.
                                    _ErrorCode = 0;
                                    // RetryDelay pauses between attempts, then the same request is
                                    // sent again from Send.
                                    Thread.Sleep(CurrentRequest.RetryDelay);
                                    _SendState = XTERS232RequestState.Send;
                                }
                                else
                                {
                                    // With retries used up, the request completes with
                                    // RetryQueueOverFlow and is marked complete here and again in
                                    // Respond.
                                    _SendState = XTERS232RequestState.Completed;
                                    _ErrorCode = (uint)StatusCode.Bad_OutOfService_RetryQueueOverFlow;
                                    result.IsCompleted = true;
                                }
                                break;
                            }
                        case XTERS232RequestState.Completed:
                            {
                                // Every path, success or failure, ends through Respond, which
                                // fills the response and logs the traffic, before returning to
                                // None.
                                Respond();
                                _SendState = XTERS232RequestState.None;
                                break;
                            }
                    }

                    Thread.Sleep(1);
                }
                Log.Info(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "XTERS232 Bluetooth protocol channel is closed for port " + _DestinationAddress);
            }
            catch (Exception exp)
            {
                // An exception escaping the state machine ends the loop; the finally block still
                // shuts the channel down.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Exception captured while processing request in Run function", exp);
            }
            finally
            {
                // Clears the running flag and calls Shutdown however the loop ended.
                _IsRunning = false;
                Shutdown();
            }
        }

        /// <summary>
        /// Respond back to IO Request.
        /// </summary>
        protected void Respond()
        {
            try
            {
                // Response data is copied only when the parser reached Ready; length runs from
                // _FrameStart to the parse cursor.
                bool isValid = true;
                AsyncQueryResult result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                if (_FrameState == XTERS232FrameState.Ready)
                {
                    // A 1-byte reply of 0x06 counts as valid; any other reply shorter than five
                    // bytes is flagged invalid but is still copied.
                    int length = (_ProcessCursorPosition - _FrameStart);
                    if (_ResponseFrame.STX == 0x06 && length == 1)
                    {
                        isValid = true;
                    }
                    else if (length < 5)
                    {
                        isValid = false;
                        Log.Info("Couldn't read complete data...");
                    }
                    result.Response.Data = new byte[length];
                    Array.Copy(_DataBuffer, _FrameStart, (byte[])result.Response.Data, 0, length);
                }
                // No data means nothing was parsed, for example after retries ran out, and this is
                // reported as RetryQueueOverFlow.
                if (result.Response.Data == null)
                {
                    isValid = false;
                    result.Response.DiagnosticInfo = new DiagnosticInfo((uint)StatusCode.Bad_OutOfService_RetryQueueOverFlow);
                    result.Response.DiagnosticInfo.AdditionalInfo =
                        "Failed to perform XTERS232 IO Operation.";
                }
                else
                {
                    // Checks the stored data again: short data is valid only when it is the single
                    // byte 0x06.
                    if (result.Response.Data.Length < 5)
                    {
                        if (result.Response.Data.Length == 1 &&
                            result.Response.Data[0] == 0x06)
                        {
                            isValid = true;
                        }
                        else
                        {
                            isValid = false;
                            result.Response.DiagnosticInfo = new DiagnosticInfo((uint)StatusCode.Bad_OutOfService_RetryQueueOverFlow);
                            result.Response.DiagnosticInfo.AdditionalInfo =
                                "Failed to perform XTERS232 IO Operation.";
                        }
                    }
                }
                // The traffic log records the validity decided above, and the status carries
                // _ErrorCode, which is 0 after a clean exchange.
                SetIOBufferResponse(isValid);
                result.Response.StatusCode = _ErrorCode;
                result.IsCompleted = true;
            }
            catch (Exception exp)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Exception raised:" + exp.Message, exp);

            }
        }

        /// <summary>
        /// Sends request to the XTERS232 device.
        /// </summary>
        internal void Send()
        {
            try
            {
                // Reset clears the buffer and all cursors before writing, so the reply is parsed
                // from position 0, and the parser starts again at STX.
                Reset();
                _FrameState = XTERS232FrameState.STX;
                if (CurrentRequest != null)
                {
                    byte[] data = (CurrentRequest.Data as byte[]);
                    // A blocking write bounded by the WriteTimeout set in Connect.
                    _Writer.Write(data, 0, data.Length);
                    SetIOBufferRequest();
                    // A per-request pause after writing, before the response timer is started in
                    // Run.
                    Thread.Sleep(CurrentRequest.Delay);
                }
                else
                {

                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Error while writing to serial port ");
                }
            }
            catch (Exception exp)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                        $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                        $".{MethodInfo.GetCurrentMethod().Name}", "Error while writing to serial port ", exp);
                // Rethrows after logging so Run's Send-state catch completes the request with an
                // error.
                throw;
            }
        }
        
        /// <summary>
        /// Sends the telit ble request.
        /// </summary>
        internal async Task<bool> SendTelitBLERequest()
        {
            var writeOperationResult = false;
            // Reset runs before the try block, clearing the buffer and the notification byte count
            // so bytes from the previous reply are not parsed again.
            Reset();
            try
            {
                if (CurrentRequest != null)
                {
                    byte[] data = (CurrentRequest.Data as byte[]);

                    // Checking to see if data is greater than max MTU allowed
                    if (data != null && data.Length > MAX_MTU_ALLOWED)
                    {
                        int dataLength = data.Length;
                        int startIndex = 0;
                        do
                        {
                            int mtu = MAX_MTU_ALLOWED;
                            // The final chunk shrinks to the bytes that remain.
                            if (dataLength < MAX_MTU_ALLOWED)
                            {
                                mtu = dataLength;
                            }

                            var splitData = new byte[mtu];
                            Array.Copy(data, startIndex, splitData, 0, mtu);

                            var status = await UART_RX_DATA_characteristic.WriteValueAsync(splitData.AsBuffer());

                            // The result is set by chunk successes, and each successful chunk
                            // consumes one remote credit.
                            if (status == GattCommunicationStatus.Success)
                            {
                                writeOperationResult = true;
                                _FrameState = XTERS232FrameState.STX;
                                _remoteCredits--;
                            }
                            // Both counters advance by the full MTU even for the last, shorter
                            // chunk; that is what drives dataLength below zero.
                            startIndex = startIndex + MAX_MTU_ALLOWED;
                            dataLength = dataLength - MAX_MTU_ALLOWED;
                        }
                        while (dataLength > 0);
                    }
                    else
                    {
                        // Short requests go out as one write, again consuming one remote credit on
                        // success.
                        var lstatus = await UART_RX_DATA_characteristic.WriteValueAsync(data.AsBuffer());
                        if (lstatus == GattCommunicationStatus.Success)
                        {
                            writeOperationResult = true;
                            _FrameState = XTERS232FrameState.STX;
                            _remoteCredits--;
                        }

                    }
                    // The request is logged as traffic after all writes, whether they succeeded or
                    // not.
                    SetIOBufferRequest();
                    Thread.Sleep(CurrentRequest.Delay);
                }
                else
                {

                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                            $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                            $".{MethodInfo.GetCurrentMethod().Name}", "Error while writing to serial port ");
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown; the method then returns false, which Run
                // treats as a retry.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        $"{Assembly.GetExecutingAssembly().GetName().Name}." +
                        $"{MethodInfo.GetCurrentMethod().DeclaringType.Name}" +
                        $".{MethodInfo.GetCurrentMethod().Name}", "Error while writing to serial port ", exp);
            }

            return writeOperationResult;
        }

        /// <summary>
        /// Method to update TX Buffer Credits
        /// </summary>
        internal async Task<bool> ReNew_TX_CREDIT()
        {
            // Tops local credits back up to MAX_RX_CREDITS_COUNT. At 16 it grants 48; after the
            // first notification on a new connection, at -1, it grants 65.
            int creditCount = MAX_RX_CREDITS_COUNT - _localCredits;
            // The counter is raised before the write is confirmed, and it stays raised if the
            // write fails.
            _localCredits += creditCount;
            // Sent as one byte; the & 0xff keeps only the low eight bits.
            var initialCreditsRX = new byte[] { (byte)(creditCount & 0xff) };
            var status = await UART_RX_CREDIT_characteristic.WriteValueWithResultAsync(initialCreditsRX.AsBuffer());
            if (status.Status == GattCommunicationStatus.Success)
            {
                Log.Info($"{DateTime.Now.ToString()}: Request for UART Credit Send successfuly = " + creditCount);
                return true;
            }
            else
            {
                Log.Info($"{DateTime.Now.ToString()}: Request for UART Credit Failed.");
                return false;
            }
        }

        /// <summary>
        /// Sets the I/O buffer response.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> [is valid].</param>
        protected override void SetIOBufferResponse(bool isValid)
        {
            // Logs the bytes between _FrameStart and the parse cursor; when nothing was parsed the
            // length is 0 and an empty array is logged.
            byte[] data = null;
            int length = (_ProcessCursorPosition - _FrameStart);
            data = new byte[length];
            Array.Copy(_DataBuffer, _FrameStart, data, 0, length);
            // The traffic record is filled under _TrafficeQueueLock, then queued by
            // EnqueueChannelTrafficData.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = (object)data;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Processes the incoming data.
        /// </summary>
        /// <returns></returns>
        protected FrameProcessStatus ProcessIncomingData()
        {
            // Parses one field per call. More means call again, NotEnoughData leaves the state
            // unchanged so the next call resumes at the same field, and Completed or Error end the
            // frame.
            switch (_FrameState)
            {
                case XTERS232FrameState.STX:
                    {

                        // Every state needs at least one unparsed byte past the cursor before it
                        // reads.
                        if (HasRequiredData(1))
                        {
                            // The frame starts at the first unparsed byte; Respond and the CRC
                            // both measure from here.
                            _FrameStart = _ProcessCursorPosition;
                            _ResponseFrame.STX = _DataBuffer[_ProcessCursorPosition];

                            if (CurrentRequest != null)
                            {
                                byte[] request = (CurrentRequest.Data as byte[]);

                                // Requests that match these header bytes expect a single-byte
                                // reply: 0x06 completes the frame at once, and any other first
                                // byte is an error that leads to Retry.
                                if (request[2] == 'W' && request[4] == 0xFF &&
                                    (request[5] == 0x9D || request[5] == 0x9E || request[5] == 0x9F || request[5] == 0xA0
                                    || request[5] == 0xA1 || request[5] == 0xA2 || request[5] == 0xA4))
                                {
                                    _ProcessCursorPosition++;
                                    if (_ResponseFrame.STX == 0x06)
                                    {
                                        _FrameState = XTERS232FrameState.Ready;
                                        return FrameProcessStatus.Completed;
                                    }
                                    else
                                    {
                                        _FrameState = XTERS232FrameState.Error;
                                        return FrameProcessStatus.Error;
                                    }
                                }

                            }
                            // All other replies continue with the full frame header.
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.ConstantZero;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                // The next five states each store one header byte in _ResponseFrame and advance
                // one position; none of these values is checked.
                case XTERS232FrameState.ConstantZero:
                    {
                        if (HasRequiredData(1))
                        {
                            _ResponseFrame.ConstantZero = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.ReadWriteOperation;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.ReadWriteOperation:
                    {
                        if (HasRequiredData(1))
                        {
                            _ResponseFrame.ReadWriteOperation = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.DataLength;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.DataLength:
                    {
                        if (HasRequiredData(1))
                        {
                            // DataLength decides how far the Data state jumps, so it is the only
                            // header value that steers parsing.
                            _ResponseFrame.DataLength = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.ObjMSB;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.ObjMSB:
                    {
                        if (HasRequiredData(1))
                        {
                            _ResponseFrame.ObjMSB = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.ObjLSB;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.ObjLSB:
                    {
                        if (HasRequiredData(1))
                        {
                            _ResponseFrame.ObjLSB = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.Data;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.Data:
                    {


                        if (HasRequiredData(1))
                        {
                            // DataLength counts the two object bytes already read, so DataLength -
                            // 2 data bytes are skipped. A value below 2, or one that would move
                            // the cursor past the buffer end, is an error.
                            if (_ResponseFrame.DataLength < 2 ||
                                _ProcessCursorPosition + (_ResponseFrame.DataLength - 2) >= _DataBuffer.Length)
                            {
                                _FrameState = XTERS232FrameState.Error;
                                return FrameProcessStatus.Error;
                            }
                            // Only one data byte needed to be present, so the jump can move the
                            // cursor past _CurrentPosition; FrameCRC then returns NotEnoughData
                            // until the rest of the data and the CRC arrive.
                            _ProcessCursorPosition += (_ResponseFrame.DataLength - 2);
                            _FrameState = XTERS232FrameState.FrameCRC;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.FrameCRC:
                    {
                        if (HasRequiredData(1))
                        {
                            // The CRC covers every byte from the frame start up to, not including,
                            // the CRC byte. With STX at 0 and DataLength 6, the header is bytes
                            // 0–5, data is 6–9, the CRC over 10 bytes is compared with byte 10,
                            // and the trailing byte is 11.
                            int crc = XTERS232Helper.XTERS232ComputeCRC(_DataBuffer, _FrameStart, _ProcessCursorPosition - _FrameStart);
                            _ResponseFrame.FrameCRC = (int)XTERS232Helper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 1);
                            _ProcessCursorPosition++;
                            // A mismatch is an error, and Run retries the whole request.
                            if (crc != _ResponseFrame.FrameCRC)
                            {
                                _FrameState = XTERS232FrameState.Error;
                                return FrameProcessStatus.Error;
                            }
                            _FrameState = XTERS232FrameState.ETX;
                            return FrameProcessStatus.More;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.ETX:
                    {
                        if (HasRequiredData(1))
                        {
                            // The trailing byte is stepped over; the frame keeps the object byte
                            // read earlier. Its value is not compared against anything, so any
                            // byte completes the frame.
                            _ProcessCursorPosition++;
                            _FrameState = XTERS232FrameState.Ready;
                            return FrameProcessStatus.Completed;
                        }
                        return FrameProcessStatus.NotEnoughData;
                    }
                default:
                    // Ready and Error states land here, so a further call after a finished frame
                    // reports an error instead of reading on.
                    return FrameProcessStatus.Error;

            }
        }

        /// <summary>
        /// Determines whether the specified query is valid request.
        /// </summary>
        /// <param name="query">It represents an IChannelQuery to be sent to the XTERS232 device.</param>
        /// <returns>
        ///   <c>true</c> if the specified query is valid request; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            // A request needs 4 to 256 bytes and a CRC that XTERS232Helper.VerifyCRC accepts;
            // anything else is rejected.
            byte[] data = (query.Data as byte[]);
            if (
                data != null
                && data.Length > 0
                && data.Length >= 4
                && data.Length <= 256)
            {
                return (bool)XTERS232Helper.VerifyCRC(data);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether [has required data] [the specified req bytes].
        /// </summary>
        /// <param name="reqBytes">The req bytes.</param>
        /// <returns>
        ///   <c>true</c> if [has required data] [the specified req bytes]; otherwise, <c>false</c>.
        /// </returns>
        protected bool HasRequiredData(int reqBytes)
        {
            // True when at least reqBytes received bytes lie past the cursor. With
            // _CurrentPosition 5 and cursor 4, 5 - (4 + 1) = 0 gives true; with cursor 5 the
            // result is -1, giving false.
            return ((_CurrentPosition - (_ProcessCursorPosition + reqBytes)) < 0) ? false : true;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        protected void Reset()
        {
            // All cursors and the BLE byte count go back to zero, so the next reply is written and
            // parsed from the start of the buffer.
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            this._telitBLENumberOfBytesRecieved = 0;
            // A new zero-filled array of the same length replaces the buffer, and the notification
            // handler writes into whichever array _DataBuffer holds at that moment.
            if (_DataBuffer != null)
                _DataBuffer = Enumerable.Repeat((byte)0, _DataBuffer.Length).ToArray();
        }
        #endregion
    }
}
