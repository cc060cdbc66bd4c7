/*
 * Runs a Modbus TCP master over a single TcpClient connection. Initialize reads the host, port and
 * timeout from the connection properties. Connect opens the socket, wraps its stream in a
 * BinaryReader and BinaryWriter, and then calls Startup. Run is a polling state machine that moves
 * each queued request through None, Ready, Send, Receive, Retry and Completed. Along the way it
 * shares the base class's receive buffer, cursor positions and frame state with Send,
 * ProcessIncomingData, Respond and SetIOBufferResponse. PreProcessRequest rewrites a query's bytes
 * into MBAP form, and Shutdown or Dispose close the socket and its streams.
 */
namespace SOLRELIO.Modbus
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.IO;
    using System.Net.Sockets;
    using SOLRELIO.Network;
    using SOLRELIO.Common;
    using SOLRELIO.Util;

    /// <summary>
    /// ModbusTCPChannel Signal Channel Manager
    /// Provides Signal Channel for all the Modbus TCP Devices.
    /// </summary>
    public class ModbusTCPChannelMaster : ModbusChannelBase, IChannel
    {
        #region Instance Private Data Members

        /// <summary>
        /// Status code value for a good operation
        /// </summary>
        private const uint GoodStatus = 0;

        /// <summary>
        /// Status code value for a failed communication
        /// </summary>
        private const uint BadCommunicationStatus = 0x80050000;

        /// <summary>
        /// Status code value for a timed out operation
        /// </summary>
        private const uint TimeoutStatus = 0x800A0000;

        /// <summary>
        /// Defines TCPClient Master objet instance
        /// </summary>
        protected TcpClient _Client;

        /// <summary>
        /// Defines BinaryReader Reader objet instance
        /// </summary>
        protected BinaryReader _Reader;

        /// <summary>
        /// Defines BinaryWriter Writer objet instance
        /// </summary>
        protected BinaryWriter _Writer;

        /// <summary>
        /// Defines Stream Socket Stream objet instance
        /// </summary>
        protected Stream _Stream;

        /// <summary>
        /// The host IP address
        /// </summary>
        protected string _Host;
        
        /// <summary>
        /// Defines the Protocol Identifier from the modbus frame
        /// </summary>
        protected ushort _Identifier;

        /// <summary>
        /// Defines port instance
        /// </summary>
        protected int _Port = 502;
        
        /// <summary>
        /// The Exception message in case frame connection time out 
        /// </summary>
        private string _ExceptionMessage = string.Empty;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusTCPChannelMaster" /> class.
        /// </summary>
        public ModbusTCPChannelMaster()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusTCPChannelMaster" /> class.
        /// </summary>
        /// <param name="connectionProperties">The connection properties of channel.</param>
        public ModbusTCPChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }
        #endregion Constructor/Destructor

        #region Public Methods

        /// <summary>
        /// Initializes the specified connection properties.
        /// </summary>
        /// <param name="connectionProperties">The connection properties of channel.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // The base call comes first, and host, port and delay are then read from the
            // _ConnectionProperties field rather than from the parameter. The block runs only
            // while _Host is null or empty, so once a host has been read, later calls keep the
            // first host, port and timeout.
            base.Initialize(connectionProperties);
            // TCP port 502 approved with IANA for Modbus)
            if(string.IsNullOrEmpty(_Host))
            {
                // The parameter must be non-null and non-empty and must contain the IPADDRESS and
                // TCPPORT keys before any value is read. DELAY is not among the keys checked here.
                Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
                Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
                Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", new object[] { "IPADDRESS", "TCPPORT" });
                _Host = _ConnectionProperties.GetFailSafeString("IPADDRESS");
                // This replaces the default of 502 given in the field initializer.
                _Port = _ConnectionProperties.GetAsInteger("TCPPORT");

                // Run uses _TimeoutPeriod as the receive timer period for every send attempt,
                // including retries.
                _TimeoutPeriod = _ConnectionProperties.GetAsInteger("DELAY");
            }
        }

        /// <summary>
        /// Connects this channel
        /// </summary>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns>The status code of connection process</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // errorMessage stays empty unless a catch block fills it in, and the status starts as
            // Good, so a connection that raises no exception returns Good.
            var errorMessage = string.Empty;
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Good;
            try
            {
                // This TcpClient constructor connects synchronously. It throws
                // ArgumentNullException for a null host, ArgumentOutOfRangeException for a port
                // outside the valid range, and SocketException when the connection fails, which is
                // why the catch blocks below are ordered that way.
                _Client = new TcpClient(_Host, _Port);
                // Disabling Nagle's algorithm sends each short request frame at once instead of
                // holding it back to merge with later writes.
                _Client.NoDelay = true;
                _Stream = _Client.GetStream();
                // The reader and the writer wrap the same network stream, so requests and
                // responses share one socket.
                _Reader = new BinaryReader(_Stream);
                _Writer = new BinaryWriter(_Stream);
                // Startup is reached only after the client and both wrappers exist. If any earlier
                // step throws, it is skipped and the status comes back bad.
                Startup();
            }
            catch (ArgumentNullException ex)
            {
                // string.Format with no arguments returns the text unchanged.
                errorMessage = string.Format("The hostname parameter is null.");
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, ex.Message);
                // Every failure branch reports the same BadCommunicationStatus code; only the
                // message and the stored exception text differ between them.
                diagnosticInfo.StatusCode = new StatusCode(BadCommunicationStatus);
            }
            catch (ArgumentOutOfRangeException aex)
            {
                errorMessage = string.Format("The IP address {0} and port {1} parameter is not in range.", _Host, _Port);
                _ExceptionMessage = aex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, aex.Message);
                diagnosticInfo.StatusCode = new StatusCode(BadCommunicationStatus);
            }
            catch (SocketException ex)
            {
                errorMessage = string.Format("No connection could be made because the target device actively refused it {0} : {1} ", _Host, _Port);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(BadCommunicationStatus);
            }
			catch (Exception ex)
			{
                errorMessage = string.Format("Error occurred while connecting to IP address {0} and port {1}.", _Host, _Port);
                _ExceptionMessage = ex.Message;
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                     MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                     MethodBase.GetCurrentMethod().Name, ex.Message);
                diagnosticInfo.StatusCode = new StatusCode(BadCommunicationStatus);
            }
			finally
            {
                // On failure the diagnostic is rebuilt to carry the error message, the connection
                // properties as text and the exception message, using the SerialPortNotOpen code
                // for all four failure kinds.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, Namespace.Connection, SerialPortErrors.SerialPortNotOpen, errorMessage);
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                }
            }
            // This is Good when no exception occurred and BadCommunicationStatus otherwise.
            return diagnosticInfo.StatusCode;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Run this instance.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // _IsRunning stays true for as long as the loop runs and is cleared after the loop
                // ends, whether it ends normally or through an exception.
                _IsRunning = true;
                FrameProcessStatus resp = FrameProcessStatus.None;
                // Each pass handles exactly one state and then sleeps 1 ms, so a request needs
                // several passes to get from None through to Completed.
                while (!StopMaster)
                {
                    switch (_SendState)
                    {
                        case ModbusMasterRequestState.None:
                            {
                                // While idle, the loop checks the queue every 5 ms. The error code
                                // is reset to good each time a new request is taken up, so a
                                // failure cannot carry over into the next request.
                                if (_RequestQueue.Count > 0)
                                {
                                    _SendState = ModbusMasterRequestState.Ready;
                                    _ErrorCode = GoodStatus;
                                }
                                else
                                {
                                    Thread.Sleep(5);
                                }
                            }
                            break;
                        // This code retrieves the current request from the priority queue and sets _SendState to Send.
                        case ModbusMasterRequestState.Ready:
                            CurrentRequest = GetNextRequest();
                            _SendState = ModbusMasterRequestState.Send;
                            break;

                        case ModbusMasterRequestState.Send:

                            try
                            {
                                // A fresh traffic buffer is created for each send attempt, so each
                                // retry records its own request and response pair.
                                _CurrTrafficData = new DataAccess.IOBuffer();
                                Send();
                                // Clear the frame, we are about to receive
                                _ResponseFrame = new ModbusFrame();
                                // Send has already waited for the request's Delay, so the timeout
                                // is counted only from the end of that wait.
                                _Timer.Start(_TimeoutPeriod);
                                _SendState = ModbusMasterRequestState.Receive;
                            }
                            catch (Exception e)
                            {
                                // A write failure skips retries entirely. The request goes
                                // straight to Completed with BadCommunicationStatus, and Respond
                                // then finishes it.
                                var response = CurrentRequest.AsyncResult as AsyncQueryResult;
                                response.Response.DiagnosticInfo =
                                    new DiagnosticInfo(_ErrorCode);
                                response.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                                MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                                MethodBase.GetCurrentMethod().Name, "Error while writing to serial port " + e.Message);
                                _ErrorCode = BadCommunicationStatus;
                                _SendState = ModbusMasterRequestState.Completed;
                            }

                            break;
                        case ModbusMasterRequestState.Receive:
                            // Receive keeps polling until the timer runs out. Once it expires, the
                            // request moves to Retry.
                            if (!_Timer.IsExpired)
                            {
                                try
                                {
                                    // Shutdown locks the same client object, so it cannot close
                                    // the socket while this step is reading from it.
                                    lock (_Client)
                                    {
                                        // If no bytes are waiting yet, the state stays Receive and
                                        // the loop checks again after 5 ms.
                                        if (_Client.Available > 0)
                                        {
                                            var bytesRead = ReadAvailableData();
                                            do
                                            {
                                                // The parse state persists between calls, so each
                                                // call advances one frame field. A More result loops
                                                // straight back for the next field. On NotEnoughData
                                                // the loop waits 5 ms and reads again; if nothing
                                                // has arrived it leaves the loop and the next Run
                                                // pass resumes from the same field.
                                                resp = ProcessIncomingData();
                                                if (resp == FrameProcessStatus.NotEnoughData)
                                                {
                                                    Thread.Sleep(5);
                                                    if (_Client.Available > 0)
                                                    {
                                                        bytesRead = ReadAvailableData();
                                                        // ReadAvailableData returns 0 when the buffer has no
                                                        // free space, and that case is treated as a frame
                                                        // error, which leads to a retry.
                                                        if (bytesRead <= 0)
                                                        {
                                                            resp = FrameProcessStatus.Error;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            } while (resp != FrameProcessStatus.Error &&
                                                     resp != FrameProcessStatus.Completed &&
                                                     resp != FrameProcessStatus.SlaveDeviceBusy);
                                            // A busy slave completes the request with the device
                                            // busy status. Any other status, such as
                                            // IllegalDataAddress, leaves the state at Receive, so
                                            // those requests wait until the timer expires and then
                                            // retry.
                                            if (resp == FrameProcessStatus.Completed)
                                            {
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                            if (resp == FrameProcessStatus.SlaveDeviceBusy)
                                            {
                                                _ErrorCode = StatusCode.DeviceBusy.Code;
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                            if (resp == FrameProcessStatus.Error)
                                            {
                                                // A parse error, such as a function code with no
                                                // known pattern or a mismatch at the check byte,
                                                // goes to Retry rather than completing at once.
                                                _SendState = ModbusMasterRequestState.Retry;
                                            }
                                        }
                                        else
                                        {
                                            Thread.Sleep(5);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception while reading completes the request with
                                    // BadCommunicationStatus and no retry. This includes the
                                    // exception thrown when a header field is incomplete.
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                                MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                                MethodBase.GetCurrentMethod().Name, "Error while reading from serial port " + e.Message);
                                    _ErrorCode = BadCommunicationStatus;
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
                                // The retry count lives on the request's async result, so each
                                // request is counted separately. For example, with NumberOfRetry =
                                // 2 the counts 0 and 1 each trigger a resend, and at 2 the request
                                // gives up, for three sends in total.
                                var response = CurrentRequest.AsyncResult as AsyncQueryResult;
                                
                                if (response.RetryCount < CurrentRequest.Context.NumberOfRetry)
                                {
                                    // The failed attempt is logged as an invalid response before
                                    // the request is sent again.
                                    SetIOBufferResponse(false);
                                    response.RetryCount++;
                                    _ErrorCode = GoodStatus;
                                    // The wait before a resend blocks the whole loop, so no other
                                    // request moves forward during it.
                                    Thread.Sleep(CurrentRequest.RetryDelay);
                                    _SendState = ModbusMasterRequestState.Send;
                                }
                                else
                                {
                                    _SendState = ModbusMasterRequestState.Completed;
                                    // Once retries are used up, the final status is TimeoutStatus,
                                    // even if the last failure was a frame error rather than an
                                    // expired timer.
                                    _ErrorCode = TimeoutStatus;
                                    response.IsCompleted = true;
                                }
                            }
                            break;
                        case ModbusMasterRequestState.Completed:

                            // Respond publishes the result, and returning to None lets the next
                            // queued request be taken up.
                            Respond();
                            _SendState = ModbusMasterRequestState.None;
                            break;
                    }
                    Thread.Sleep(1);
                }

                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, "Modbus channel is closed for port " +
                                                    _Port.ToString());
            }
            catch (Exception ex)
            {
                // Any exception that escapes the state machine is logged here. Execution then
                // falls through to the lines below, so the connection is shut down whichever way
                // the loop ends.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, "Exception captured while processing request in Run function", ex);
            }
            _IsRunning = false;
            Shutdown();
        }

        /// <summary>
        /// Responds this instance.
        /// </summary>
        protected void Respond()
        {
            // Last Read was successful
            // Prepare the response
            var valid = true;
            var asyncResponse = CurrentRequest.AsyncResult as AsyncQueryResult;
            // The frame is copied only when the parser reached Ready. The count runs from the unit
            // identifier to the cursor and leaves out the 6-byte MBAP header. For example, a read
            // of two holding registers gives 1 + 1 + 1 + 4 = 7 bytes.
            if (_FrameState == ModbusFrameState.Ready)
            {
                var count = _ProcessCursorPosition - _FrameStart;

                // there are some cases, where we shouldn't evaluate the number of read characters.
                // Please remember we can't guarantee to have read the response at once, so it is like a hack.
                // This hack is very unfortunate, because it depends directly on the requested function code.
                if (((count < 4) && (!_ResponseFrame.IsErrorFrame)))
                {
                    // A short frame that is not an error frame is marked invalid, but its bytes
                    // are still copied into the response.
                    valid = false;
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                        MethodBase.GetCurrentMethod().Name, "Could not read complete data...");
                }

                asyncResponse.Response.Data = new byte[count];
                Array.Copy(_DataBuffer, _FrameStart, asyncResponse.Response.Data, 0, count);
            }

            // If no usable data was produced, the response gets a timeout diagnostic that includes
            // the number of retries made.
            if ((asyncResponse.Response.Data == null) || (asyncResponse.Response.Data.Length < 4))
            {
                valid = false;
                asyncResponse.Response.DiagnosticInfo =
                    new DiagnosticInfo(TimeoutStatus);
                asyncResponse.Response.DiagnosticInfo.AdditionalInfo =
                    "Failed to perform Modbus IO Operation : Number of retries " +
                    asyncResponse.RetryCount;
            }

            SetIOBufferResponse(valid);
            // _ErrorCode is cast to the status that waiters read. Good, BadCommunicationStatus,
            // TimeoutStatus and DeviceBusy are the values Run may set.
            asyncResponse.Response.StatusCode = (StatusCode)_ErrorCode;
            // Completion is set only after the data, diagnostic and status have been filled in.
            asyncResponse.IsCompleted = true;
        }

        /// <summary>
        /// Sends this instance.
        /// </summary>
        internal void Send()
        {
            try
            {
                // Bytes left over from an earlier exchange are read and thrown away here, so they
                // are not parsed as this request's response.
                var available = _Client.Available;
                if (available > 0)
                {
                    var staleBytes = new byte[available];
                    _Reader.Read(staleBytes, 0, available);
                    staleBytes = null;
                }

                // Together with _FrameState None, the reset makes ProcessIncomingData restart at
                // its first case for the new response.
                Reset();
                _FrameState = ModbusFrameState.None;
                // The bytes are written exactly as stored. PreProcessRequest is where this class
                // turns a query's Data into the MBAP form.
                var requestBytes = CurrentRequest.Data as byte[];
                _Writer.Write(requestBytes, 0, requestBytes.Length);
                SetIOBufferRequest();
                // This wait after the write blocks the Run loop, and the receive timer starts only
                // after it.
                System.Threading.Thread.Sleep(CurrentRequest.Delay);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, "Error while writing to serial port ", ex);
                // The exception is rethrown so that Run's Send case can complete the request with
                // a bad status.
                throw;
            }
        }

        /// <summary>
        /// Sets the io buffer response.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> [is valid].</param>
        protected override void SetIOBufferResponse(bool isValid)
        {
            // Last Read was successful
            // Prepare the response
            byte[] data = null;
            // The cursor position counts every parsed byte from the start of the buffer, including
            // the MBAP header.
            var frameLength = _ProcessCursorPosition;

            if (_TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                // In ASCII mode the helper converts part of the buffer to RTU bytes. In binary
                // mode the raw bytes are copied from index 0, so the logged response keeps the
                // header, unlike the data Respond copies.
                data = ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, frameLength - 5);
            }
            else
            {
                data = new byte[frameLength];
                Array.Copy(_DataBuffer, 0, data, 0, frameLength);
            }
            // Writes to the current traffic entry are made under the traffic queue lock.
            lock(_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = data;
                _CurrTrafficData.ResponseData.TimeStamp = System.DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Reads the available bytes into the data buffer, limited to the space left in it.
        /// </summary>
        /// <returns>The number of bytes read.</returns>
        private int ReadAvailableData()
        {
            // The read is limited by the free space left in the buffer. For example, with a
            // 260-byte buffer, _CurrentPosition 250 and 20 bytes available, at most 10 bytes are
            // read, and once the buffer is full this returns 0.
            var count = Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition);
            if (count <= 0)
            {
                return 0;
            }
            // Read may return fewer bytes than asked for, so the position advances by the number
            // actually read.
            var read = _Reader.Read(_DataBuffer, _CurrentPosition, count);
            _CurrentPosition += read;
            return read;
        }

        /// <summary>
        /// Determines whether [has required data] [the specified req bytes].
        /// </summary>
        /// <param name="reqBytes">The requested bytes.</param>
        /// <returns></returns>
        protected bool HasRequiredData(int reqBytes)
        {
            // This is true when at least reqBytes unparsed bytes are held. For example, with
            // _CurrentPosition 9 and cursor 7, a request for 2 bytes gives 9 − 9 = 0, which is
            // true, while a request for 3 is false.
            if ((_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Processes the incoming data.
        /// </summary>
        /// <returns></returns>
        private FrameProcessStatus ProcessIncomingData()
        {
            // Each call handles one field. More means the caller should call again; NotEnoughData
            // means it should wait for more bytes.
            switch (_FrameState)
            {
                case ModbusFrameState.None:
                    // The generic TCP pattern starts with the header fields. This step reads no
                    // bytes and only selects the first field to parse.
                    _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericTcpPattern);
                    _FrameEnum.MoveNext();
                    _FrameState = _FrameEnum.Current;
                    return FrameProcessStatus.More;

                #region Modbus TCP
                case ModbusFrameState.Identifier:
                    // The transaction, protocol and length fields are skipped unchecked. If fewer
                    // than 2 bytes have arrived, break reaches the throw at the end of the method,
                    // and Run's catch then completes the request with a bad status.
                    if (HasRequiredData(2))
                    {
                        // The transaction identifier is skipped
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    break;
                case ModbusFrameState.Protocol:
                    if (HasRequiredData(2))
                    {
                        // The protocol identifier is skipped
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    break;
                case ModbusFrameState.MessageLength:
                    if (HasRequiredData(2))
                    {
                        // The message length is skipped
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    break;
                #endregion

                case ModbusFrameState.SlaveAddress:
                    if (HasRequiredData(1))
                    {
                        // The unit identifier marks the frame start, and Respond copies the frame
                        // from this position onward.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                case ModbusFrameState.FunctionCode:
                    if (HasRequiredData(1))
                    {
                        var data = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.FunctionCode = data;
                        _ProcessCursorPosition++;
                        try
                        {
                            // The function code picks the field pattern for the rest of the frame.
                            // A code with no pattern raises NotImplementedException, which is
                            // returned here as Error, and Run then retries.
                            _FrameEnum = ModbusFrameStateMap.GetEnumerator(data);
                        }
                        catch (NotImplementedException reg)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, "Invalid modbus function code " + reg);
                            return FrameProcessStatus.Error;
                        }

                        // Write single coil (5) or write single register (6)
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil ||
                            _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister)
                        {
                            // The echo of function 5 or 6 carries a 2-byte address and 2 bytes of
                            // data. The data count is set here to 2.
                            _ResponseFrame.DataCount = 2; // address & data
                        }
                        #region Required to handle condition when Echeilon protocol sends Communication Timeout - Slave Device Busy

                        // Exception responses of function codes 5, 6, 15 and 16
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleCoil ||
                            _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleRegister ||
                            _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleCoil ||
                            _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleRegister
                            )
                        {
                            // The byte after the function code is looked at without moving the
                            // cursor, to detect a busy slave.
                            var exceptionCode = _DataBuffer[_ProcessCursorPosition];
                            if (exceptionCode == ModbusExceptions.SlaveDeviceBusy)
                            {
                                _ResponseFrame.ErrorCode = exceptionCode;
                                // Run finishes this request with the DeviceBusy status instead of
                                // retrying it.
                                return FrameProcessStatus.SlaveDeviceBusy;
                            }
                        }
                        #endregion

                        #region Required to handle condition when Echeilon protocol sends Illegel Data Address Exception Response

                        // Exception response of function code 3
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorReadHoldingRegisters
                            )
                        {
                            var exceptionCode = _DataBuffer[_ProcessCursorPosition];
                            if (exceptionCode == ModbusExceptions.IllegelDataAddress)
                            {
                                _ResponseFrame.ErrorCode = exceptionCode;
                                // The exception code is kept on the frame, and the cursor is left
                                // on it.
                                return FrameProcessStatus.IllegalDataAddress;
                            }
                        }
                        #endregion

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                // Found when send modbus function 5 or 6
                case ModbusFrameState.Address:
                    if (HasRequiredData(2))
                    {
                        // The two bytes at the cursor go through the helper and are stored as a
                        // short.
                        _ResponseFrame.Address =
                            (short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                // Found when send modbus function 15 or 16
                case ModbusFrameState.RegisterCount:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.Quantity =
                            (short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                // The enumerator moves on before the exception code is read, and the cursor is not
                // moved, so the code byte is left for the next field to handle.
                case ModbusFrameState.Exception:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        var exceptionCode = _DataBuffer[_ProcessCursorPosition];
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                                    MethodBase.GetCurrentMethod().Name, "Process Exception, Modbus Exception code = " + exceptionCode);
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                case ModbusFrameState.DataCount:
                    // When a byte is present, this case breaks without consuming it or moving on,
                    // which reaches the throw at the end of the method.
                    if (!HasRequiredData(1))
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                    break;
                case ModbusFrameState.ByteCount:
                    if (HasRequiredData(1))
                    {
                        // The byte count read here is the number of bytes the Data field waits for
                        // and skips.
                        _ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                case ModbusFrameState.Data:
                    // Data bytes are not decoded here. The parser only waits until all of them
                    // have arrived and steps past them; Respond copies them out later.
                    if (HasRequiredData(_ResponseFrame.DataCount))
                    {
                        _ProcessCursorPosition += _ResponseFrame.DataCount;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                case ModbusFrameState.CheckByte:
                    // In the framed request, bytes 0 to 5 are the MBAP header, byte 6 is the unit
                    // identifier and byte 7 is the function code. Any response whose function code
                    // differs from the request's makes the whole frame an error, which leads to a
                    // retry.
                    if ((CurrentRequest.Data as Byte[])[7] != _ResponseFrame.FunctionCode)
                    {
                        _FrameState = ModbusFrameState.Error;
                        return FrameProcessStatus.Error;
                    }
                    // Ready is the only state in which Respond copies the frame into the response.
                    _FrameState = ModbusFrameState.Ready;
                    return FrameProcessStatus.Completed;
            }

            // This is reached only from cases that break. Run catches it and completes the request
            // with BadCommunicationStatus.
            throw new Exception();
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public override void Shutdown()
        {
            // The reader and writer are closed before the client, and each field is set to null so
            // that a second Shutdown call skips it.
            if (_Reader != null)
            {
                _Reader.Close();
                _Reader = null;
            }

            if (_Writer != null)
            {
                _Writer.Close();
                _Writer = null;
            }

            // Disconnect and the ending Run loop both call Shutdown, so the client is taken once
            // into a local before it is locked and closed.
            var client = _Client;
            if (client != null)
            {
                // This takes the same lock as Run's receive step, so closing waits until a read in
                // progress has finished.
                lock (client)
                {
                    client.Close();
                    _Client = null;
                }
            }
            // The stop flag is set even if the client was already null.
            _StopMaster = true;
        }
        #endregion

        #region Protected Overriden Methods

        /// <summary>
        /// Determines whether [is valid request] [the specified query].
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>Is valid request or not</returns>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            // Every query is accepted; this class does no checking of its own.
            return true;
        }

        /// <summary>
        /// Pres the process request.
        /// </summary>
        /// <param name="query">The query.</param>
        protected override void PreProcessRequest(IChannelQuery query)
        {
       
        // The identifier wraps around before it can overflow. Values run from 1 to 0xFFFB, and the
        // value after 0xFFFB is 1 again, so 0 is never sent.
        if (_Identifier > 0xFFFA)
            {
                _Identifier = 0;
            }
            _Identifier++;

            //----- MBAP -----
            //  2 Byte  : Transaction Identifier       - Generated by master and resend by slave
            //  2 Byte  : Protocol Identifier          - 0 = Modbus protocol
            //  2 Byte  : Length                       - Length of the rest of frame including unitID
            //  1 Byte  : Unit Identifier (Slave Addr) 
            //-----------

            // data size of the ADU, without the 2 trailing checksum bytes
            Byte[] buffer = query.Data as Byte[];
            // The header is written as the transaction identifier, then two zero bytes for the
            // protocol, then a zero high length byte and a low length byte. The request body
            // follows, without its last two bytes.
            MemoryStream ms = new MemoryStream();

            // The transaction identifier is written high byte first, in Modbus big-endian order.
            ms.WriteByte((byte)(_Identifier >> 8));
            ms.WriteByte((byte)(_Identifier & 0xFF));
            ms.WriteByte(0);
            ms.WriteByte(0);
            ms.WriteByte(0);
            // For example, an 8-byte RTU read request of unit, function, 2 address bytes, 2
            // quantity bytes and 2 CRC bytes gives a length of 6 and a framed array of 12 bytes.
            ms.WriteByte((byte)(buffer.Length - 2));
            ms.Write(buffer, 0, buffer.Length - 2);
            ms.Seek(0, SeekOrigin.Begin);
            // query.Data is replaced by the framed array, so the original RTU bytes and their
            // checksum are no longer kept on the query.
            query.Data = ms.ToArray();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="isDisposable">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool isDisposable)
        {
            // The client is closed first, and the reader, writer and stream are then disposed, but
            // only when disposing is true. Unlike Shutdown, no lock is taken here and the stop
            // flag is not set.
            if (isDisposable)
            {
                if (_Client != null)
                {
                    _Client.Close();
                    _Client = null;
                }

                if (_Reader != null)
                {
                    _Reader.Dispose();
                    _Reader = null;
                }

                if (_Writer != null)
                {
                    _Writer.Dispose();
                    _Writer = null;
                }

                if (_Stream != null)
                {
                    _Stream.Dispose();
                    _Stream = null;
                }
            }

            // Call base class implementation.
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
