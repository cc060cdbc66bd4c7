/*
 * Drives a serial link as a request and response master. Connect opens the port from the PORT,
 * BAUDRATE and DELAY properties and then calls Startup. Run loops through the send states None,
 * Ready, Send, Receive, Retry and Completed until _StopMaster is set. Send writes each request
 * after clearing the shared receive buffer, ReadIntoBuffer appends reply bytes to that buffer, and
 * ProcessIncomingData parses them one field per call; its frame state survives between reads, so a
 * reply may arrive in pieces. Respond copies the parsed frame into the request's AsyncQueryResult,
 * logs the traffic through SetIOBufferResponse and marks the result complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// XTERS232 ChannelMaster.
    /// </summary>
    public class XTERS232ChannelMaster : ChannelBase
    {
        /// <summary>
        /// Size of _DataBuffer in bytes; once _CurrentPosition reaches this size while a frame
        /// still needs data, the receive loop treats the frame as an error and retries.
        /// </summary>
        protected static readonly int MaxBuffSize = 10024;
        /// <summary>
        /// Only a starting value for onechar in Connect, which is overwritten before it is used.
        /// </summary>
        private const int DEFAULTTIMEOUT = 2000;
        /// <summary>
        /// Used as the initial _TimeoutPeriod, as the delay when DELAY is empty, and as the limit
        /// Shutdown waits for the loop to end.
        /// </summary>
        private const int DEFAULTDELAY = 1000;
        /// <summary>
        /// Callback used for notifing that channel has been closed
        /// </summary>
        /// <param name="channel">when called,refers the <see cref="XTERS232ChannelMaster"/> being closed</param>
        public delegate void MasterClosingDelegate(IChannel channel);

        /// <summary>
        /// Invoked by ReleaseChannel with this channel after the port has been closed.
        /// </summary>
        protected MasterClosingDelegate _MasterClosing;

        /// <summary>
        /// Created in Connect and released either by ReleaseChannel or at the end of Run; Send
        /// reopens it if it is found closed.
        /// </summary>
        protected SerialPort _SerialPort = null;

        protected bool _ThreadStarted = false;

        protected IEnumerator<XTERS232FrameState> _FrameEnum = null;

        /// <summary>
        /// State of the request loop in Run: None, Ready, Send, Receive, then Retry or Completed,
        /// and back to None after Respond.
        /// </summary>
        protected XTERS232RequestState _SendState = XTERS232RequestState.None;

        /// <summary>
        /// Started after each Send with the response timeout; the Receive state moves to Retry once
        /// it expires.
        /// </summary>
        protected HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// Replaced in Connect by DELAY plus the time of 257 characters; a request's
        /// SpecialRequiredDelay overrides it for that request.
        /// </summary>
        protected int _TimeoutPeriod = DEFAULTDELAY; //default timeout period

        protected byte[] _DataBuffer = new byte[MaxBuffSize]; //data receiving buffer

        protected int _FrameStart = 0;    //pointer to the frame start i.e. to STx

        /// <summary>
        /// Count of bytes received into _DataBuffer since the last Reset, and so also the next
        /// write index for ReadIntoBuffer.
        /// </summary>
        protected int _CurrentPosition = 0;   //pointer to the data

        protected int _ProcessCursorPosition = 0; //pointer to the data being processed

        /// <summary>
        /// Set back to STX by Send; ProcessIncomingData advances it, and Respond copies a frame
        /// only when the state is Ready.
        /// </summary>
        protected XTERS232FrameState _FrameState = XTERS232FrameState.STX; //current frame state

        /// <summary>
        /// Cast to StatusCode in Respond; cleared when a new request is taken and on each retry,
        /// and set by the loop on failures.
        /// </summary>
        protected uint _ErrorCode = 0u;

        /// <summary>Constructor for the <see cref="XTERS232ChannelMaster"/> class.
        /// </summary>
        public XTERS232ChannelMaster() 
        {}

        /// <summary>Initializes a new instance of the <see cref="XTERS232ChannelMaster"/> class.</summary>
        /// <param name="connectionProperties">Connection properties to initialize this instance.</param>
        public XTERS232ChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        { }

        /// <summary>
        /// Filled field by field by ProcessIncomingData; a fresh instance is made after every Send.
        /// </summary>
        protected XTERS232Frame _ResponseFrame = null;

		/// <summary>
		/// Last exception text seen in Connect, copied into the diagnostic Data when the connection
		/// status is not good.
		/// </summary>
		private string _ExceptionMessage = string.Empty;

        /// <summary>Gets or sets the callback that is called when a channel is
        /// about to be closed.</summary>
        public MasterClosingDelegate MasterClosing
        {
            get { return _MasterClosing; }
            set { _MasterClosing = value; }
        }

        /// <summary>Gets or sets a value indicating whether we should stop the master.</summary>
        /// <value>true if we should stop the master, false if not.</value>
        public bool StopMaster
        {
            // _StopMaster is the flag the Run loop polls; setting it true ends the loop after the
            // current step.
            get { return _StopMaster; }
            set { _StopMaster = value; }
        }

        /// <summary>Connects to the slave. This wholly uses serial port API</summary>
        /// <param name="diagnosticInfo">Information describing the diagnostic.</param>
        /// <returns>A StatusCode.</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
            // Missing or empty properties throw rather than return a status.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                throw new ArgumentNullException("connectionProperties");
            }
            uint baudRate = 0;
            string portName = string.Empty;
            string diagnostics = string.Empty;
            // Without PORT the method returns Bad before any port object is created or Startup is
            // called.
            if (!_ConnectionProperties.ContainsKey("PORT"))
            {
                Log.Info("Port is not available");
                return diagnosticInfo.StatusCode = StatusCode.Bad;
            }
            else
            {
                try
                {
                    // Overriding the default value with the existing port name
                    portName = _ConnectionProperties["PORT"];
                    // The name must appear in SerialPort.GetPortNames, so an absent port returns
                    // the communication error before any attempt to open it.
                    if (!CheckPortExist(portName))
                    {
                        diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                        Log.WriteExceptionMessage($"Port {portName} is in invalid state/doesn't exist.");
                        diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, $"Port {portName} is in invalid state/doesn't exist.");
                        return diagnosticInfo.StatusCode;
                    }
                    // A port that cannot be opened returns the communication error, without
                    // opening the port or calling Startup.
                    if (!ComPortHelper.IsInUse(portName))
                    {
                        Log.WriteExceptionMessage($"Access to the Port '{portName}' is denied");
                        diagnostics = $"Access to the Port '{portName}' is denied";
                        diagnostics += "\r\nPort Attributes: \r\n";
                        diagnostics += NamedProperties.ToActivityLogString(_ConnectionProperties);
                        diagnostics += "\r\n";
                        diagnosticInfo = new DiagnosticInfo(new StatusCode(FDAStatusCodes.BadCommunicationError), diagnostics);
                        return diagnosticInfo.StatusCode;
                    }
                }
                catch (Exception ex)
                {
                    // An exception in the checks is recorded and the status is marked bad, but
                    // execution still goes on to open the port, and the finally block below
                    // reports the failure.
                    diagnostics = $"Serial port {portName} is invalid.";
                    _ExceptionMessage = ex.Message;
                    diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
                }
            }           

			try
			{
				// A missing or non-numeric BAUDRATE is logged and rethrown, so the caller gets the
				// exception and Startup is not called.
				baudRate = Convert.ToUInt32(_ConnectionProperties["BAUDRATE"]);
			}
			catch (Exception ex)
			{
				Log.Error("Error while initializing XTERS232 channel. " + ex.Message);
				throw;
			}

			try
            {
                Parity parity = Parity.None;
                StopBits stopBits = StopBits.One;
                // Frames use 8 data bits, no parity and one stop bit; only the port name and baud
                // rate come from the properties.
                _SerialPort = new SerialPort(portName, (int)baudRate, parity, 8, stopBits);
                Thread.Sleep(50);

				// Time per character = 10 bits / baud
				int bits = 10;
				// Ten bits per character is one start bit, eight data bits and one stop bit,
				// matching the port settings above.
				float CharTimeMs = bits / (float)_SerialPort.BaudRate;
				int onechar = DEFAULTTIMEOUT;
				int DelayTime = DEFAULTDELAY;
				// An empty DELAY keeps DEFAULTDELAY; a value outside the Int16 range throws and is
				// caught below as a communication error.
				if (!string.IsNullOrEmpty(_ConnectionProperties["DELAY"]))
				{
					DelayTime = Convert.ToInt16(_ConnectionProperties["DELAY"]);
				}
				// At 9600 baud CharTimeMs is about 0.00104, so 257 characters add about 0.27; with
				// the default delay of 1000 the cast gives a timeout of 1000.
				onechar = (int) (DelayTime + (CharTimeMs + (CharTimeMs * 256)));
				_TimeoutPeriod = onechar;

				// DTR and RTS are raised and handshaking is turned off, so no flow control gates
				// the writes.
				_SerialPort.DtrEnable = true;
                _SerialPort.RtsEnable = true;
                _SerialPort.DiscardNull = false;
                _SerialPort.Handshake = Handshake.None;
                Log.Debug($"Opening XTERS232 serial port {portName}.");
                if (!_SerialPort.IsOpen)
                {
                    _SerialPort.Open();
                    Log.Debug($"XTERS232 Serial port {portName} opened successfully.");
				}
            }
            catch (UnauthorizedAccessException ex)
            {
                // Each failure to open keeps the exception text and a bad status instead of
                // throwing; the finally block copies them into diagnosticInfo.
                diagnostics = ex.Message;
                diagnostics += "\r\nPort Attributes: \r\n";
                diagnostics += NamedProperties.ToActivityLogString(_ConnectionProperties);
                diagnostics += "\r\n";
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (System.IO.IOException ex)
            {
                diagnostics = $"Port {portName} is in invalid state/doesn't exist.";
				_ExceptionMessage = ex.Message;
				diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            catch (Exception ex)
            {
                diagnostics = $"Serial port {portName} is invalid.";
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
            finally {
                // Runs on success and after every caught failure, so Startup is called even when
                // the port did not open.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    Log.Error("Error Message:" + diagnostics.ToString() + "Exception :" +  _ExceptionMessage);
                    diagnosticInfo.AdditionalInfo = diagnostics;
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                }
                    
                Thread.Sleep(100);
                Startup();
            }
            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Exact, case-sensitive match of the name against the port names the system reports.
        /// </summary>
        private bool CheckPortExist(String portName)
        {
            List<string> SerialPorts = new List<string>(SerialPort.GetPortNames());
            if (SerialPorts.Contains(portName))
            {
                return true;
            }
            else
            {
                return false;
            }
                
        }

        /// <summary>
        /// Initializes XTERS232 instance based on given connection properties.
        /// </summary>
        /// <param name="connectionProperties">Connection properties to initialize this instance.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
        }

        /// <summary>Releases communication port and related resources used by this instance.</summary>
        /// <param name="dataSource">Source for the data.</param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            base.ReleaseChannel(dataSource);
            // The port is closed, disposed and set to null here, so Run skips its own close when
            // it exits.
            if (_SerialPort != null)
            {
                _SerialPort.Close();
                _SerialPort.Dispose();
                _SerialPort = null;
            }
            if (_MasterClosing != null)
                _MasterClosing(this);
            // _IsRunning is cleared here only when StopMaster was set; otherwise the wait below
            // lasts until Run clears it at its end.
            if (_StopMaster)
                _IsRunning = false;
            //wait for thread to complete on itself
            while (IsRunning)
                Thread.Sleep(10);
        }

        /// <summary>
        /// Shut down the master channel
        /// </summary>
        public override void Shutdown()
        {
            // Setting the flag ends the Run loop after its current step; the wait gives up after
            // DEFAULTDELAY even if Run has not finished, so this method blocks for about one
            // second at most.
            _StopMaster = true;
            var masterTimer = new HiPerfTimer();
            masterTimer.Start(DEFAULTDELAY);
            while (_IsRunning && !masterTimer.IsExpired)
                Thread.Sleep(10);
            Log.Info("Shutting down the serial port master");
        }

        /// <summary>Reset this <see cref="XTERS232ChannelMaster"/> to its original state.
        /// </summary>
        protected void Reset()
        {
            // Called at the start of Run and before every Send, so each reply is parsed from index
            // 0 and stale bytes from an earlier exchange cannot be read as a frame start.
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0;
            }
        }

        /// <summary>Extracts the data from the source and prepares the response.</summary>
        protected void Respond()
        {
            bool isValidMessage = true;
            var result = CurrentRequest.AsyncResult as AsyncQueryResult;

            // A frame is copied only when fully parsed; in any other state Response.Data keeps its
            // earlier value, and a null value is reported as a timeout below.
            if (_FrameState == XTERS232FrameState.Ready)
            {
                // Length from the frame start to the parse cursor; for a single acknowledge byte
                // at index 0 the cursor is 1, so the length is 1.
                int responseLength = _ProcessCursorPosition - _FrameStart;
                // A lone 0x06 byte is accepted as a complete reply; any other frame under 5 bytes
                // is flagged invalid but is still copied.
                if (_ResponseFrame.STX == 0x06 && responseLength == 1)
                {
                    isValidMessage = true;
                }
                else if(responseLength < 5)
                {
                    isValidMessage = false;
                    Log.Info("Couldn't read complete data...");
                }
                result.Response.Data = new byte[responseLength];
                Array.Copy(_DataBuffer, _FrameStart, result.Response.Data, 0, responseLength);
            }
            // No data means no frame was parsed, for example after the retries ran out, so the
            // reply is reported as BadTimeout.
            if (result.Response.Data == null)
            {
                isValidMessage = false;
                result.Response.DiagnosticInfo = new DiagnosticInfo(FDAStatusCodes.BadTimeout);
                result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform XTERS232 IO Operation.";
            }
            else
            {
                // Repeats the length rule on the copied data, so short frames that are not a lone
                // acknowledge also get a BadTimeout diagnostic.
                if (result.Response.Data.Length < 5)
                {
                    if (result.Response.Data.Length == 1 && result.Response.Data[0] == 0x06)
                    {
                        isValidMessage = true;
                    }
                    else
                    {
                        isValidMessage = false;
                        result.Response.DiagnosticInfo = new DiagnosticInfo(FDAStatusCodes.BadTimeout);
                        result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform XTERS232 IO Operation.";
                    }
                }
            }
            // The traffic entry is logged before completion; the status comes from _ErrorCode,
            // which is 0 unless the loop recorded a failure.
            SetIOBufferResponse(isValidMessage);
            result.Response.StatusCode = (StatusCode)_ErrorCode;
            result.IsCompleted = true;
        }

        /// <summary>Runs this <see cref="XTERS232ChannelMaster"/> instance.
        /// </summary>
        protected override void Run()
        {
            // _IsRunning stays true until the loop ends; ReleaseChannel and Shutdown wait on it.
            _IsRunning = true;
            _ThreadStarted = true;

            //..first, lets clear all data...
            try
            {
                // Bytes already waiting are read into the buffer and then wiped by Reset below, so
                // leftover input does not reach the first reply.
                int recBytes = _SerialPort.BytesToRead;
                if (recBytes > 0)
                {
                    int bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, Math.Min(recBytes, _DataBuffer.Length - _CurrentPosition));
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred while reading data from serial port", ex);
            }

            //Reset local data
            Reset();

            FrameProcessStatus status = FrameProcessStatus.None;
           
            // Each pass handles one state; only _StopMaster ends the loop.
            while (!_StopMaster)
            {
                try
                {
                    switch (_SendState)
                    {
                        case XTERS232RequestState.None:
                            // The error code is cleared for each new request, so a failure from
                            // the previous request is not reported again.
                            if (_RequestQueue.Count > 0)
                            {
                                _SendState = XTERS232RequestState.Ready;
                                //Reset error code
                                _ErrorCode = 0u;
                            }
                            else
                                Thread.Sleep(5);
                            break;
                        case XTERS232RequestState.Ready:
                            // When GetNextRequest yields nothing, the loop goes back to None and
                            // skips the short sleep at the end of the pass.
                            CurrentRequest = GetNextRequest();
                            if (CurrentRequest == null)
                            {
                                _SendState = XTERS232RequestState.None;
                                continue;
                            }
                            else
                                _SendState = XTERS232RequestState.Send;
                            break;
                        case XTERS232RequestState.Send:
                             try
                             {
                                // initialize traffic logging
                                _CurrTrafficData = new IOBuffer();
                                // Send clears the buffer and writes the request; a Win32Exception
                                // rethrown from it skips the timer and moves to Completed.
                                Send();
                                //set the timeout for getting response back,,which is "1000 ms's" or whatever specified by user
                                _ResponseFrame = new XTERS232Frame();

                                // A request-specific delay replaces the channel timeout; the timer
                                // starts after Send returns, so the Delay that Send sleeps is not
                                // counted against it.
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
                                     //Indicate to the client that we failed due to write failure
                                    var asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                                    // The write failure is recorded on the result here; Respond
                                    // later adds the status and the traffic entry.
                                    asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                    asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                   _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                   _SendState = XTERS232RequestState.Completed;
                             }
                             break;
                        case XTERS232RequestState.Receive:
                            // While time remains, each pass reads whatever has arrived and feeds
                            // it to the parser.
                            if (!_Timer.IsExpired)
                            {
                                //if there is data...
                                try
                                {
                                    int recBytes = _SerialPort.BytesToRead;
                                    if (recBytes > 0)
                                    {
                                        // The parser is called until it completes or fails; on
                                        // NotEnoughData it waits 5 ms for more bytes and, if none
                                        // arrive, leaves the inner loop with the state still
                                        // Receive, so the next pass resumes in the same frame
                                        // state.
                                        int bytesRead = ReadIntoBuffer(recBytes);
                                        do
                                        {
                                            status = ProcessIncomingData();
                                            if (status == FrameProcessStatus.NotEnoughData)
                                            {
                                                // A full buffer cannot take more bytes, so the frame
                                                // is treated as an error and retried.
                                                if (_CurrentPosition >= _DataBuffer.Length)
                                                {
                                                    status = FrameProcessStatus.Error;
                                                    break;
                                                }
                                                //wait for more data
                                                Thread.Sleep(5);
                                                recBytes = _SerialPort.BytesToRead;
                                                if (recBytes > 0)
                                                {
                                                    bytesRead = ReadIntoBuffer(recBytes);
                                                }
                                                else
                                                    break;

                                            }
                                            else if (status == FrameProcessStatus.SlaveDeviceBusy)
                                            {
                                                _ErrorCode = 0x40910002u;
                                                _SendState = XTERS232RequestState.Completed;
                                            }
                                            else if (status == FrameProcessStatus.IllegalDataAddress)
                                            {
                                                _ErrorCode = 0x4090FFFEu;
                                                _SendState = XTERS232RequestState.Completed;
                                            }
                                        } while (status != FrameProcessStatus.Error && status != FrameProcessStatus.Completed);
                                        // Completed goes on to Respond; Error, from a checksum
                                        // mismatch, a rejected acknowledge or a full buffer, goes
                                        // to Retry.
                                        if (status == FrameProcessStatus.Completed)
                                        {
                                            _SendState = XTERS232RequestState.Completed;
                                        }
                                        if (status == FrameProcessStatus.Error)
                                        {
                                            _SendState = XTERS232RequestState.Retry;
                                        }
                                    }
                                    else
                                        Thread.Sleep(5);
                                }
                                catch (Win32Exception ex)
                                {
                                    // A read failure ends the request with BadCommunicationError
                                    // and no retry.
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = XTERS232RequestState.Completed;
                                }
                                catch (Exception ex) {
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                                    _SendState = XTERS232RequestState.Completed;
                                }
                            }
                            else
                            {
                                // A timeout without a complete frame is retried in the same way as
                                // a parse error.
                                _SendState = XTERS232RequestState.Retry;
                            }
                            break;
                        case XTERS232RequestState.Retry:
                            var result = CurrentRequest.AsyncResult as AsyncQueryResult;
                            // With NumberOfRetry 2 the request is sent three times: the failures
                            // at counts 0 and 1 raise RetryCount to 2, and the third failure goes
                            // to Completed with BadTimeout.
                            if (result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                //Indicate to the client that we failed operation
                                SetIOBufferResponse(false);

                                // Each failed attempt is logged as invalid traffic before the
                                // retry, and RetryDelay pauses the loop between attempts.
                                result.RetryCount++;
                                _ErrorCode = 0u;
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _SendState = XTERS232RequestState.Send;
                            }
                            else
                            {
                                _SendState = XTERS232RequestState.Completed;
                                _ErrorCode = FDAStatusCodes.BadTimeout;
                                //final retry complete
                                result.IsCompleted = true;
                            }
                            break;
                        case XTERS232RequestState.Completed:
                            // Respond reads the buffer and frame state left by the last attempt,
                            // so it must run before the next Send clears them.
                            Respond();
                            _SendState = XTERS232RequestState.None;
                            break;
                    }
                }
                catch (InvalidOperationException x)
                {
                    // An exception in any step ends the current request with BadCommunicationError
                    // rather than stopping the loop; Respond then runs on the next pass.
                    Log.ErrorException(x.Message, x);
                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                    _SendState = XTERS232RequestState.Completed;
                    Thread.Sleep(10);
                }
                catch (Exception x)
                {
                    Log.ErrorException("Error in command processing. Send State: " + _SendState.ToString(), x);
                    _ErrorCode = FDAStatusCodes.BadCommunicationError;
                    _SendState = XTERS232RequestState.Completed;
                    Thread.Sleep(10);
                }
                Thread.Sleep(1);
            }

            // The port is closed here when the loop ends, unless ReleaseChannel has already
            // released it.
            if (_SerialPort != null)
            {
                string portName = _SerialPort.PortName;
                try
                {
                    if (_SerialPort != null)
                    {
                        _SerialPort.Close();
                        _SerialPort.Dispose();
                        _SerialPort = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error while closing port " + portName, ex);
                }
                Log.Info("XTERS232 channel is closed for port " + portName);
            }

            // Cleared last, so waiters in Shutdown and ReleaseChannel continue only after the port
            // is closed.
            _IsRunning = false;
        }
        /// <summary>
        /// Reads at most the free space left in _DataBuffer and advances _CurrentPosition by the
        /// bytes actually read, returning 0 without reading when the buffer is full; with 10020
        /// bytes stored and 10 waiting, only 4 are read.
        /// </summary>
        private int ReadIntoBuffer(int recBytes)
        {
            int count = Math.Min(recBytes, _DataBuffer.Length - _CurrentPosition);
            if (count <= 0)
                return 0;
            int bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, count);
            _CurrentPosition += bytesRead;
            return bytesRead;
        }

        /// <summary>
        /// Send the request frame
        /// </summary>
		internal void Send()
        {
            try
            {
                // Clearing the pointers and returning the parser to STX before the write means the
                // reply is parsed from the start of the buffer.
                Reset();
                _FrameState = XTERS232FrameState.STX;
                // A closed port is reopened on each send.
                if (!_SerialPort.IsOpen)
                {
                    _SerialPort.Open();

                }
                if (CurrentRequest != null)
                {
                    byte[] request = CurrentRequest.Data as byte[];
                    // Data must be a byte array, and the whole array is written in one call.
                    _SerialPort.Write(request, 0, request.Length);

                    //traffic log
                    SetIOBufferRequest();

                    // Delay pauses after the write and before Run starts the response timer.
                    Thread.Sleep(CurrentRequest.Delay);
                }
            }
            catch (Win32Exception exception)
            {
                Log.ErrorException("Error while writing to serial port ", exception);
                // Rethrown so that Run can mark the request as failed.
                throw;
            }
        }
        /// <summary>
        /// Set the request in the TrafficLog queue
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] tmpBuff = null;
            // Logs bytes from the frame start up to the lower of the parse cursor and the received
            // count, never a negative length; with frame start 0, cursor 9 after a data skip and 7
            // bytes received, 7 bytes are logged.
            int data = Math.Max(0, Math.Min(_ProcessCursorPosition, _CurrentPosition) - _FrameStart);
            tmpBuff = new byte[data];
            Array.Copy(_DataBuffer,_FrameStart, tmpBuff,0,data);
            // The traffic data is written under the shared lock and then queued.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = tmpBuff;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Parse the response
        /// </summary>
        /// <returns></returns>
        protected FrameProcessStatus ProcessIncomingData()
        {
            // Each call consumes at most one field and returns More so the caller calls again;
            // _FrameState persists across calls, so a frame split over several reads resumes where
            // it stopped.
            switch (_FrameState)
            {
                case XTERS232FrameState.STX:
                    if (HasRequiredData(1))
                    {
                        // The first byte of a reply sets the frame start used for the checksum,
                        // the copied response and the traffic log.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.STX = _DataBuffer[_ProcessCursorPosition];
                        if (CurrentRequest != null)
                        {
                            byte[] request = CurrentRequest.Data as byte[];
                            // For requests whose bytes 2, 4 and 5 match these values, only a
                            // one-byte answer is expected: 0x06 completes the frame and any other
                            // byte is an error that leads to a retry.
                            if (request[2] == 0x57 && request[4] == 0xFF)
                            {
                                if (request[5] == 0x9D || request[5] == 0x9E || request[5] == 0x9F || request[5] == 0xA0 || request[5] == 0xA1
                                    || request[5] == 0xA2 || request[5] == 0xA4)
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
                        }
                        // Otherwise the byte opens a full frame whose fields follow in a fixed
                        // order.
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.ConstantZero;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.ConstantZero:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.ConstantZero = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.ReadWriteOperation;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.ReadWriteOperation:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.ReadWriteOperation = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.DataLength;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.DataLength:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataLength = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.ObjMSB;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.ObjMSB:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.ObjMSB = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.ObjLSB;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.ObjLSB:
                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.ObjLSB = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.Data;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.Data:
                    if (HasRequiredData(1))
                    {
                        // The data bytes are not read here; the cursor jumps DataLength minus 2
                        // ahead, for example from 6 to 10 when DataLength is 6, so the CRC state
                        // then waits until the skipped bytes and the checksum byte have arrived.
                        _ProcessCursorPosition = _ProcessCursorPosition + _ResponseFrame.DataLength - 2;
                        _FrameState = XTERS232FrameState.FrameCRC;
                        return FrameProcessStatus.More;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;

                    }
                case XTERS232FrameState.FrameCRC:
                    if (HasRequiredData(1))
                    {
                        // The checksum covers every byte from the frame start up to, but not
                        // including, the checksum byte, and is compared with a single byte read
                        // from the buffer.
                        int computedCRC16 = XTERS232Helper.XTERS232ComputeCRC(_DataBuffer, _FrameStart, _ProcessCursorPosition - _FrameStart);

                        //Get CRC from response
                        _ResponseFrame.FrameCRC = XTERS232Helper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 1);
                        _ProcessCursorPosition++;
                        
                        // A mismatch returns Error, which Run turns into a retry.
                        if (computedCRC16 != _ResponseFrame.FrameCRC)
                        {
                            _FrameState = XTERS232FrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        else
                        {
                            _FrameState = XTERS232FrameState.ETX;
                            return FrameProcessStatus.More;
                        }
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case XTERS232FrameState.ETX:
                    if (HasRequiredData(1))
                    {
                        // The end byte is stepped over; the frame keeps the object LSB read earlier.
                        _ProcessCursorPosition++;
                        _FrameState = XTERS232FrameState.Ready;
                        return FrameProcessStatus.Completed;
                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }
                default:
                    // Ready, Error and any other state throw here; Run's catch then ends the
                    // request with BadCommunicationError.
                    throw new Exception();
            }
        }


        /// <summary>
        /// Determines if the Request is valid
        /// </summary>
        /// <returns>true if valid message</returns>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            byte[] message = query.Data as byte[];

            // A request must be 4 to 256 bytes long and carry a valid CRC.
            if (message == null || message.Length == 0 || message.Length < 4 || message.Length > 256)
                return false;

            return XTERS232Helper.VerifyCRC(message);
        }

        /// <summary>
        /// Determines if we have the specified number of bytes in the buffer
        /// </summary>
        /// <param name="reqBytes">the number of require bytes</param>
        /// <returns>true if we have the specified number of bytes in the buffer</returns>
        protected bool HasRequiredData(int reqBytes)
        {
            // True when at least reqBytes unparsed bytes are buffered; with the cursor at 3 and 4
            // bytes received, one byte is available.
            return (_CurrentPosition - (_ProcessCursorPosition + reqBytes) >= 0);
        }

        /// <summary>
        /// Dispose of any resources
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The buffer and timer are dropped, so Reset and the request loop must not run
                // after disposal.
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
                _DataBuffer = null;
                _Timer = null;
                _MasterClosing = null;
            }
            base.Dispose(isDisposable);
        }

    }
}
