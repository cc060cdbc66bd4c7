/*
 * Runs a Modbus master over a Bluetooth serial-port link. Initialize reads the target name,
 * address and timeout from connection properties. Connect finds or pairs the device, connects
 * asynchronously, uses one network stream as both reader and writer, and then calls Startup. Run
 * is a polling state machine (None, Ready, Send, Receive, Retry, Completed): it takes queued
 * requests, encrypts and writes each one, then decrypts incoming bytes into the shared _DataBuffer
 * and parses them with ProcessIncomingData until a frame completes, fails or times out.
 * _CurrentPosition (bytes received), _ProcessCursorPosition (bytes parsed) and _FrameStart are
 * shared by Send, Reset, the parser, Respond and SetIOBufferResponse, and are reset before every
 * send.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using PRINENOR.Modbus;
using IChannel = SOLRELIO.Network.IChannel;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Connect must succeed before Run can do real I/O, because _Reader and _Writer stay null until
    /// then; Send only logs and skips the write while _Writer is null, so the request then waits in
    /// Receive until its timer expires.
    /// </summary>
    public class ModbusBluetoothChannelMaster : ModbusChannelBase, IChannel
    {
        #region Private Variables
        /// <summary>
        /// _Client is also the lock object for reads in Run and for closing in ReleaseChannel and
        /// Shutdown, and both of those set it to null after closing.
        /// </summary>
        protected BluetoothClient _Client;
        /// <summary>
        /// _Reader and _Writer are set in Connect to the very same object as _Stream, so closing or
        /// disposing any one of them affects the shared stream.
        /// </summary>
        protected Stream _Reader = null;
        protected Stream _Writer;
        protected BluetoothComponent localComponent;
        protected Stream _Stream;
        /// <summary>
        /// Filled in Initialize from BT_DEST_DEVICE_NAME, BT_DEST_DEVICE_ADDRESS and the optional
        /// BT_ACTUATOR_ADDRESS. The destination address must equal DeviceAddress.ToString() of a
        /// discovered device in Pairing, and must also parse as a hexadecimal Int64 in Pairing and
        /// Dispose.
        /// </summary>
        protected string _DestinationName;
        protected string _DestinationAddress;
        protected string _BTActuatorAddress;
        protected UInt16 _Identifier;
        /// <summary>
        /// Set by BTDeviceConnected on the thread that completes BeginConnect and polled by
        /// Connect, which clears it before each attempt.
        /// </summary>
        private bool _isDeviceConnected = false;
        /// <summary>
        /// Holds the message of the last exception caught in Connect; it stays empty when the
        /// device is simply not found, so the diagnostic Data is then an empty string.
        /// </summary>
        private string _ExceptionMessage = string.Empty;

        #endregion

        #region Constructor
        public ModbusBluetoothChannelMaster()
            : base()
        {
        }

        public ModbusBluetoothChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        #endregion Constructor
        #region State Machine

        /// <summary>
        /// Initializes Modbus Bluetooth communication attributes
        /// </summary>
        /// <param name="connectionProperties">Modbus Bluetooth communication attributes</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // The base class runs first. The fields below are read only while _DestinationName is
            // still empty, so a later call with other properties does not replace a destination
            // that is already set.
            base.Initialize(connectionProperties);
            if (string.IsNullOrEmpty(_DestinationName))
            {
                // The guards check the argument itself and require both destination keys;
                // BT_ACTUATOR_ADDRESS and DELAY are not checked here.
                Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
                Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
                Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties",
                    new object[] { "BT_DEST_DEVICE_NAME", "BT_DEST_DEVICE_ADDRESS" });
                // Values are read through the inherited _ConnectionProperties, not through the
                // argument.
                this._DestinationName = this._ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_NAME");
                this._DestinationAddress = this._ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_ADDRESS");
                this._BTActuatorAddress = this._ConnectionProperties.GetFailSafeString("BT_ACTUATOR_ADDRESS");
                // DELAY becomes _TimeoutPeriod. Connect uses it as the stream read and write
                // timeout in milliseconds, and Run uses it as the response timer period.
                this._TimeoutPeriod = this._ConnectionProperties.GetAsInteger("DELAY");
            }
        }

        /// <summary>
        /// Connects to modbus device.
        /// </summary>
        /// <param name="diagnosticInfo">If error occurred diagnosticInfo would have details.</param>
        /// <returns>The operation status. Good if operation is successful else returns error status code.</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // errorMessage stays empty unless an exception is caught, and it is used only in the
            // diagnostic built in finally.
            string errorMessage = string.Empty;
            // Starts as Bad, so every path that does not reach the connected branch reports
            // failure.
            diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            try
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "32");

                // A new client is created on every call and stored in _Client, replacing any
                // earlier reference.
                _Client = new BluetoothClient();

                // Sets the PIN used for authentication on this client; Pairing passes the same
                // literal to PairRequest.
                _Client.SetPin("1234");
                
                // Pairing returns null when the device is neither discovered with a matching name
                // and address nor paired on request; the connect branch is then skipped and the
                // status stays Bad.
                BluetoothDeviceInfo _Device = Pairing();
                Thread.Sleep(1000);
                _isDeviceConnected = false;
                if (_Device != null)
                {
                    // dt is taken before the extra one-second sleep and BeginConnect, so that
                    // delay counts against the ten-second limit.
                    DateTime dt = DateTime.Now;
                    Thread.Sleep(1000);
                    // Connects asynchronously to the serial-port service. BTDeviceConnected sets
                    // _isDeviceConnected when the operation completes, whether it succeeded or
                    // not, which is why _Client.Connected is checked as well below.
                    _Client.BeginConnect(_Device.DeviceAddress, BluetoothService.SerialPort, new AsyncCallback(BTDeviceConnected), _Device);

                    // Polls once a second. Example: dt is set, one second passes before
                    // BeginConnect, and each check adds another second, so the ninth check sees
                    // about 10.0 seconds and breaks with status Bad.
                    while (!_isDeviceConnected)
                    {
                        Thread.Sleep(1000);
                        if (DateTime.Now.Subtract(dt).TotalSeconds >= 10.0)
                        {
                            diagnosticInfo.StatusCode = StatusCode.Bad;
                            break;
                        }
                    }

                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "33");
                    // Both checks are needed: the flag only says the connect attempt finished,
                    // while Connected says it succeeded.
                    if (_isDeviceConnected && _Client.Connected)
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Device connected...");

                        //wait for some time for after connecting bluetooth device
                        Thread.Sleep(2000);
                        localComponent = new BluetoothComponent(_Client);
                        // One network stream serves both directions; _Reader and _Writer are
                        // aliases of it and get the same timeout value.
                        _Stream = _Client.GetStream();
                        _Reader = _Stream;
                        _Reader.ReadTimeout = (_TimeoutPeriod);

                        _Writer = _Stream;
                        _Writer.WriteTimeout = (_TimeoutPeriod);

                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "34");
                        // Only this line makes the result Good, which in turn makes finally call
                        // Startup.
                        diagnosticInfo.StatusCode = StatusCode.Good;
                    }
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "35");
                }

            }
            catch (ArgumentNullException ex)
            {
                // Each catch records a message for the diagnostic, keeps ex.Message in
                // _ExceptionMessage and sets BadCommunicationError. The specific exception types
                // must stay before the general Exception catch for C# to accept them.
                errorMessage = string.Format("The Name parameter is null.");
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                errorMessage = string.Format("The Name {0} and LocalAddress {1} parameter is not in range.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (SocketException ex)
            {
                errorMessage = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Error occurred while connecting to Name {0} and LocalAddress {1}.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            finally
            {
                // Any status that is not Good, including a Bad left by a timeout or a missing
                // device, is rebuilt as a Connection diagnostic. It carries the SerialPortNotOpen
                // code, the connection properties and the last exception message.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, Namespace.Connection, SerialPortErrors.SerialPortNotOpen, errorMessage);

                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                }
                else
                { 
                    // Startup is reached only after a good connection, following a 100 ms wait; a
                    // failed connect never calls it.
                    Thread.Sleep(100);
                    this.Startup();
                }
            }
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "36");
            // Returns the same status that is stored in the out diagnostic.
            return diagnosticInfo.StatusCode;
        }

        #region Connection

        /// <summary>
        /// Only sets the flag when the async result reports completion; whether the connection
        /// actually succeeded is judged in Connect through _Client.Connected.
        /// </summary>
        private void BTDeviceConnected(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                _isDeviceConnected = true;
            }
        }

        /// <summary>
        /// Looks for the target among discovered devices, matching both the address text and the
        /// name. If none match, it asks the system to pair with the address parsed as hexadecimal
        /// and, on success, builds a device info from that address alone.
        /// </summary>
        private BluetoothDeviceInfo Pairing()
        {
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "37");

            BluetoothDeviceInfo foundDevice = null;
            // Asks for at most 255 devices, using the given discovery flags.
            BluetoothDeviceInfo[] discoveredDevices = _Client.DiscoverDevices(255, false, true, false, false);
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "38");
            // The loop has no break, so if several entries match, the last one is kept.
            for (int i = 0; i < discoveredDevices.Length; i++)
            {
                if (discoveredDevices[i].DeviceAddress.ToString() == _DestinationAddress && discoveredDevices[i].DeviceName == _DestinationName)
                {
                    foundDevice = discoveredDevices[i];

                }
            }
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "39");

            if (foundDevice == null)
            {
                // Int64.Parse with HexNumber accepts only hexadecimal digits and surrounding white
                // space. An address written with separators throws FormatException here, which
                // Connect catches as a general Exception.
                if (BluetoothSecurity.PairRequest(new BluetoothAddress(Int64.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)), "1234"))
                {
                    // The address is parsed a second time to build the device info once pairing
                    // has succeeded.
                    foundDevice = new BluetoothDeviceInfo(new BluetoothAddress(Int64.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)));

                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "40");

                }
                else
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Pairing failed");
                }
            }
          Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "41");
          // A null result makes Connect skip the connection attempt.
          return foundDevice;

        }

        #endregion
        /// <summary>
        /// Worker loop of the channel. It steps the request state machine until StopMaster is set,
        /// then logs, clears _IsRunning and calls Shutdown; an unexpected exception also ends the
        /// loop and reaches the same cleanup.
        /// </summary>
        protected override void Run()
        {
            int counter = 0, retryCounter = 0;
            try
            {
                // _IsRunning is the flag ReleaseChannel waits on.
                _IsRunning = true;
                // Declared outside the loop so the last parse result is still visible after the
                // inner parse loop ends.
                FrameProcessStatus frameProcessStatus = FrameProcessStatus.None;
                while (!StopMaster)
                {
                    switch (_SendState)
                    {
                        case ModbusMasterRequestState.None:
                            // The machine moves to Ready only when the queue holds work; otherwise
                            // it waits 5 ms. _ErrorCode is cleared so an error from the previous
                            // request is not carried over.
                            if (_RequestQueue.Count > 0)
                            {
                                counter++;
                                _SendState = ModbusMasterRequestState.Ready;
                                _ErrorCode = 0;
                            }
                            else
                            {
                                Thread.Sleep(5);
                            }
                            break;
                        case ModbusMasterRequestState.Ready:
                            retryCounter++;
                            // A null request sends the machine back to None without any I/O.
                            CurrentRequest = GetNextRequest();
                            if (CurrentRequest == null)
                            {
                                _SendState = ModbusMasterRequestState.None;
                                continue;
                            }
                            _SendState = ModbusMasterRequestState.Send;
                            break;

                        // Every attempt, including a retry, starts a fresh IOBuffer for traffic
                        // data and a fresh ModbusFrame. The timer is restarted with _TimeoutPeriod
                        // right after the write.
                        case ModbusMasterRequestState.Send:
                            try
                            {
                                _CurrTrafficData = new IOBuffer();
                                Send();
                                _ResponseFrame = new ModbusFrame();
                                _Timer.Start(_TimeoutPeriod);
                                _SendState = ModbusMasterRequestState.Receive;
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                // A write failure is not retried: the response gets a diagnostic
                                // and the state goes straight to Completed with
                                // BadCommunicationError. The Win32Exception catch must stay before
                                // the general one.
                                AsyncQueryResult asyncQueryResult = CurrentRequest.AsyncResult as AsyncQueryResult;

                                asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                asyncQueryResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                _SendState = ModbusMasterRequestState.Completed;

                            }
                            catch (Exception)
                            {
                                // Any other send failure is handled the same way; only the
                                // AdditionalInfo text differs.
                                AsyncQueryResult asyncQueryResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                                asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                asyncQueryResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to Bluetooth port";
                                _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                _SendState = ModbusMasterRequestState.Completed;
                            }
                            break;

                        case ModbusMasterRequestState.Receive:
                            // Reads continue only while the response timer runs; once it expires,
                            // the request goes to Retry.
                            if (!_Timer.IsExpired)
                            {
                                try
                                {
                                    // Locking on _Client keeps reads apart from the close in
                                    // ReleaseChannel and Shutdown, which lock the same object. If
                                    // _Client is already null, the lock statement throws and the
                                    // catch below completes the request with
                                    // BadCommunicationError.
                                    lock (_Client)
                                    {
                                        if (_Reader != null)
                                        {
                                            // Reads as many bytes as the client reports available,
                                            // appending them to _DataBuffer at _CurrentPosition.
                                            int readBytes = _Reader.Read(_DataBuffer, _CurrentPosition, _Client.Available);

                                            if (readBytes > 0)
                                            {
                                                // Incoming bytes pass through Decrypt_Packet in
                                                // place before parsing, just as outgoing requests
                                                // pass through Encrypt_Packet in Send; the call is
                                                // given the position where this read began.
                                                VAModbusBluetoothEncryption.Decrypt_Packet(ref _DataBuffer, _CurrentPosition);
                                            }

                                            _CurrentPosition += readBytes;
                                            // Parses field by field. More continues the loop.
                                            // NotEnoughData waits 5 ms and appends any newly
                                            // available bytes, or leaves the loop when none
                                            // arrived, so the next outer pass reads again. Error,
                                            // Completed and SlaveDeviceBusy end the loop.
                                            do
                                            {
                                                frameProcessStatus = ProcessIncomingData();
                                                if (frameProcessStatus == FrameProcessStatus.NotEnoughData)
                                                {
                                                    Thread.Sleep(5);
                                                    if (_Client.Available > 0)
                                                    {
                                                        readBytes = _Reader.Read(_DataBuffer, _CurrentPosition, _Client.Available);
                                                        if (readBytes > 0)
                                                        {
                                                            VAModbusBluetoothEncryption.Decrypt_Packet(ref _DataBuffer, _CurrentPosition);
                                                        }
                                                        _CurrentPosition += readBytes;

                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            } while (frameProcessStatus != FrameProcessStatus.Error && frameProcessStatus != FrameProcessStatus.Completed && frameProcessStatus != FrameProcessStatus.SlaveDeviceBusy);
                                            // Completed and SlaveDeviceBusy both finish the
                                            // request, the latter with DeviceBusy as its error
                                            // code; a parse Error is retried rather than reported.
                                            if (frameProcessStatus == FrameProcessStatus.Completed)
                                            {
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                            if (frameProcessStatus == FrameProcessStatus.SlaveDeviceBusy)
                                            {
                                                _ErrorCode = StatusCode.DeviceBusy.Code;
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                            if (frameProcessStatus == FrameProcessStatus.Error)
                                            {
                                                _SendState = ModbusMasterRequestState.Retry;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception while reading or parsing finishes the request
                                    // with BadCommunicationError, without a retry.
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while reading from serial port " + ex.Message);
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = ModbusMasterRequestState.Completed;
                                }
                            }
                            else
                            {
                                _SendState = ModbusMasterRequestState.Retry;
                            }
                            break;

                        case ModbusMasterRequestState.Retry:
                            {
                                // A request is resent while RetryCount is below the context's
                                // NumberOfRetry. Example: starting from RetryCount 0 with
                                // NumberOfRetry 3, the request is sent once and resent at counts
                                // 0, 1 and 2, so the fourth failure completes it with BadTimeout.
                                AsyncQueryResult ayncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                                if (ayncResult.RetryCount < CurrentRequest.Context.NumberOfRetry)
                                {
                                    // The failed attempt's received bytes are logged as an invalid
                                    // response before the next Send resets the buffer.
                                    SetIOBufferResponse(false);
                                    ayncResult.RetryCount += 1;
                                    _ErrorCode = 0;
                                    // Waits the request's RetryDelay before going back to Send.
                                    Thread.Sleep(CurrentRequest.RetryDelay);
                                    _SendState = ModbusMasterRequestState.Send;
                                }
                                else
                                {
                                    _SendState = ModbusMasterRequestState.Completed;
                                    _ErrorCode = FDAStatusCodes.BadTimeout;
                                    ayncResult.IsCompleted = true;
                                }
                            }
                            break;
                        case ModbusMasterRequestState.Completed:
                            // Respond publishes the result to the caller, and the machine then
                            // returns to None for the next queued request.
                            Respond();

                            _SendState = ModbusMasterRequestState.None;
                            break;
                        default:
                            break;
                    }

                    //Suspend the thread for some time
                    Thread.Sleep(1);
                }

                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Modbus channel is closed for port " + _DestinationAddress);

            }
            catch (Exception ex)
            {

                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured while processing request in Run function", ex);
            }
            // Reached both on a normal stop and after an exception, so ReleaseChannel's wait can
            // end and the link gets closed.
            _IsRunning = false;
            Shutdown();
        }

        /// <summary>
        /// Builds the caller's response from the current frame. When the parser reached Ready, it
        /// copies the frame bytes from _FrameStart to the parse cursor into Response.Data,
        /// converting ASCII frames to RTU. Missing data or data shorter than 5 bytes is marked
        /// BadTimeout along with the retry count. The status then comes from _ErrorCode and the
        /// query is flagged complete; an exception is only logged.
        /// </summary>
        protected void Respond()
        {
            try
            {
                bool validFrame = true;
                AsyncQueryResult asyncQueryResult = CurrentRequest.AsyncResult as AsyncQueryResult;

                if (_FrameState == ModbusFrameState.Ready)
                {
                    // Example: a frame starting at 0 with the parse cursor at 8 gives length 8,
                    // and the RTU branch copies bytes 0 to 7.
                    int length = _ProcessCursorPosition - _FrameStart;
                    if (length < 5)
                    {
                        validFrame = false;
                        Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Could not read complete data...");
                    }

                    // The ASCII branch skips the first byte and passes length minus 5 to
                    // ConvertAsciiToRtu.
                    if (_TransmissionMode == ModbusTransmissionMode.Ascii)
                    {
                        asyncQueryResult.Response.Data = SOLRELIO.Modbus.ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, length - 5);
                    }
                    else
                    {
                        asyncQueryResult.Response.Data = new byte[length];
                        Array.Copy(_DataBuffer, _FrameStart, asyncQueryResult.Response.Data, 0, length);
                    }
                }

                // This check also covers replies that never reached Ready, such as when the
                // retries ran out.
                if (asyncQueryResult.Response.Data == null || asyncQueryResult.Response.Data.Length < 5)
                {
                    validFrame = false;
                    asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo(FDAStatusCodes.BadTimeout);
                    asyncQueryResult.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Modbus IO Operation : Number of retries " + asyncQueryResult.RetryCount.ToString();
                }
                SetIOBufferResponse(validFrame);
                // Whatever error code was set along the way (0, DeviceBusy, BadTimeout or
                // BadCommunicationError) becomes the response status.
                asyncQueryResult.Response.StatusCode = (StatusCode)_ErrorCode;
                asyncQueryResult.IsCompleted = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Clears the positions and zeroes the whole buffer, so each send parses from index 0 with
        /// no leftovers from the previous reply.
        /// </summary>
        protected void Reset()
        {
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0x00;
            }
        }


        /// <summary>
        /// Resets the parse state, encrypts the request bytes and writes them, logs the request to
        /// traffic, and then waits the request's Delay. A write exception is logged and rethrown to
        /// the Send handlers in Run.
        /// </summary>
        internal void Send()
        {
            try
            {
                Reset();
                _FrameState = ModbusFrameState.None;
                if (_Writer != null && CurrentRequest != null)
                { 
                    // CurrentRequest.Data is expected to be a byte array, and Encrypt_Packet
                    // receives it by ref before the write.
                    byte[] requestData = CurrentRequest.Data as byte[];
                    VAModbusBluetoothEncryption.Encrypt_Packet(ref requestData);
                    _Writer.Write(requestData, 0, requestData.Length);
                    
                    SetIOBufferRequest();
                    Thread.Sleep(CurrentRequest.Delay);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while writing to serial port ");
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while writing to serial port ", ex);
                throw;
            }
        }

        /// <summary>
        /// Records the bytes received in the current attempt as the response traffic, with a flag
        /// for whether the frame was valid, and then enqueues the traffic record.
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] response = null;
            // The RTU branch copies from index 0 up to the parse cursor, so bytes received but not
            // yet parsed are left out. Example: a cursor at 8 yields an 8-byte response.
            int requestedDataLength = _ProcessCursorPosition;
            if (_TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                response = SOLRELIO.Modbus.ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, requestedDataLength - 5);
            }
            else
            {
                response = new byte[requestedDataLength];
                Array.Copy(_DataBuffer, 0, response, 0, requestedDataLength);
            }

            // The three response fields are set together under _TrafficeQueueLock before the
            // record is enqueued.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = response;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// True when at least reqBytes received bytes lie beyond the parse cursor. Example:
        /// _CurrentPosition 8, _ProcessCursorPosition 6 and reqBytes 2 give 8 - 8 = 0, so true;
        /// reqBytes 3 gives -1, so false.
        /// </summary>
        protected bool HasRequiredData(int reqBytes)
        {
            if ((_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Performs one step of the response parser, with _FrameState naming the field to read
        /// next. After each field is consumed, the next state comes from _FrameEnum, which starts
        /// with the generic RTU start pattern and is replaced by a per-function-code sequence once
        /// the function code is read. NotEnoughData leaves the cursor unchanged, so the same field
        /// is tried again once more bytes arrive.
        /// </summary>
        private FrameProcessStatus ProcessIncomingData()
        {
            var currentState = _FrameState;
            switch (currentState)
            {
                case ModbusFrameState.None:
					// None only loads the start pattern and moves to its first state, without
					// consuming any data.
					_FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericRtuStartPattern);
					_FrameEnum.MoveNext();
					_FrameState = _FrameEnum.Current;
					return FrameProcessStatus.More;

                case ModbusFrameState.SlaveAddress:
					if (HasRequiredData(1))
					{
						// The slave address byte marks the frame start used by the CRC and by
						// Respond.
						_FrameStart = _ProcessCursorPosition;
						_ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
						_ProcessCursorPosition++;
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.FunctionCode:
					if (HasRequiredData(1))
					{
						byte FunctionCode = _DataBuffer[_ProcessCursorPosition];
						_ResponseFrame.FunctionCode = FunctionCode;
						_ProcessCursorPosition++;
						try
						{
							// Switches to the field sequence for this function code. An unknown
							// code makes GetEnumerator throw NotImplementedException, which ends
							// the parse as Error and so leads to a retry.
							_FrameEnum = ModbusFrameStateMap.GetEnumerator(FunctionCode);
						}
						catch (NotImplementedException nimpEx)
						{
							Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid modbus function code " + nimpEx);
							return FrameProcessStatus.Error;
						}
						// Single-write replies get a fixed DataCount of 2.
						if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister)
						{
							_ResponseFrame.DataCount = 2;
						}

						if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleRegister || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleRegister)
						{
							// For these error function codes, the exception code byte is peeked
							// without moving the cursor, and a busy device ends parsing at once.
							byte exceptionCode = _DataBuffer[_ProcessCursorPosition];
							if (exceptionCode == ModbusExceptions.SlaveDeviceBusy)
							{
								_ResponseFrame.ErrorCode = exceptionCode;
								return FrameProcessStatus.SlaveDeviceBusy;
							}
						}
						if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorReadHoldingRegisters)
						{
							// A read-holding-registers error carrying IllegelDataAddress stores
							// the exception code and returns IllegalDataAddress.
							byte exceptionCode = _DataBuffer[_ProcessCursorPosition];
							if (exceptionCode == ModbusExceptions.IllegelDataAddress)
							{
								_ResponseFrame.ErrorCode = exceptionCode;
								return FrameProcessStatus.IllegalDataAddress;
							}
						}
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Address:
					if (HasRequiredData(2))
					{
						// Reads a two-byte field through ConvertRtuToInt and casts it to short;
						// RegisterCount below does the same for Quantity.
						_ResponseFrame.Address = (short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
						_ProcessCursorPosition += 2;
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.RegisterCount:
					if (HasRequiredData(2))
					{
						_ResponseFrame.Quantity = (short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
						_ProcessCursorPosition += 2;
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Exception:
					if (HasRequiredData(1))
					{
						// Sets DataCount to 1 for the exception code byte and marks the frame as
						// an error frame, without moving the cursor itself.
						_ResponseFrame.DataCount = 1;
						_ResponseFrame.IsErrorFrame = true;
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.DataCount:
					if (!HasRequiredData(1))
						return FrameProcessStatus.NotEnoughData;
					break;

                case ModbusFrameState.ByteCount:
					if (HasRequiredData(1))
					{
						// Stores the byte count that the Data state then consumes. Example: a
						// count of 4 makes Data wait until 4 more bytes are buffered.
						_ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
						_ProcessCursorPosition += 1;
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Data:
					if (HasRequiredData(_ResponseFrame.DataCount))
					{
						// The data bytes are skipped here, not decoded; Respond later copies the
						// whole frame.
						_ProcessCursorPosition += (_ResponseFrame.DataCount);
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
					else
						return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.CheckByte:
					if (HasRequiredData(2))
					{
						// The CRC covers the bytes from _FrameStart up to, but not including, the
						// two check bytes. Example: with the frame at 0 and the cursor at 7, it is
						// computed over 7 bytes and compared with the value read from bytes 7 and
						// 8.
						int computedCrc = ModbusHelper.ModbusComputeRTUCRC(_DataBuffer, _FrameStart, (_ProcessCursorPosition - _FrameStart));
						_ResponseFrame.CheckSum = ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
						_ProcessCursorPosition += 2;

						//compare function code
						if ((CurrentRequest.Data as byte[])[1] != _ResponseFrame.FunctionCode)
						{
							// A reply whose function code differs from byte 1 of the request data
							// counts as Error and is retried, even if its CRC is correct.
							return FrameProcessStatus.Error;
						}

						if (computedCrc != _ResponseFrame.CheckSum)
						{
							// A CRC mismatch also sets the frame state to Error, so Respond will
							// not copy this frame.
							_FrameState = ModbusFrameState.Error;
							return FrameProcessStatus.Error;
						}
						// Ready is the state Respond checks before copying the frame into the
						// response.
						_FrameState = ModbusFrameState.Ready;
						return FrameProcessStatus.Completed;
					}
					else
						return FrameProcessStatus.NotEnoughData;
            }
            throw new Exception();
        }

        public override void ReleaseChannel(IDataSource dataSource)
        {
            // After the base release, the client is closed and cleared under its lock. The method
            // then blocks, polling every 10 ms, until IsRunning turns false; if _StopMaster is
            // already set, it clears _IsRunning itself so the wait can end.
            base.ReleaseChannel(dataSource);

            if (_Client != null)
            {
                lock (_Client)
                {
                    if (_Client != null)
                    {

                        _Client.Close();
                    }
                    _Client = null;
                }
            }

            if (_StopMaster)
            {
                _IsRunning = false;
            }

            while (IsRunning)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Close the Bluetooth connection on Shutdown
        /// </summary>
        public override void Shutdown()
        {
            // After a 100 ms wait, closes the stream, its reader and writer aliases and the
            // client, and finally sets _StopMaster so Run leaves its loop on the next check. Run
            // also calls this method when it exits, so it can run more than once.
            Thread.Sleep(100);

            if (_Stream != null)
            {
                _Stream.Close();
            }

            if (_Reader != null)
            {
                _Reader?.Close();
                _Reader?.Dispose();
                _Reader = null;
            }

            if (_Writer != null)
            {
                _Writer?.Close();
                _Writer?.Dispose();
                _Writer = null;
            }

            if(_Client != null)
            {
                lock (_Client)
                {
                    // The client is closed only while it is connected, but the reference is
                    // cleared either way.
                    if(_Client != null && _Client.Connected)
                    {
                        _Client?.Close();
                        _Client?.Dispose();
                    }                   
                    _Client = null;
                }
            }
            // Setting _StopMaster last is what makes Run exit its loop.
            _StopMaster = true;

        }

        protected override bool IsValidRequest(IChannelQuery query)
        {
            // Every query is accepted as valid by this channel.
            return true;
        }

        protected override void Dispose(bool isDisposable)
        {
            // With true, disposes the stream objects and closes the client. In both cases it then
            // removes the pairing for the destination address parsed as hexadecimal before the
            // base disposal, which needs _DestinationAddress set by Initialize, since Int64.Parse
            // throws on null.
            if (isDisposable)
            {
                if (_Reader != null)
                {
                    _Reader?.Dispose();
                    _Reader = null;
                }
                if (_Writer != null)
                {
                    _Writer?.Dispose();
                    _Writer = null;
                }
                if (_Stream != null)
                {
                    _Stream?.Dispose();
                    _Stream = null;
                }

                if (_Client != null)
                {
                    _Client?.Close();
                    _Client = null;
                }
            }
            BluetoothSecurity.RemoveDevice(new BluetoothAddress(Int64.Parse(this._DestinationAddress, System.Globalization.NumberStyles.HexNumber)));
            base.Dispose(isDisposable);
        }        

    }

}
