/*
 * Runs a request and response exchange with one remote Bluetooth device over the serial-port
 * service. Initialize reads the device name, the address and the DELAY timeout. Connect pairs the
 * device if it has to, waits up to about 20 seconds for the connection, opens one stream for both
 * reading and writing, and calls Startup only when that succeeds. Run is a polling state machine:
 * it takes queued requests, writes each one through Send, and rebuilds the reply in _DataBuffer
 * with two cursors, using ProcessFWIncomingData when the first received byte is 0xA5 and
 * ProcessIncomingData otherwise. Timeouts, CRC failures and error frames are retried up to the
 * request's retry count, and then Respond completes the request's AsyncQueryResult and records the
 * traffic. Shutdown, ReleaseChannel and Dispose close the stream and the client, and _Client also
 * serves as the lock around reads and closing.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;
using System.IO.Ports;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;
using SOLRELIO.Common;
using System.IO;
using SOLRELIO.Util;
using System.Diagnostics;
using System.Reflection;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Handles one request at a time: Run carries a single CurrentRequest through every state, and
    /// all the buffer, cursor and frame fields below describe the reply to that one request.
    /// </summary>
    public class RTSACPBluetoothChannelMaster : ChannelBase
    {
        #region Pointers

        /// <summary>
        /// Created by Connect and also used as the lock object for reads in Run and for closing in
        /// ReleaseChannel and Shutdown; it is set to null after closing.
        /// </summary>
        protected BluetoothClient _Client = null;
        /// <summary>
        /// Set in Connect to the same object as _Stream and _Writer, so closing any of the three
        /// closes the one connection stream.
        /// </summary>
        protected Stream _Reader;
        protected Stream _Writer;
        protected BluetoothComponent _LocalComponent;
        protected Stream _Stream;
        protected string _DestinationName;
        protected string _DestinationAddress;
        /// <summary>
        /// Not read or written by any method here.
        /// </summary>
        protected ushort _Identifier = 0;
        /// <summary>
        /// Written by the BeginConnect callback and polled by Connect; Connect resets it to false
        /// before each attempt.
        /// </summary>
        private bool _isDeviceConnected = false;

        /// <summary>
        /// Current step of Run's state machine; None means idle, and Completed means Respond has
        /// yet to run for CurrentRequest.
        /// </summary>
        protected RTSACPRequestState _SendState = RTSACPRequestState.None;
        /// <summary>
        /// Started in the Send state with _TimeoutPeriod and checked in the Receive state; once it
        /// expires the request goes to Retry.
        /// </summary>
        protected HiPerfTimer _Timer = new HiPerfTimer();
        /// <summary>
        /// Milliseconds, replaced by the DELAY property in Initialize, and used both as the stream
        /// read and write timeout and as the receive window for each attempt.
        /// </summary>
        protected int _TimeoutPeriod = 2000;

        //Defines a rolling buffer for frame processing.
        protected byte[] _DataBuffer = new byte[MaxBuffSize];

        //defines a cursor that points to the start of a frame
        protected int _FrameStart = 0;
        /// <summary>
        /// End of the bytes received so far; each Read writes at this index and advances it, so the
        /// parsers may only look at bytes below it.
        /// </summary>
        protected int _CurrentPosition = 0;

        //Defines a cursor that helps to process incoming data
        protected int _ProcessCursorPosition = 0;

        //Defines the state of the frame at any given time
        protected RTSACPFrameState _FrameState = RTSACPFrameState.SlaveAddress;
        /// <summary>
        /// Result code of the current request, cleared when a request starts and on each retry, set
        /// to BadCommunicationError on send or read failures and to BadTimeout when retries run
        /// out; Respond copies it into the response status.
        /// </summary>
        protected uint _ErrorCode = 0;

        /// <summary>
        /// Replaced with a new frame on every send attempt, and filled field by field by the
        /// parsers as the reply arrives.
        /// </summary>
        protected RTSACPFrame _ResponseFrame = null;

        /// <summary>
        /// Holds the message of the last exception caught in Connect; being a field, it keeps that
        /// text across calls.
        /// </summary>
        private string _ExceptionMessage = string.Empty;


        #endregion

        #region constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPBluetoothChannelMaster" /> class.
        /// </summary>
        public RTSACPBluetoothChannelMaster() : base()
        {
        }

        ///  <summary>
        ///  Initializes a new instance of the <see cref="RTSACPBluetoothChannelMaster" /> class.
        ///  </summary>
        ///  <param name="connectionProperties"> </param>
        public RTSACPBluetoothChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }


        #endregion

        /// <summary>
        /// The static initializer runs before any instance exists, so _DataBuffer above always gets
        /// this size even though it is declared earlier in the text.
        /// </summary>
        static protected readonly int MaxBuffSize = 10024;

        #region ChannelBase overrides

        /// <summary>
        /// Intializes the Master basde on the properties passed. It Stores the
        /// settings related to the port communication
        /// </summary>
        /// <param name="connectionProperties"></param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // Called first so that _ConnectionProperties is available to the reads below.
            base.Initialize(connectionProperties);

            // Settings are read only while no destination name is set, so calling Initialize again
            // after a successful read keeps the first name, address and timeout.
            if (string.IsNullOrEmpty(_DestinationName))
            {
                Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
                Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

                // The name and the address are taken only when both keys exist; if either is
                // missing they stay empty, and Pairing will then fail to match or to parse the
                // address.
                if (connectionProperties != null && connectionProperties.ContainsKey("BT_DEST_DEVICE_NAME") && connectionProperties.ContainsKey("BT_DEST_DEVICE_ADDRESS"))
                {
                    Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", "BT_DEST_DEVICE_NAME", "BT_DEST_DEVICE_ADDRESS");
                    _DestinationName = this._ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_NAME");
                    _DestinationAddress = this._ConnectionProperties.GetFailSafeString("BT_DEST_DEVICE_ADDRESS");
                }
                // Read whenever the name is still empty, even if the two device keys are absent.
                _TimeoutPeriod = this._ConnectionProperties.GetAsInteger("DELAY");

            }
        }

        /// <summary>
        /// Unused port connects to port and starts the  worker thread.
        /// </summary>
        /// <param name="diagnosticInfo"> The diagnostic info. </param>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // error and diagnosticInfo start as failure values; only the path where the stream is
            // opened sets Good, and the finally block reports every other outcome.
            string error = string.Empty;
            diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

            try
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "32");

                // A fresh client is created for every Connect call; Pairing uses it for device
                // discovery before it connects.
                _Client = new BluetoothClient();
                BluetoothDeviceInfo pairedDevice = Pairing();
                Thread.Sleep(1000);
                _isDeviceConnected = false;
                // Connection is tried only for a device that Pairing found or paired and that
                // reports Authenticated; a null device or an unauthenticated one goes to the
                // pairing-failed branch.
                if (pairedDevice != null && pairedDevice.Authenticated)
                {
                    DateTime timeOutCheck = DateTime.Now;
                    // Authentication is switched off on the client for this connect, because the
                    // device has already been checked as Authenticated above.
                    _Client.Authenticate = false;
                    Thread.Sleep(1000);
                    // The connect runs asynchronously; BTDeviceConnected sets _isDeviceConnected
                    // when the operation completes, and the loop below polls that flag.
                    _Client.BeginConnect(pairedDevice.DeviceAddress, BluetoothService.SerialPort, new AsyncCallback(BTDeviceConnected), pairedDevice);
                    // The flag is checked after each one-second sleep, so the loop gives up on the
                    // first check where at least 20 seconds have passed, roughly 20 to 21 seconds
                    // after start.
                    while (!_isDeviceConnected)
                    {
                        Thread.Sleep(1000);
                        double diff = DateTime.Now.Subtract(timeOutCheck).TotalSeconds;
                        if (diff >= 20)
                        {
                            diagnosticInfo.StatusCode = StatusCode.Bad;
                            break;
                        }
                    }
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "33");
                    // Both tests are needed because the callback marks completion, not success; a
                    // connect that fails still completes but leaves _Client.Connected false.
                    if (_isDeviceConnected && _Client.Connected)
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Device connected...");
                        Thread.Sleep(2000);

                        _LocalComponent = new BluetoothComponent(_Client);
                        // One network stream serves as reader and writer, so both timeouts below
                        // are set on the same object.
                        _Stream = _Client.GetStream();
                        _Reader = _Stream;
                        // For example, DELAY 2000 means a read or a write blocks for at most two
                        // seconds before the stream throws, and that exception is caught in Run.
                        _Reader.ReadTimeout = _TimeoutPeriod;
                        _Writer = _Stream;
                        _Writer.WriteTimeout = _TimeoutPeriod;
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "34");

                        diagnosticInfo.StatusCode = StatusCode.Good;
                    }
                    else
                    {
                        // Reached when the 20-second window ran out or the callback fired without
                        // a live connection.
                        diagnosticInfo.StatusCode = (StatusCode)FDAStatusCodes.BadCommunicationError;
                        error = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _DestinationName, _DestinationAddress);
                    }
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "35");
                }
                else
                {
                    diagnosticInfo.StatusCode = (StatusCode)FDAStatusCodes.BadCommunicationError;
                    error = string.Format("Unable to establish a connection because the device pairing failed. {0} : {1} ", _DestinationName, _DestinationAddress);
                }

            }
            catch (ArgumentNullException exe)
            {
                diagnosticInfo.StatusCode = StatusCode.Bad;
                error = string.Format("The Name parameter is null.");
                _ExceptionMessage = exe.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", exe.Message);
            }
            catch (ArgumentOutOfRangeException exe)
            {
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                error = string.Format("The Name {0} and LocalAddress {1} parameter is not in range.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = exe.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", exe.Message);
            }
            catch (SocketException exe)
            {
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                error = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _DestinationName, _DestinationAddress);
                _ExceptionMessage = exe.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", exe.Message);
            }
            catch (Exception exe)
            {
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                error = string.Format("Error occurred while connecting to Name {0} and LocalAddress {1}.", _DestinationName, _DestinationAddress);
                _ExceptionMessage = exe.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", exe.Message);
            }
            finally
            {
                // Runs on every path; on failure it fills AdditionalInfo, PropertyString and Data
                // from error, the connection properties and _ExceptionMessage.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo.AdditionalInfo = error;
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                    Log.Error("Error Message:" + error.ToString() + "Exception :" + _ExceptionMessage);
                }
                else
                {
                    //kept the sleep to sync with the 8505 command execution time.
                    Thread.Sleep(100);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "StartupStarted1");
                    // Startup is called only after a good connection, so a failed Connect never
                    // starts the channel.
                    Startup();
                }
                Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "StartupEnd2");

            }
            // Returns the same code that was placed in diagnosticInfo, so callers may check either
            // one.
            return diagnosticInfo.StatusCode;
        }
        /// <summary>
        /// Runs on the thread the Bluetooth library picks for the completion; its only effect is to
        /// set the flag that Connect polls.
        /// </summary>
        private void BTDeviceConnected(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                _isDeviceConnected = true;
            }
        }
        /// <summary>
        /// Returns the remembered device whose address text and name both match the settings; if
        /// none matches or the match is not authenticated, it sends a pair request and, on success,
        /// builds a device object from the address, otherwise it returns what it found, which can
        /// be null.
        /// </summary>
        private BluetoothDeviceInfo Pairing()
        {
            Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "37");
            BluetoothDeviceInfo bluetoothDevices = null;
            // Asks for at most 255 devices and selects only remembered ones, so a device the
            // system has never stored is found only through the PairRequest path below.
            BluetoothDeviceInfo[] devices = _Client.DiscoverDevices(255/*max device size*/, authenticated: false, remembered: true, unknown: false, discoverableOnly: false);
            Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "38");
            // The whole list is scanned, so when more than one entry matches, the last match is
            // the one returned.
            for (int i = 0; i < devices.Length; ++i)
            {
                // Compares the address as text, so _DestinationAddress must be in the same text
                // form that DeviceAddress.ToString produces.
                if (devices[i].DeviceAddress.ToString() == _DestinationAddress && devices[i].DeviceName == _DestinationName)
                {
                    bluetoothDevices = devices[i];
                    if (bluetoothDevices != null)
                    {
                        // Refresh updates the cached details of the device, including the
                        // Authenticated flag tested below and in Connect.
                        bluetoothDevices.Refresh();
                    }
                }
            }
            Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "39");
            if (bluetoothDevices == null || (bluetoothDevices != null && !bluetoothDevices.Authenticated))
            {
                // The address is parsed as a hexadecimal number, so it must contain only hex
                // digits; any other text throws, and Connect's general handler catches that
                // exception. The PIN argument is null.
                bool IsPaired = BluetoothSecurity.PairRequest(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)), null);
                if (IsPaired)
                {
                    // A new device object is built from the address so that Connect can read its
                    // Authenticated state after pairing.
                    bluetoothDevices = new BluetoothDeviceInfo(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)));
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "40");
                }
                else
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Pairing failed");
                }
            }
            Log.Debug(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "41");
            // Connect treats a null result or an unauthenticated result as a failed pairing.
            return bluetoothDevices;
        }

        /// <summary>
        /// The worker thread that manages the data send and receive functionality.
        /// </summary>
        protected override void Run()
        {
            int totalIterations = 0;
            int numIterations = 0;

            try
            {
                // ReleaseChannel waits on this flag, and it is cleared only after the loop exits.
                _IsRunning = true;
                FrameProcessStatus frameState = FrameProcessStatus.None;
                while (!_StopMaster)
                {

                    // Each pass of the loop handles one state and then sleeps
                    // THREAD_SLEEP_INTERVAL; the normal path is None, Ready, Send, Receive
                    // (repeated), Completed, with Retry looping back to Send.
                    switch (_SendState)
                    {
                        case RTSACPRequestState.None:
                            // This only detects queued work; the request is taken from the queue
                            // in the Ready state.
                            if (_RequestQueue.Count > 0)
                            {
                                totalIterations++;
                                _SendState = RTSACPRequestState.Ready;
                                _ErrorCode = 0;
                            }
                            else
                            {
                                // When the queue is empty, the loop sleeps five intervals here
                                // plus one at the bottom of the loop.
                                Thread.Sleep((int)RTSCommConstant.THREAD_SLEEP_INTERVAL * 5);
                            }
                            break;

                        case RTSACPRequestState.Ready:
                            numIterations++;
                            // If GetNextRequest yields null, the state returns to None and
                            // continue skips the bottom sleep.
                            CurrentRequest = GetNextRequest();
                            if (CurrentRequest == null)
                            {
                                _SendState = RTSACPRequestState.None;
                                continue;
                            }
                            _SendState = RTSACPRequestState.Send;
                            break;

                        case RTSACPRequestState.Send:
                            try
                            {
                                // Reset the current traffic data structure
                                _CurrTrafficData = new IOBuffer();

                                // Send resets the buffer and the frame state, writes the request
                                // and sleeps for the request's Delay, so the receive timer below
                                // starts only after that delay.
                                Send();
                                _ResponseFrame = new RTSACPFrame();
                                _Timer.Start(_TimeoutPeriod);
                                _SendState = RTSACPRequestState.Receive;
                            }
                            catch (Win32Exception)
                            {
                                // Both handlers do the same thing. The DiagnosticInfo is built
                                // from _ErrorCode as it stands before BadCommunicationError is
                                // assigned, and the request then goes straight to Completed
                                // without any retry.
                                AsyncQueryResult asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;

                                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);

                                asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to Bluetooth port";

                                _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                _SendState = RTSACPRequestState.Completed;
                            }
                            catch (Exception)
                            {
                                AsyncQueryResult asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to Bluetooth port";

                                _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                _SendState = RTSACPRequestState.Completed;
                            }

                            break;

                        case RTSACPRequestState.Receive:
                            if (!_Timer.IsExpired)
                            {
                                try
                                {
                                    // Holding the client lock keeps ReleaseChannel and Shutdown
                                    // from closing the client while a read is in progress.
                                    lock (_Client)
                                    {
                                        if (_Reader != null)
                                        {

                                            // The read count is capped by the bytes waiting and by
                                            // the room left; with 50 bytes waiting and
                                            // _CurrentPosition at 10000 it reads at most min(50,
                                            // 24) = 24. When nothing is waiting, the count is 0
                                            // and Read returns 0.
                                            int readCount = _Reader.Read(_DataBuffer, _CurrentPosition, Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition));
                                            _CurrentPosition += readCount;

                                            /*
                                             *  Keep processing till the complete frame is received (i.e, state is none)
                                             * or the frame is invalid (i.e, state is exception.) or not enough data
                                             * available toprocess.
                                             * */
                                            do
                                            {
                                                // Send zeroes the buffer, so byte 0 reads as 0 until
                                                // the first reply byte arrives. The test is repeated
                                                // on every pass, and both parsers share _FrameState
                                                // and the cursors.
                                                if (_DataBuffer != null && _DataBuffer.Length > 0 && _DataBuffer[0] == 0xA5)
                                                {
                                                    frameState = ProcessFWIncomingData();
                                                }
                                                else
                                                    frameState = ProcessIncomingData();

                                                // When the parser runs short of bytes, it waits 100
                                                // ms and pulls any new bytes. If none are waiting or
                                                // the buffer is full, the inner loop ends with the
                                                // state still Receive, and the next Run pass reads
                                                // again until the timer expires.
                                                if (frameState == FrameProcessStatus.NotEnoughData)
                                                {
                                                    Thread.Sleep(100);
                                                    if (_Client.Available > 0 && _CurrentPosition < _DataBuffer.Length)
                                                    {
                                                        readCount = _Reader.Read(_DataBuffer, _CurrentPosition, Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition));
                                                        _CurrentPosition += readCount;
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            } while (frameState != FrameProcessStatus.Error && frameState != FrameProcessStatus.Completed);

                                            //Done with receiving the complete frame.
                                            if (frameState == FrameProcessStatus.Completed)
                                            {
                                                _SendState = RTSACPRequestState.Completed;
                                            }
                                            //Connection is busy or Checksum error is received.
                                            if (frameState == FrameProcessStatus.Error)
                                            {
                                                _SendState = RTSACPRequestState.Retry;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exe)
                                {
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Error while reading from Bluetooth  port " + exe.Message);
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = RTSACPRequestState.Completed;
                                }

                            }
                            else
                            {
                                //timed out retry the operation;
                                _SendState = RTSACPRequestState.Retry;
                            }
                            break;

                        case RTSACPRequestState.Retry:
                            // Retries are counted per request. With NumberOfRetry 2, failures move
                            // RetryCount from 0 to 1 and then from 1 to 2, and the third failure
                            // finds 2 < 2 false and ends with BadTimeout, so the request is sent
                            // three times in total.
                            AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;
                            if (result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                // Records whatever bytes this failed attempt received as an
                                // invalid response before the next Send clears the buffer.
                                SetIOBufferResponse(false);
                                result.RetryCount++;
                                _ErrorCode = 0;
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _SendState = RTSACPRequestState.Send;
                            }
                            else
                            {
                                // Running out of retries always gives BadTimeout, even when the
                                // last failure was a CRC mismatch or an error frame.
                                _SendState = RTSACPRequestState.Completed;
                                _ErrorCode = FDAStatusCodes.BadTimeout;
                                result.IsCompleted = true;
                            }
                            break;

                        case RTSACPRequestState.Completed:
                            // Respond reads the frame state and the cursors that the last attempt
                            // left, so it has to run before the next Send resets them.
                            Respond();
                            _SendState = RTSACPRequestState.None;
                            break;
                    }
                    Thread.Sleep((int)RTSCommConstant.THREAD_SLEEP_INTERVAL);
                }

                Log.Info(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "RTSACP Bluetooth protocol channel is closed for port " + _DestinationAddress);
            }
            catch (Exception exe)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Exception captured while processing request in Run function", exe);
            }

            // Reached when _StopMaster ends the loop or when an exception escapes it; both paths
            // close the channel through Shutdown.
            _IsRunning = false;
            Shutdown();
        }
        #region Task Methods

        /// <summary>
        /// Uesd to ssignal the waiting thread that the reply has been received 
        /// from the slave
        /// </summary>
        protected void Respond()
        {
            try
            {
                bool isOperationValid = true;
                AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;

                // Ready is set only after a CRC-verified frame that is not an error frame, so
                // failed or exhausted attempts copy nothing here.
                if (_FrameState == RTSACPFrameState.Ready)
                {
                    // The copied span runs from the frame start to just after the CRC; a frame
                    // that starts at 0 and ends with the cursor at 14 yields 14 bytes.
                    int len = _ProcessCursorPosition - _FrameStart;

                    result.Response.Data = new byte[len];

                    Array.Copy(_DataBuffer, _FrameStart, result.Response.Data, 0, len);
                }

                if (result.Response.Data == null)
                {
                    isOperationValid = false;
                    result.Response.DiagnosticInfo = new DiagnosticInfo(FDAStatusCodes.BadTimeout);
                    result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform RTSACP IO Operation.";
                }

                SetIOBufferResponse(isOperationValid);

                // The status is 0 after a clean reply, BadCommunicationError after a send or read
                // failure, and BadTimeout after the retries ran out.
                result.Response.StatusCode = (StatusCode)_ErrorCode;
                result.IsCompleted = true;
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Exception raised:" + e.Message, e);
            }

        }

        /// <summary>
        /// Sends the data on the bluetooth channel
        /// </summary>
        internal void Send()
        {
            try
            {
                // Clearing the buffer and the cursors before writing keeps bytes from an earlier
                // reply from being parsed as this one, and it also makes byte 0 read as zero for
                // the parser choice in Run.
                Reset();
                //Reset the frame state.
                _FrameState = RTSACPFrameState.SlaveAddress;


                // If the writer or the request is missing, only an error is logged and no
                // exception is raised; Run still moves to Receive and the attempt ends by timing
                // out.
                if (_Writer != null && CurrentRequest != null)
                {
                    var data = CurrentRequest.Data as byte[];
                    _Writer.Write(data, 0, data.Length);
                    // Records the request in the traffic data for this attempt.
                    SetIOBufferRequest();

                    Thread.Sleep(CurrentRequest.Delay);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Error while writing to Bluetooth port ");
                }
            }
            catch (Exception exe)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", "Error while writing to Bluetooth port ", exe);
                // Rethrown so that Run's Send state can fail the request with
                // BadCommunicationError.
                throw;
            }
        }

        /// <summary>
        /// Raises the communication event
        /// </summary>
        /// <param name="isValid"></param>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] response = null;
            int len = _ProcessCursorPosition - _FrameStart;
            response = new byte[len];
            Array.Copy(_DataBuffer, _FrameStart, response, 0, len);
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = response;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Processes the incoming data.
        /// </summary>
        /// <returns><see cref="FrameProcessStatus" /></returns>
        protected FrameProcessStatus ProcessIncomingData()
        {
            switch (_FrameState)
            {
                case RTSACPFrameState.SlaveAddress:
                    if (HasRequiredData(1))
                    {
                        // The frame start is fixed at the address byte; Respond and
                        // SetIOBufferResponse copy from here.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.Address = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = RTSACPFrameState.Function;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case RTSACPFrameState.Function:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.Function = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        // A function byte is an exception reply when every bit of
                        // ExceptionErrorCode is set in it.
                        if ((_ResponseFrame.Function & RTSCommErrorCode.ExceptionErrorCode) == RTSCommErrorCode.ExceptionErrorCode)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodInfo.GetCurrentMethod().DeclaringType.Name}.{MethodInfo.GetCurrentMethod().Name}", " .Frame: " + BitConverter.ToString(_DataBuffer));
                            _FrameState = RTSACPFrameState.Exception;

                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.DataLength;
                            return FrameProcessStatus.More;
                        }

                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                // Waits for at least one byte past the function but does not move the cursor. It
                // marks the frame as an error frame, then goes straight to the CRC for the listed
                // functions and to the length field for all others.
                case RTSACPFrameState.Exception:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        if (_ResponseFrame.Function == RTSCommErrorCode.ErrorSetCurrentUserLevel ||
                           _ResponseFrame.Function == RTSCommErrorCode.ErrorResetMCU || _ResponseFrame.Function == RTSCommErrorCode.ErrorInitializeEncryption ||
                           _ResponseFrame.Function == RTSCommErrorCode.ErrorChangePassword)
                        {
                            _FrameState = RTSACPFrameState.FrameCRC;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.DataLength;
                        }

                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.DataLength:
                    if (HasRequiredData(2))
                    {
                        // The two bytes are converted by RTSACPHelper.ConvertRtuToInt and kept as
                        // an unsigned 16-bit value.
                        ushort len = (ushort)RTSACPHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        // Bit 15 is a flag and is cleared from the count; 0x8003, for example,
                        // becomes a length of 3.
                        int errorVal = (int)(len >> 15);//if is error frame then set to i otherwise set 0
                        if (errorVal == 1)
                        {
                            len &= 0x7FFF;
                        }
                        _ResponseFrame.DataLength = len;
                        _ProcessCursorPosition += 2;

                        // For the reset function, or for a length above 1036, no payload is
                        // skipped and the next four bytes are taken as the CRC.
                        if (_ResponseFrame.Function == (byte)RTSCommand.ECMD_RESET_MCU)
                            _FrameState = RTSACPFrameState.FrameCRC;
                        else if (_ResponseFrame.DataLength > 1036)
                            _FrameState = RTSACPFrameState.FrameCRC;
                        else
                            _FrameState = RTSACPFrameState.Data;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.Data:
                    // Needs only one byte, because it just moves the cursor past the payload; the
                    // FrameCRC state then waits until the whole frame, CRC included, has arrived.
                    if (HasRequiredData(1))
                    {
                        // The byte count is computed in long so that length times 2 cannot
                        // overflow. A length of 3 moves the cursor from 4 to 10, and the CRC then
                        // takes bytes 10 to 13.
                        if (!CanAdvanceCursor((long)_ResponseFrame.DataLength * 2))
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        _ProcessCursorPosition += (_ResponseFrame.DataLength * 2);
                        _FrameState = RTSACPFrameState.FrameCRC;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.FrameCRC:
                    // With the cursor at 10, this waits for _CurrentPosition to reach 14, then
                    // checks the CRC over bytes 0 to 13. That range starts at index 0, which is
                    // also where Send placed the frame start.
                    if (HasRequiredData(4))
                    {
                        Byte[] crcArrayValue = new byte[_ProcessCursorPosition + 4];
                        Array.Copy(_DataBuffer, 0, crcArrayValue, 0, _ProcessCursorPosition + 4);
                        _ProcessCursorPosition += 4;
                        var verified = RTSACPHelper.VerifyCRC(crcArrayValue);

                        if (verified)
                        {
                            // Once the CRC is verified, the checksum of the full frame is stored
                            // on the response frame.
                            uint crcValue = RTSACPHelper.ComputeSTM32ChecksumFullFrame(crcArrayValue, 0xFFFFFFFF, 0x04C11DB7);
                            _ResponseFrame.FrameCRC = crcValue;

                            // An error frame that passes its CRC still returns Error, so Run
                            // retries the request.
                            if (_ResponseFrame.IsErrorFrame == true)
                            {
                                _FrameState = RTSACPFrameState.Error;
                                return FrameProcessStatus.Error;
                            }
                            _FrameState = RTSACPFrameState.Ready;
                            return FrameProcessStatus.Completed;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
            }
            // States without a case, such as Ready or Error, throw here; in Run, the Receive
            // handler catches this and fails the request with BadCommunicationError.
            throw new Exception();
        }

        /// <summary>
        /// Parses the other reply layout, chosen when byte 0 is 0xA5: address (1 byte), length (2),
        /// function (1), then enough bytes to reach DataLength - 5 past the function, then CRC (4).
        /// The return values and the final CRC checks match ProcessIncomingData.
        /// </summary>
        protected FrameProcessStatus ProcessFWIncomingData()
        {
            switch (_FrameState)
            {
                case RTSACPFrameState.SlaveAddress:
                    if (HasRequiredData(1))
                    {
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.Address = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = RTSACPFrameState.DataLength;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case RTSACPFrameState.DataLength:
                    if (HasRequiredData(2))
                    {
                        // Unlike the other layout, bit 15 is not masked here, so the full 16-bit
                        // value is kept.
                        ushort len = (ushort)RTSACPHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ResponseFrame.DataLength = len;
                        _ProcessCursorPosition += 2;
                        _FrameState = RTSACPFrameState.Function;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case RTSACPFrameState.Function:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.Function = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        // The function byte must equal FWExceptionErrorCode exactly, unlike the
                        // bitmask test in ProcessIncomingData.
                        if (_ResponseFrame.Function == RTSCommErrorCode.FWExceptionErrorCode)
                        {
                            _FrameState = RTSACPFrameState.Exception;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.Data;
                            return FrameProcessStatus.More;
                        }

                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                // Like the other parser, this waits for one more byte without consuming it and
                // marks the frame as an error frame.
                case RTSACPFrameState.Exception:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        if (_ResponseFrame.Function == RTSCommErrorCode.ErrorResetMCU)
                        {
                            _FrameState = RTSACPFrameState.FrameCRC;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.Data;
                        }

                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.Data:
                    if (HasRequiredData(1))
                    {
                        //Received variable data length position.
                        if (!CanAdvanceCursor((long)_ResponseFrame.DataLength - 5))
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        _ProcessCursorPosition += (_ResponseFrame.DataLength - 5);
                        _FrameState = RTSACPFrameState.FrameCRC;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.FrameCRC:
                    if (HasRequiredData(4))
                    {
                        // Checks the CRC over every byte from index 0 through the four CRC bytes,
                        // in the same way as in ProcessIncomingData.
                        Byte[] crcArrayValue = new byte[_ProcessCursorPosition + 4];
                        Array.Copy(_DataBuffer, 0, crcArrayValue, 0, _ProcessCursorPosition + 4);
                        _ProcessCursorPosition += 4;
                        var verified = RTSACPHelper.VerifyCRC(crcArrayValue);

                        if (verified)
                        {
                            uint crcValue = RTSACPHelper.ComputeSTM32ChecksumFullFrame(crcArrayValue, 0xFFFFFFFF, 0x04C11DB7);
                            _ResponseFrame.FrameCRC = crcValue;

                            if (_ResponseFrame.IsErrorFrame == true)
                            {
                                _FrameState = RTSACPFrameState.Error;
                                return FrameProcessStatus.Error;
                            }
                            _FrameState = RTSACPFrameState.Ready;
                            return FrameProcessStatus.Completed;
                        }
                        else
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
            }
            // Reached only for states without a case; Run's Receive handler catches the exception.
            throw new Exception();
        }

        /// <summary>
        /// Releases the channel.
        /// </summary>
        /// <param name="dataSource">The current data source.</param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            base.ReleaseChannel(dataSource);
            if (_Client != null)
            {
                lock (_Client)
                {
                    if (_Client != null) _Client.Close();
                    _Client = null;
                }
            }

            // When a stop has already been requested, the running flag is cleared here so the wait
            // below ends at once.
            if (_StopMaster)
                _IsRunning = false;

            while (IsRunning)
            {
                Thread.Sleep(10);
            }

        }
        /// <summary>
        /// Closes the serial port and shuts down the thread
        /// </summary>
        public override void Shutdown()
        {

            try
            {
                Thread.Sleep(100);
                if (_Stream != null)
                {
                    // _Reader and _Writer refer to this same stream, so the closes and disposes
                    // below repeat on one object; repeated Close and Dispose calls on a stream do
                    // not throw.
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



                if (_Client != null)
                {
                    // The client is closed only while connected, but it is disposed and cleared in
                    // every case.
                    lock (_Client)
                    {
                        if (_Client != null)
                        {
                            if (_Client.Connected) _Client?.Close();
                            _Client?.Dispose();
                        }
                        _Client = null;

                    }

                }
                // Run checks this flag at the top of each loop pass.
                _StopMaster = true;


            }
            catch (Exception exe)
            {
                // Exceptions are logged and not rethrown, so callers cannot tell from this call
                // whether the shutdown finished.
                Log.Info("Exception in RTS ACP Bluetooth Channel ~ Shutdown(). With Exception Message - " + exe.Message);
            }



        }

        /// <summary>
        /// Returns a value indicating whether the data request passed is a valid request
        /// </summary>
        /// <param name="query"><see cref="IChannelQuery" />the data request to be validated.</param>
        /// <returns>
        /// 	<c>true</c> if valid; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            var data = query.Data as byte[];

            if (data == null || data.Length < 4)
                return false;

            return RTSACPHelper.VerifyCRC(data);
        }

        /// <summary>
        /// Checks for the presence of the required number of bytes in the buffer.
        /// </summary>
        /// <param name="reqBytes">The required bytes.</param>
        /// <returns></returns>
        protected bool HasRequiredData(int reqBytes)
        {
            return (_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0 ? true : false;
        }

        /// <summary>
        /// Checks that moving the process cursor by the given count keeps the frame and its CRC inside the buffer.
        /// </summary>
        private bool CanAdvanceCursor(long count)
        {
            long next = _ProcessCursorPosition + count;
            return next >= _FrameStart && next + 4 <= _DataBuffer.Length;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        protected void Reset()
        {
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0;
            }
        }



        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="isDisposable"><c>true</c> to release managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool isDisposable)
        {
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
                // Parses _DestinationAddress as hexadecimal; if the address is null or contains
                // anything other than hex digits, long.Parse throws here and base.Dispose is not
                // reached.
                BluetoothSecurity.RemoveDevice(new BluetoothAddress(long.Parse(_DestinationAddress, System.Globalization.NumberStyles.HexNumber)));
                if (_Client != null)
                {
                    _Client?.Close();
                    _Client = null;
                }
            }
            // Runs for both values of isDisposable after the members above have been released.
            base.Dispose(isDisposable);
        }

        #endregion

        #endregion
    }
}
