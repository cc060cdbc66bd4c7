/*
 * Runs a polling master over one SerialPort. Connect checks the PORT property, builds and opens
 * the port, derives _TimeoutPeriod from the baud rate and DELAY, then calls Startup. Run steps
 * through _SendState (None, Ready, Send, Receive, Retry, Completed), taking one queued request at
 * a time, writing its bytes and feeding received bytes to ProcessIncomingData or
 * ProcessFWIncomingData, chosen by the first buffered byte. Both parsers share _DataBuffer,
 * _CurrentPosition (bytes received), _ProcessCursorPosition (bytes parsed), _FrameStart,
 * _FrameState and _ResponseFrame, which Send resets before every attempt. Respond then fills the
 * request's AsyncQueryResult and sets its status from _ErrorCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

using SOLRELIO.DataAccess;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Provides the base class for the RTS-ACP channel implementation
    /// </summary>
    public class RTSACPChannelMaster : ChannelBase
    {
        #region Delegates

        /// <summary>
        /// Callback signature for MasterClosing; ReleaseChannel invokes it with this channel after
        /// the serial port has been closed and disposed.
        /// </summary>
        public delegate void MasterClosingDelegate(IChannel channel);

        #endregion

        #region Private Variables

        /// <summary>
        /// Size of _DataBuffer; TryAdvanceCursor rejects any cursor move that would leave no room
        /// for the 4-byte checksum inside this many bytes.
        /// </summary>
        protected static readonly int _MaxBuffSize = 10024;
        private const int _DefaultTimeout = 2000;
        /// <summary>
        /// Used three ways: as the DELAY multiplier when the property is absent, as the first value
        /// of _TimeoutPeriod before Connect computes one, and as the wait limit Shutdown gives its
        /// timer.
        /// </summary>
        private const int _DefaultDelay = 1000;

        #endregion

        #region Protected variables

        /// <summary>
        /// Held until Dispose sets it to null; null means ReleaseChannel raises no notification.
        /// </summary>
        protected MasterClosingDelegate _MasterClosing;
        /// <summary>
        /// SerialPort is overridden variable. Retrieves the serial port.
        /// </summary>
        protected SerialPort _SerialPort = null;

        /// <summary>
        /// Boolean variable to control the status of receive thread.
        /// </summary>
        protected bool _ThreadStarted = false;

        /// <summary>
        /// IEnumerator is overridden variable. Goes to the next frame in the frame state.
        /// </summary>
        protected IEnumerator<RTSACPFrameState> _FrameEnum = null;

        /// <summary>
        /// SendState retrieves the current state of MCP Request.
        /// </summary>
        protected RTSACPRequestState _SendState = RTSACPRequestState.None;

        /// <summary>
        /// HiPerfTimer is overridden variable. Retrieves the time period to be used.
        /// </summary>
        protected HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// TimeoutPeriod is overridden variable. Retrieves the timeout period between two characters to be received.
        /// </summary>
        protected int _TimeoutPeriod = _DefaultDelay;

        /// <summary>
        /// DataBuffer is overridden variable. Retrieves the data to send and receive.
        /// </summary>
        protected byte[] _DataBuffer = new byte[_MaxBuffSize];

        /// <summary>
        /// FrameStart is overridden variable. Retrieves the start position in the DataBuffer.
        /// </summary>
        protected int _FrameStart = 0;

        /// <summary>
        /// CurrentPosition is overridden variable. Retrieves the end position in the DataBuffer.
        /// </summary>
        protected int _CurrentPosition = 0;

        /// <summary>
        /// ProcessCursorPosition is overridden variable. Retrieves the current position in DataBuffer while processing.
        /// </summary>
        protected int _ProcessCursorPosition = 0;

        /// <summary>
        /// FrameState is overridden variable. Retrieves the status of the MCP Frame.
        /// </summary>
        protected RTSACPFrameState _FrameState = RTSACPFrameState.SlaveAddress;

        /// <summary>
        /// ErrorCode is local variable. Retrieves the error code.
        /// </summary>
        protected uint _ErrorCode = 0;

        /// <summary>
        /// ResponseFrame is local variable. Retrieves the response frame.
        /// </summary>
        protected RTSACPFrame _ResponseFrame = null;

        #endregion

        #region Public Properties
        /// <summary>
        /// Message of the last exception caught in Connect. It is logged and copied into
        /// diagnosticInfo.Data only when the final status is not good.
        /// </summary>
        string _ExceptionMessage = string.Empty;
        /// <summary>
        /// Gets or sets the Master Closing.
        /// </summary>
        public MasterClosingDelegate MasterClosing
        {
            get { return _MasterClosing; }
            set { _MasterClosing = value; }
        }

        /// <summary>
        /// Gets or sets the StopMaster.
        /// </summary>
        public bool StopMaster
        {
            // Run checks this flag once per loop pass, so setting it true ends the loop after the
            // current state step; ReleaseChannel also clears _IsRunning itself when it is set.
            get { return _StopMaster; }
            set { _StopMaster = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPChannelMaster"/> class.
        /// </summary>
        public RTSACPChannelMaster() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPChannelMaster"/> class with a given named properties.
        /// </summary>
        /// <param name="connectionProperties">A NamedProperties instance containing the channel's connection properties</param>
        public RTSACPChannelMaster(NamedProperties connectionProperties) : base(connectionProperties) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Configures the driver connection channel with the correct connection properties.
        /// </summary>
        /// <param name="diagnosticInfo">Receives the diagnostic information of the connection attempt.</param>
        /// <returns>A <c>StatusCode</c> instance describing the success or failure of the call.</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Locals filled in two phases: the first try validates the port, the second builds and
            // opens it; only the second try has the finally that calls Startup.
            uint baudrate = 0;
            byte parity, stopbits;
            string port = string.Empty;
            string ExceptionString = string.Empty;
            // Status starts Good; each failure path replaces it with Bad or BadCommunicationError,
            // and the finally block decides from it whether to attach error details.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Good;

            // A missing or empty property set throws instead of returning a status, and nothing
            // after it runs.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                throw new ArgumentNullException("connectionProperties");
            }

            // check for the required parameters
            if (_ConnectionProperties.ContainsKey("PORT") == false)
            {
                // This return comes before both try blocks, so no port is built and Startup is not
                // called.
                Log.Info("Port is not available");
                return diagnosticInfo.StatusCode = StatusCode.Bad;
            }

            try
            {
                port = _ConnectionProperties["PORT"];
                // Unknown port names return from inside the first try, which has no finally, so
                // Startup is also skipped on this path.
                if (!CheckPortExist(port))
                {
                    diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                    Log.WriteExceptionMessage(string.Format("Port {0} is in invalid state/doesn't exist.", port));
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, string.Format("Port {0} is in invalid state/doesn't exist.", port));
                    return diagnosticInfo.StatusCode;
                }
                // A port that cannot be opened returns the communication error with the message
                // attached.
                if (!ComPortHelper.IsInUse(port))
                {
                    Log.WriteExceptionMessage(string.Format("Access to the Port '{0}' is denied", port));
                    ExceptionString = string.Format("Access to the Port '{0}' is denied", port);
                    ExceptionString += "\r\nPort Attributes: \r\n";
                    // Appends the connection properties as activity log text so the diagnostic
                    // shows the port settings alongside the denial.
                    ExceptionString += NamedProperties.ToActivityLogString(_ConnectionProperties);
                    ExceptionString += "\r\n";
                    diagnosticInfo = new DiagnosticInfo(new StatusCode(FDAStatusCodes.BadCommunicationError), ExceptionString);
                    return diagnosticInfo.StatusCode;
                }
            }
            catch (Exception ex)
            {
                // After this catch, execution continues into the second try, so the port is still
                // built and opened, but the returned status stays BadCommunicationError because
                // nothing resets it to Good.
                ExceptionString = string.Format("Serial port {0} is invalid.", port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            try
            {
                // get the configuration items
                baudrate = Convert.ToUInt32(_ConnectionProperties["BAUDRATE"]);
                // Non-numeric or out-of-range text makes Convert throw, and the general catch
                // below turns that into BadCommunicationError.
                parity = Convert.ToByte(_ConnectionProperties["PARITY"]);
                stopbits = Convert.ToByte(_ConnectionProperties["STOPBITS"]);

                // initialize some intermediate variables
                System.IO.Ports.Parity dotNetParity = Parity.None;
                System.IO.Ports.StopBits dotNetStopBits = StopBits.One;

                // convert from integer representation to serial port representation
                switch (parity)
                {
                    // Parity codes: 0 None, 1 Odd, 2 Even; any other value matches no case and
                    // keeps the Parity.None default.
                    case 0:
                        dotNetParity = Parity.None;
                        break;
                    case 1:
                        dotNetParity = Parity.Odd;
                        break;
                    case 2:
                        dotNetParity = Parity.Even;
                        break;
                }

                // convert from integer representation to serial port representation
                switch (stopbits)
                {
                    // Stop bit codes 1 and 2 map directly; any other value keeps the StopBits.One
                    // default.
                    case 1:
                        dotNetStopBits = StopBits.One;
                        break;
                    case 2:
                        dotNetStopBits = StopBits.Two;
                        break;
                }

                // build serial port object                
                _SerialPort = new SerialPort(port, (int)baudrate, dotNetParity, 8, dotNetStopBits);
                Thread.Sleep(50);
                // calculate proper RTS delay (1 character from start to stop) plus the delay to be set at the FSB
                int bitLength = 10;
                // Ten bits per character divided by the baud rate gives the time of one character
                // in seconds; for example, 10 / 9600 ≈ 0.0010417.
                float MinMS = bitLength / (float)baudrate;

                // Check the timeout value.                
                int timeout = _DefaultTimeout;

                int DefaultDelay = _DefaultDelay;
                if (_ConnectionProperties.ContainsKey("DELAY") && !string.IsNullOrEmpty(_ConnectionProperties["DELAY"]))
                {
                    // Convert.ToInt16 limits DELAY to the short range; a larger value throws
                    // OverflowException, which the general catch reports as BadCommunicationError.
                    DefaultDelay = Convert.ToInt16(_ConnectionProperties["DELAY"]);
                }

                // The timeout is DefaultDelay × 257 × MinMS, truncated. For example, at 9600 baud
                // with the default delay of 1000: 1000 × 257 × 0.0010417 ≈ 267.7, giving 267.
                timeout = (int)(DefaultDelay * (MinMS + MinMS * 256));
                // Adds a fixed 200 to the computed value, so the example above yields 467; Run
                // passes this value to _Timer.Start after every Send.
                _TimeoutPeriod = timeout + 200;
                // configure serial port object
                _SerialPort.DtrEnable = true;
                _SerialPort.RtsEnable = true;
                _SerialPort.DiscardNull = false;
                _SerialPort.Handshake = Handshake.None;

                // open the serial port
                Log.Debug(string.Format("Opening RTSACP serial port {0}.", port));

                // Open is skipped if the port is already open; Send opens it again later if it has
                // been closed.
                if (!_SerialPort.IsOpen)
                {
                    _SerialPort.Open();
                    Log.Debug(string.Format("RTSACP Serial port {0} opened successfully.", port));
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access-denied failures keep the exception text plus the port attributes, so the
                // diagnostic shows which settings were in use.
                ExceptionString = ex.Message;
                ExceptionString += "\r\nPort Attributes: \r\n";
                ExceptionString += NamedProperties.ToActivityLogString(_ConnectionProperties);
                ExceptionString += "\r\n";
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (IOException ex)
            {
                // IOException is reported with the same wording as a missing port, while the real
                // exception text is kept in _ExceptionMessage.
                ExceptionString = string.Format("Port {0} is in invalid state/doesn't exist.", port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (Exception ex)
            {
                ExceptionString = string.Format("Serial port {0} is invalid.", port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            finally
            {
                // On failure, Data is assigned twice: it ends up holding _ExceptionMessage, while
                // AdditionalInfo keeps ExceptionString.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    Log.Error("Error Message:" + ExceptionString.ToString() + "Exception :" + _ExceptionMessage);
                    diagnosticInfo.Data = diagnosticInfo.AdditionalInfo = ExceptionString;
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                }
                // Startup runs after a short pause whatever the status is, so the run loop can
                // start even when the port failed to open.
                Thread.Sleep(100);
                Startup();
            }
            return diagnosticInfo.StatusCode;
        }//Connect method end
        private bool CheckPortExist(string portName)
        {
            // Exact, case-sensitive match against the names the system reports; a name that
            // differs only in case counts as missing.
            List<string> ports = new List<string>(SerialPort.GetPortNames());
            if (ports.Contains(portName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="connectionProperties">A NamedProperties instance containing the connection properties.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // pass the parameters to base call
            base.Initialize(connectionProperties);
        }

        /// <summary>
        /// Closes the current channel.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            // pass the data to base call
            base.ReleaseChannel(dataSource);

            // close and dispose the port
            if (_SerialPort != null)
            {
                // Close, Dispose and null in that order, so a later call finds no port and does
                // not close it twice.
                _SerialPort.Close();
                _SerialPort.Dispose();
                _SerialPort = null;
            }
            // The callback fires after the port is gone, so handlers cannot use it.
            if (_MasterClosing != null)
                _MasterClosing(this);
            // With StopMaster set, _IsRunning is cleared here without waiting for Run; otherwise
            // the loop below waits for Run to clear it.
            if (_StopMaster)
                _IsRunning = false;

            // Blocks the caller until IsRunning is false, checking every 10 ms; with no time
            // limit, it depends on Run ending or on the branch above.
            while (IsRunning)
            {
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Shuts down the object.
        /// </summary>
        public override void Shutdown()
        {
            // Setting the flag makes Run leave its loop at the next pass.
            _StopMaster = true;
            HiPerfTimer masterTimer = new HiPerfTimer();
            // Waits at most one _DefaultDelay timer period; when Run itself calls Shutdown,
            // _IsRunning is already false and the wait ends at once.
            masterTimer.Start(_DefaultDelay);

            while (_IsRunning && !masterTimer.IsExpired)
            {
                Thread.Sleep(10);
            }
            Log.Info("Shutting down the serial port master");
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Resets the current values before data processing.
        /// </summary>
        protected void Reset()
        {
            // Called by Send before every attempt, including retries, so each response is parsed
            // from position 0.
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;

            // Zeroing the whole buffer matters because Run picks the parser from _DataBuffer[0]; a
            // stale 0xA5 from an earlier response would otherwise select the firmware parser.
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0;
            }
        }

        /// <summary>
        /// Calls when respond required
        /// </summary>
        protected void Respond()
        {
            bool isPass = true;
            // CurrentRequest must still be set; Respond runs only from the Completed state, after
            // a request was taken in Ready.
            AsyncQueryResult result = (CurrentRequest.AsyncResult as AsyncQueryResult);

            // Ready is set only after a checksum-valid, non-error frame; the copy runs from
            // _FrameStart to _ProcessCursorPosition, so it includes the 4 checksum bytes.
            if (_FrameState == RTSACPFrameState.Ready)
            {
                int dataToRead = _ProcessCursorPosition - _FrameStart;
                result.Response.Data = new byte[dataToRead];
                Array.Copy(_DataBuffer, _FrameStart, result.Response.Data, 0, dataToRead);
            }

            // Data is still null when no frame was parsed, for example after exhausted retries or
            // a port failure, and the response is then marked BadTimeout.
            if (result.Response.Data == null)
            {
                isPass = false;
                result.Response.DiagnosticInfo = new DiagnosticInfo(FDAStatusCodes.BadTimeout);
                result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform RTSACP IO Operation.";
            }

            // Records the response bytes in the traffic log; isPass is false only in the no-data
            // case above.
            SetIOBufferResponse(isPass);
            // The status comes from _ErrorCode: 0 after a parsed frame, BadTimeout after exhausted
            // retries, BadCommunicationError after a port failure.
            result.Response.StatusCode = (StatusCode)_ErrorCode;
            result.IsCompleted = true;
        }

        /// <summary>
        /// Runs processing in a separate thread.
        /// </summary>
        protected override void Run()
        {
            int sendCount = 0;
            int queueCount = 0;

            try
            {
                // set status
                _IsRunning = true;
                // Kept across loop passes, so a do-loop left on NotEnoughData resumes with the
                // same parser state on the next Receive pass.
                FrameProcessStatus status = FrameProcessStatus.None;

                // process until the channel signals a close
                while (!_StopMaster)
                {
                    // perform processing based on send state
                    switch (_SendState)
                    {
                        // When idle, the queue is polled every 5 ms plus the 1 ms pause at the end
                        // of each pass.
                        case RTSACPRequestState.None:
                            // check if queue has requests
                            if (_RequestQueue.Count > 0)
                            {
                                sendCount++;
                                //only if request is available in queue
                                _SendState = RTSACPRequestState.Ready;
                                // _ErrorCode is cleared per request so a failure status does not
                                // carry into the next request.
                                _ErrorCode = 0;
                            }
                            else
                            {
                                Thread.Sleep(5);
                            }

                            break;

                        case RTSACPRequestState.Ready:
                            queueCount++;
                            // set request info
                            CurrentRequest = GetNextRequest();

                            // double check there is still a request
                            // since the queue object could have been cleared independently
                            if (CurrentRequest == null)
                            {
                                // continue skips the 1 ms pause and goes straight back to polling
                                // the queue.
                                _SendState = RTSACPRequestState.None;
                                continue;
                            }

                            // set next state
                            _SendState = RTSACPRequestState.Send;

                            break;

                        case RTSACPRequestState.Send:
                            // process each exception in trying to complete request
                            try
                            {
                                // A new IOBuffer per attempt, retries included, since Retry
                                // returns here; the request and response of each attempt are
                                // logged separately.
                                _CurrTrafficData = new IOBuffer();
                                // send the next message
                                Send();

                                // ready to receive the response
                                _ResponseFrame = new RTSACPFrame();

                                // start the timer
                                _Timer.Start(_TimeoutPeriod);

                                // set next state
                                _SendState = RTSACPRequestState.Receive;
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                // The DiagnosticInfo is built from _ErrorCode before it is set
                                // below, so it carries the previous value (0 on the first
                                // attempt). Write failures go straight to Completed without
                                // retrying.
                                AsyncQueryResult result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                                result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to Bluetooth serial port";

                                _ErrorCode = FDAStatusCodes.BadCommunicationError;

                                // set next state
                                _SendState = RTSACPRequestState.Completed;
                            }
                            catch (Exception)
                            {
                                // Catches any other failure in Send, such as a null
                                // CurrentRequest.Data or a missing port, and handles it exactly
                                // like the Win32 case.
                                AsyncQueryResult result = (CurrentRequest.AsyncResult as AsyncQueryResult);
                                result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to Bluetooth serial port";
                                _ErrorCode = FDAStatusCodes.BadCommunicationError;

                                // set next state
                                _SendState = RTSACPRequestState.Completed;
                            }

                            break;

                        case RTSACPRequestState.Receive:
                            // The timer was started after Send, and Send had already slept
                            // CurrentRequest.Delay, so the timeout counts from the end of that
                            // delay.
                            if (!_Timer.IsExpired)
                            {
                                try
                                {
                                    // Reads only what is already buffered, so this pass does not
                                    // block.
                                    int bytesToRead = _SerialPort.BytesToRead;

                                    if (bytesToRead > 0)
                                    {
                                        // get number of bytes read
                                        int readPointer = _SerialPort.Read(_DataBuffer, _CurrentPosition, bytesToRead);

                                        _CurrentPosition = _CurrentPosition + readPointer;

                                        // process the current received bytes
                                        do
                                        {
                                            // process as per frame state
                                            if (_DataBuffer != null && _DataBuffer.Length!=0 && _DataBuffer[0] == 0xA5)
                                            {
                                                // The parser is chosen by the first byte of the
                                                // response: 0xA5 selects the firmware layout,
                                                // anything else the regular one. Each call handles
                                                // one state and returns More, so the do-loop repeats
                                                // until the frame completes, fails or runs short of
                                                // bytes.
                                                status = ProcessFWIncomingData();
                                            }
                                            else
                                            {
                                                status = ProcessIncomingData();
                                            }

                                            // check if not enough data

                                            if (status == FrameProcessStatus.NotEnoughData)
                                            {
                                                // When the parser runs short of bytes, waits 5 ms
                                                // and reads again; if nothing arrived, the loop
                                                // breaks with _SendState still Receive, so the outer
                                                // loop keeps polling until the timer expires.
                                                Thread.Sleep(5);
                                                bytesToRead = _SerialPort.BytesToRead;
                                                if (bytesToRead > 0)
                                                {
                                                    // get number of bytes read
                                                    readPointer = _SerialPort.Read(_DataBuffer, _CurrentPosition, bytesToRead);
                                                    _CurrentPosition = _CurrentPosition + readPointer;
                                                }
                                                else { break; }
                                            }
                                        }
                                        while (status != FrameProcessStatus.Error && status != FrameProcessStatus.Completed);

                                        // message complete
                                        if (status == FrameProcessStatus.Completed)
                                        {
                                            // The frame is parsed and its checksum verified;
                                            // Respond will copy it.
                                            _SendState = RTSACPRequestState.Completed;
                                        }

                                        // CRC Error
                                        if (status == FrameProcessStatus.Error)
                                        {
                                            // A checksum mismatch, an error frame with a valid
                                            // checksum, or a cursor move outside the buffer all
                                            // lead to a retry rather than an immediate failure.
                                            _SendState = RTSACPRequestState.Retry;
                                        }
                                    }
                                    else
                                    {
                                        Thread.Sleep(5);
                                    }

                                }
                                catch (System.ComponentModel.Win32Exception ex)
                                {
                                    // error reading from serial port
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    // Read failures complete the request at once with
                                    // BadCommunicationError; they are not retried.
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = RTSACPRequestState.Completed;
                                }
                                catch (Exception ex)
                                {
                                    // error reading from serial port
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = RTSACPRequestState.Completed;
                                }
                            }
                            else
                            {
                                // Timeout: the remaining response bytes are abandoned and the
                                // request is retried or failed.
                                _SendState = RTSACPRequestState.Retry;
                            }

                            break;

                        case RTSACPRequestState.Retry:
                            // Handles timeouts and parse errors. For example, with NumberOfRetry
                            // 2, RetryCount goes 0, 1, 2, so the request is sent up to three
                            // times.
                            AsyncQueryResult response = (CurrentRequest.AsyncResult as AsyncQueryResult);
                            if (response.RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                // Logs the failed attempt's partial response before the next Send
                                // resets the buffer.
                                SetIOBufferResponse(false);

                                response.RetryCount++;
                                _ErrorCode = 0;
                                // Blocks the whole loop for RetryDelay, so no other request is
                                // served during the pause.
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _SendState = RTSACPRequestState.Send;
                            }
                            else
                            {
                                _SendState = RTSACPRequestState.Completed;
                                // After the last retry the status is always BadTimeout, even when
                                // the final failure was a checksum error.
                                _ErrorCode = FDAStatusCodes.BadTimeout;
                                response.IsCompleted = true;
                            }
                            break;

                        case RTSACPRequestState.Completed:
                            // send the response back to client
                            Respond();

                            // reset send state to none
                            _SendState = RTSACPRequestState.None;

                            break;
                    }

                    // A 1 ms pause on every pass keeps the loop from spinning during Receive and
                    // Send.
                    Thread.Sleep(1);

                }

                Log.Info(
                  Environment.CurrentManagedThreadId,
                  Assembly.GetExecutingAssembly().GetName().Name +
                  "." + MethodBase.GetCurrentMethod().DeclaringType.Name +
                  "." + MethodBase.GetCurrentMethod().Name,
                  "RTSACP Bluetooth protocol channel is closed for port ");
            }
            catch (Exception ex)
            {
                // Any exception that escapes the state machine, such as the parsers' default throw
                // or a null CurrentRequest in Retry, ends the loop for good.
                Log.ErrorException(
                  Environment.CurrentManagedThreadId,
                  Assembly.GetExecutingAssembly().GetName().Name +
                  "." + MethodBase.GetCurrentMethod().DeclaringType.Name +
                  "." + MethodBase.GetCurrentMethod().Name,
                  "Exception captured while processing request in Run function",
                  ex);
            }

            // message loop ended - cleanup
            _IsRunning = false;
            // Shutdown sets _StopMaster and returns at once, because _IsRunning was already
            // cleared.
            Shutdown();
        }

        /// <summary>
        /// Sends the current message to the server.
        /// </summary>
        internal void Send()
        {
            // Called only from Run's Send state, which relies on the rethrow below to mark the
            // request failed.
            try
            {
                // reset environment
                Reset();

                // clear frame state
                _FrameState = RTSACPFrameState.SlaveAddress;

                // check to see if the port is open
                if (!_SerialPort.IsOpen)
                {
                    // Reopens a port that was closed after Connect; a port set to null by
                    // ReleaseChannel makes this line throw, which the Send state catches.
                    _SerialPort.Open();
                }

                // write the data out to the port
                if (CurrentRequest != null)
                {
                    // The request payload must be a byte[]; any other type leaves data null and
                    // the write throws.
                    byte[] data = CurrentRequest.Data as byte[];
                    _SerialPort.Write(data, 0, data.Length);
                    // Recorded after the write succeeds, so failed writes leave no request entry
                    // in the traffic log.
                    SetIOBufferRequest();
                    // wait for remote device to handle the request
                    Thread.Sleep(CurrentRequest.Delay);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // error writing to serial port
                Log.ErrorException("Error while writing to serial port " , ex);
                // Rethrown after logging so Run's Send state can fail the request.
                throw;
            }
        }

        protected override void SetIOBufferResponse(bool isValid)
        {
            // Copies the parsed span _FrameStart to _ProcessCursorPosition; before any byte is
            // parsed both are 0, so a timeout with no data logs an empty array.
            byte[] currentData = null;
            int dataLength = _ProcessCursorPosition - _FrameStart;
            currentData = new byte[dataLength];
            Array.Copy(_DataBuffer, _FrameStart, currentData, 0, dataLength);

            // The lock guards the shared traffic buffer while the response fields are set, before
            // the buffer is queued.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = currentData;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Processes RTSACP Modbus incoming byte data.
        /// </summary>
        protected FrameProcessStatus ProcessIncomingData()
        {
            // Regular frame layout: address (1), function (1), optional exception step, length
            // (2), data (2 bytes per counted unit), checksum (4). Each state returns NotEnoughData
            // without moving the cursor when its bytes have not arrived.
            switch (_FrameState)
            {
                case RTSACPFrameState.SlaveAddress:
                    if (HasRequiredData(1))
                    {
                        // After Reset the cursor is 0, so _FrameStart is 0 too; Respond and the
                        // traffic log copy from here.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.Address = _DataBuffer[_ProcessCursorPosition++];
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
                        _ResponseFrame.Function = _DataBuffer[_ProcessCursorPosition++];
                        // Any function byte with all ExceptionErrorCode bits set marks an error
                        // reply; the whole buffer, including its zeroed tail, is logged.
                        if ((_ResponseFrame.Function&RTSCommErrorCode.ExceptionErrorCode)== RTSCommErrorCode.ExceptionErrorCode)
                        {
                            Log.Error(Environment.CurrentManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, " .Frame: " + BitConverter.ToString(_DataBuffer));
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

                case RTSACPFrameState.Exception:
                    // Waits for one more byte but does not consume it. Listed error functions have
                    // no length field and go straight to the checksum; the others still read a
                    // length.
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        if (_ResponseFrame.Function == RTSCommErrorCode.ErrorSetCurrentUserLevel || _ResponseFrame.Function == RTSCommErrorCode.ErrorResetMCU || _ResponseFrame.Function == RTSCommErrorCode.ErrorInitializeEncryption ||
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
                        // The length field is two bytes, converted by ConvertRtuToInt at the
                        // cursor position.
                        ushort length = (ushort)RTSACPHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        // The top bit is a flag and is cleared before use; for example, 0x8003
                        // gives a length of 3.
                        int compositeFlag = (length >> 15);
                        if (compositeFlag == 1)
                        {
                            length &= 0x7FFF;
                        }                          
                        _ResponseFrame.DataLength = length;
                        _ProcessCursorPosition += 2;
                        
                        // Function 9 skips the Data state, so the checksum is read right after the
                        // length.
                        if (_ResponseFrame.Function == 9)
                        {
                            _FrameState = RTSACPFrameState.FrameCRC;
                        }
                        else if (_ResponseFrame.DataLength > 1036)
                        {
                            // A length above 1036 also skips the Data state, so the four bytes
                            // right after the length are taken as the checksum.
                            _FrameState = RTSACPFrameState.FrameCRC;
                        }
                        else
                        {
                            // This cap also bounds the Data step to 1036 × 2 = 2072 bytes, well
                            // within the buffer.
                            _FrameState = RTSACPFrameState.Data;
                        }

                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case RTSACPFrameState.Data:
                    // Only one byte must be present here; the cursor then jumps DataLength × 2
                    // bytes (a length of 3 skips 6 bytes), and the checksum state's
                    // HasRequiredData(4) waits until all of them and the checksum have arrived.
                    if (HasRequiredData(1))
                    {
                        // consume data bytes - doesn't matter if they are checked by CRC, consume them                        
                        if (!TryAdvanceCursor((long)_ResponseFrame.DataLength * 2))
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }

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
                        // The checked span starts at buffer index 0, which equals _FrameStart, and
                        // ends with the 4 checksum bytes.
                        byte[] fullFrame = new byte[_ProcessCursorPosition + 4]; //+4 because of frame Checksum
                        Array.Copy(_DataBuffer, 0, fullFrame, 0, _ProcessCursorPosition + 4);
                        _ProcessCursorPosition += 4;

                        if (RTSACPHelper.VerifyCRC(fullFrame))
                        {
                            // Recomputes the frame checksum with the given start value and
                            // polynomial and stores it on the response frame.
                            uint crc = RTSACPHelper.ComputeSTM32ChecksumFullFrame(fullFrame, 0xFFFFFFFF, 0x04C11DB7);
                            _ResponseFrame.FrameCRC = crc;

                            // A well-formed error reply still fails the attempt, which sends Run
                            // to Retry.
                            if (_ResponseFrame.IsErrorFrame == true)
                            {
                                _FrameState = RTSACPFrameState.Error;
                                return FrameProcessStatus.Error;
                            }
                            else
                            {
                                _FrameState = RTSACPFrameState.Ready;
                                return FrameProcessStatus.Completed;
                            }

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
                default:
                    // Any other state, such as Ready or Error reached without a Reset, throws a
                    // plain Exception that ends Run's loop.
                    throw new Exception();
            }
        }

        /// <summary>
        /// Processes RTSACP FW Modbus incoming byte data.
        /// </summary>
        protected FrameProcessStatus ProcessFWIncomingData()
        {
            // Firmware frame layout: address (1), length (2), function (1), optional exception
            // step, data (length − 5 bytes), checksum (4). Unlike the regular layout, the length
            // comes before the function byte.
            switch (_FrameState)
            {
                case RTSACPFrameState.SlaveAddress:// Check Frame Captures means Frame end position defined
                    if (HasRequiredData(1))
                    {
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.Address = _DataBuffer[_ProcessCursorPosition++];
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
                        // Unlike ProcessIncomingData, the top bit is not masked here, so the full
                        // 16-bit value is used.
                        ushort length = (ushort)RTSACPHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ResponseFrame.DataLength = length;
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
                        _ResponseFrame.Function = _DataBuffer[_ProcessCursorPosition++];
                        // Only an exact match with FWExceptionErrorCode marks an error reply, not
                        // a bit mask.
                        if (_ResponseFrame.Function== RTSCommErrorCode.FWExceptionErrorCode)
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

                case RTSACPFrameState.Exception:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        // Only ErrorResetMCU goes straight to the checksum; other error replies
                        // still skip their data bytes by the length.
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
                        // Moves DataLength − 5 bytes: a length of 12 skips 7 bytes. A length below
                        // 5 moves the cursor backward, which TryAdvanceCursor allows as long as it
                        // stays at or after _FrameStart.
                        if (!TryAdvanceCursor(((long)_ResponseFrame.DataLength - 5) * 1)) // 1 is Actual Data
                        {
                            _FrameState = RTSACPFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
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
                        // Same checksum step as the regular parser: everything from index 0
                        // through the 4 checksum bytes is verified.
                        byte[] fullFrame = new byte[_ProcessCursorPosition + 4]; //+4 because of frame Checksum
                        Array.Copy(_DataBuffer, 0, fullFrame, 0, _ProcessCursorPosition + 4);
                        _ProcessCursorPosition += 4;
                        
                            if (RTSACPHelper.VerifyCRC(fullFrame))
                            {
                                uint crc = RTSACPHelper.ComputeSTM32ChecksumFullFrame(fullFrame, 0xFFFFFFFF, 0x04C11DB7);
                                _ResponseFrame.FrameCRC = crc;
                                if (_ResponseFrame.IsErrorFrame == true)
                                {
                                    _FrameState = RTSACPFrameState.Error;
                                    return FrameProcessStatus.Error;
                                }
                                else
                                {
                                    _FrameState = RTSACPFrameState.Ready;
                                    return FrameProcessStatus.Completed;
                                }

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
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Validates each datagram against the defined data element
        /// </summary>
        /// <param name="query">The provided datagram</param>
        /// <returns>Returns a boolean indicating success or failure.</returns>
        protected override bool IsValidRequest(SOLRELIO.Network.IChannelQuery query)
        {
            // Queued requests must be byte arrays that carry a valid checksum.
            byte[] unit = query.Data as byte[];

            // Fewer than 4 bytes cannot hold the 4-byte checksum, so such requests are rejected
            // before VerifyCRC.
            if (unit == null || unit.Length < 4)
                return false;

            return RTSACPHelper.VerifyCRC(unit);
        }

        /// <summary>
        /// Checks whether enough data is read or not.
        /// </summary>
        /// <param name="reqBytes"></param>
        /// <returns></returns>
        protected bool HasRequiredData(int reqBytes) { return (_CurrentPosition - (_ProcessCursorPosition + reqBytes) >= 0); }

        /// <summary>
        /// Moves the processing cursor by the given count, keeping the frame and its checksum inside the data buffer.
        /// </summary>
        private bool TryAdvanceCursor(long count)
        {
            // Long arithmetic keeps a large DataLength × 2 from wrapping around to a negative int.
            long next = _ProcessCursorPosition + count;
            // For example, with the cursor at 4 and a firmware length of 20000, next is 19999 and
            // next + 4 exceeds the 10024-byte buffer, so the frame fails.
            if (next < _FrameStart || next + 4 > _DataBuffer.Length)
            {
                return false;
            }
            // The cast cannot overflow, because next has been checked to lie within the buffer.
            _ProcessCursorPosition = (int)next;
            return true;
        }

        /// <summary>
        /// Releases the specified resources.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // The serial port is not closed here; ReleaseChannel does that. This releases the
            // parser objects and drops the buffer, timer and callback.
            if (isDisposable)
            {
                if (_FrameEnum != null)
                {
                    _FrameEnum.Dispose();
                    _FrameEnum = null;
                }
                if (_ResponseFrame != null)
                {
                    _ResponseFrame.Dispose();
                    _ResponseFrame = null;
                }
                // After this, Reset, Receive and SetIOBufferResponse would fail, so disposal must
                // come after the run loop has stopped.
                _DataBuffer = null;
                _Timer = null;
                _MasterClosing = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
