/*
 * Opens a serial port from named connection properties and runs a polling loop that sends queued
 * Modbus requests and collects their responses. Connect reads port, baud rate, parity, stop bits,
 * encryption and delay settings, opens the port and then calls Startup. Run is a state machine: it
 * takes a request from the queue, writes it in Send, reads and parses bytes until the timer
 * expires, retries up to the request's retry count, and finishes each request in Respond. Shutdown
 * and Dispose stop the loop through the shared _StopMaster and _IsRunning flags. The port, data
 * buffer, cursors and _IsEncryptedData are shared between these steps, and derived classes supply
 * the frame parsing.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using PRINENOR.Modbus;

#endregion

namespace SOLRELIO.Modbus
{
	/// <summary>
    /// This handles Modbus master connections over a serial port.
	/// </summary>
    public abstract class ModbusSerialChannelMaster : ModbusChannelBase
	{
		#region Class Variables and Attribute Definitions

        /// <summary>
        /// DEFAULTTIMEOUT is the fallback receive timeout in milliseconds. DEFAULTDELAY is both the
        /// default DELAY multiplier for the timeout formula in Connect and the longest time in
        /// milliseconds that Shutdown waits for Run to end.
        /// </summary>
        private const int DEFAULTTIMEOUT = 2000;
        private const int DEFAULTDELAY = 1000;

        /// <summary>
        /// Status code values that are wrapped in StatusCode for diagnostics, or stored in
        /// _ErrorCode and cast to the response status in Respond.
        /// </summary>
        private const uint BadSerialPortCode = 0x80050000u;
        private const uint BadNoCommunicationCode = 0x800A0000u;
        private const uint IncompatibleSlaveDeviceCode = 0x40910002u;
        private const uint DynamicAddressFailureCode = 0x4090FFFEu;

        /// <summary>
        /// Connect sets this from ISENCRYPTED. Send and the Receive timeout path change it for
        /// Bluetooth-forwarded requests. While it is true, outgoing frames are encrypted before the
        /// write and incoming bytes are decrypted as they are read.
        /// </summary>
        private bool _IsEncryptedData = false;

        /// <summary>
        /// Derived classes parse the bytes in _DataBuffer. The FrameProcessStatus returned decides
        /// whether Run reads more bytes, completes, retries or fails the request. ProcessFC100 is
        /// used instead when the byte at index 1 equals SOLRELIOConstant.CCMFunctionCode.
        /// </summary>
        protected abstract FrameProcessStatus ProcessIncomingData();

        protected abstract FrameProcessStatus ProcessFC100();

        protected abstract FrameProcessStatus ValidateIncomingModbusFrame(ModbusFrame ResponseFrame, IChannelQuery RequestFrame);

		/// <summary>
		/// Holds the last exception message caught in Connect so it can be logged and placed in
		/// DiagnosticInfo.Data. It stays empty when nothing failed.
		/// </summary>
		private string _ExceptionMessage = string.Empty;

		#endregion
		
		#region Constructors and Destructor

		/// <summary>
		/// Creates a new instance of <see cref="ModbusSerialChannelMaster"/>.
		/// </summary>
		public ModbusSerialChannelMaster()
		{

		}

        /// <summary>
        /// Creates a new instance of <see cref="ModbusSerialChannelMaster"/>.
        /// Initialize Serial Port.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public ModbusSerialChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            // The guard checks that the four serial keys are present. CONNECTIONTYPE is read on
            // the next line without that check.
            Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", "PORT", "BAUDRATE", "PARITY", "STOPBITS");
            // The channel name is the connection type followed by the port name. For example, a
            // connection type "RTU" on port "COM3" gives "RTUCOM3".
            _Name = _ConnectionProperties["CONNECTIONTYPE"].ToString() + _ConnectionProperties["PORT"].ToString();
        }

        /// <summary>
        /// Asks the run loop to stop and waits at most DEFAULTDELAY (1000 ms) for it to clear
        /// _IsRunning. If Run is still busy after that, the method returns anyway, and the port may
        /// still be in use.
        /// </summary>
        public override void Shutdown()
        {
            // Run checks this flag once per loop pass. It leaves the loop and closes the port only
            // after the current state step returns.
            _StopMaster = true;

            // Polls every 10 ms. With the 1000 ms limit, this gives about 100 checks before it
            // gives up.
            HiPerfTimer t = new HiPerfTimer();
            t.Start(DEFAULTDELAY);
            while (_IsRunning && !t.IsExpired)
            {
                // idle while we wait for run loop to stop
                Thread.Sleep(10);
            }
            // This is logged whether the loop actually stopped or the wait timed out.
            Log.Info("Shutting down the serial port master");
        }

        /// <summary>
        /// Gets or sets the transmission mode.
        /// </summary>
        public int TransmissionMode
        {
            // Connect reads this value to choose the data bits and the timeout formula. Respond
            // and SetIOBufferResponse read it to decode frames. It should therefore be set before
            // Connect.
            get
            {
                return base._TransmissionMode;
            }
            set
            {
                base._TransmissionMode = value;
            }
        }
		#endregion

		#region Operations

        /// <summary>
        /// Used to start the communication channel. 
        /// </summary>
        /// <remarks>
        /// A Server Configuration can only have one Connection Startup object defined.  In the case of 
        /// the ModbusSerialChannel, it is a desired behavior to start attempt to connect to the 
        /// serial port when the Server is started or the Config is activated.  Anticipating the 
        /// addition of other output parameters, this method returns a DiagnosticInfo object to provide for
        /// that possibility.
        /// </remarks>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Null or empty properties make Connect throw rather than return a status. Later
            // failures are reported through the returned status and diagnosticInfo.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                throw new ArgumentNullException("connectionProperties");
            }

            byte parity;
            byte stopBits;
            uint baudRate = 0;
            string portName = string.Empty;
            string activityMessage = string.Empty;

            // A missing PORT key returns plain Bad without building a diagnostic message. Unlike
            // the other failures in Connect, this path does not reach Startup.
            if (!_ConnectionProperties.ContainsKey("PORT"))
            {
                Log.Info("Port is not available");
                return diagnosticInfo.StatusCode = StatusCode.Bad;
            }

            try
            {
                
                portName = _ConnectionProperties["PORT"];
                
                // Both early returns here leave the port unopened and skip Startup.
                if (!CheckPortExist(portName))
                {
                    diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);

                    Log.WriteExceptionMessage(string.Format("Port {0} is in invalid state/doesn't exist.", portName));
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, string.Format("Port {0} is in invalid state/doesn't exist.", portName));
                    return diagnosticInfo.StatusCode;
                }
                else if (!ComPortHelper.IsInUse(portName))
                {
                    // This branch is taken when ComPortHelper.IsInUse returns false. The message
                    // includes the connection properties as an activity-log string.
                    diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);
                    Log.WriteExceptionMessage(string.Format("Access to the Port '{0}' is denied", portName));
                    activityMessage = string.Format("Access to the Port '{0}' is denied", portName);
                    activityMessage += "\r\nPort Attributes: \r\n";
                    activityMessage += NamedProperties.ToActivityLogString(_ConnectionProperties);
                    activityMessage += "\r\n";
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, activityMessage);
                    return diagnosticInfo.StatusCode;
                }
            }
            catch (Exception ex)
            {
                // An exception during the port checks is recorded but does not return, so Connect
                // still goes on to build and open the port.
                activityMessage = string.Format("Serial port {0} is invalid.", portName);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);
            }

            try
			{
                // Conversion errors here are logged and rethrown. Connect then throws, the port is
                // not created, and Startup is not called, because the finally block belongs only
                // to the next try.
                baudRate = Convert.ToUInt32(_ConnectionProperties["BAUDRATE"]);
                parity = Convert.ToByte(_ConnectionProperties["PARITY"]);
                stopBits = Convert.ToByte(_ConnectionProperties["STOPBITS"]);
                // A missing or empty ISENCRYPTED value comes through as a null or empty string;
                // either is taken as false.
                _IsEncryptedData = !string.IsNullOrEmpty(_ConnectionProperties["ISENCRYPTED"]) && Convert.ToBoolean(_ConnectionProperties["ISENCRYPTED"]);
            }
            catch (Exception ex)
            {
                Log.Error("Error while initializing modbus channel. " + ex.Message);
                throw;
            }

            try
            {
                Parity parityBits = System.IO.Ports.Parity.None;
                StopBits numParityBits = System.IO.Ports.StopBits.One;

                // Values other than 0, 1 or 2 keep Parity.None. In the next switch, stop-bit
                // values other than 1 or 2 keep StopBits.One.
                switch (parity)
                {
                    case 0:
                        parityBits = System.IO.Ports.Parity.None;
                        break;
                    case 1:
                        parityBits = System.IO.Ports.Parity.Odd;
                        break;
                    case 2:
                        parityBits = System.IO.Ports.Parity.Even;
                        break;

                }

                // The variable named numParityBits holds the stop-bit setting passed to the
                // SerialPort constructor.
                switch (stopBits)
                {
                    case 1:
                        numParityBits = System.IO.Ports.StopBits.One;
                        break;
                    case 2:
                        numParityBits = System.IO.Ports.StopBits.Two;
                        break;
                }

                // The constructor passes 8 data bits, and the initializer then replaces them: RTU
                // keeps 8, and any other mode uses 7.
                _SerialPort = new SerialPort(portName, (int)baudRate, parityBits, 8, numParityBits)
                {
                    DataBits = (_TransmissionMode == ModbusTransmissionMode.Rtu) ? 8 : 7
                };

				// Pauses 50 ms between creating the port object and computing the timeout.
				Thread.Sleep(50);

				// This is the time in seconds for 10 bits, about one character, at the configured
				// baud rate. At 9600 baud it is 10 / 9600 ≈ 0.0010417.
				float silentTime = (float)10 / _SerialPort.BaudRate;

                int timeOutPeriod = DEFAULTTIMEOUT;
                int delay = DEFAULTDELAY;

                // A non-empty DELAY replaces the default 1000. Convert.ToInt16 accepts values up
                // to 32767; a larger value throws, and the general catch below turns that into
                // BadSerialPortCode.
                if (!string.IsNullOrEmpty(_ConnectionProperties["DELAY"]))
                {
                    delay = Convert.ToInt16(_ConnectionProperties["DELAY"]);
                }

                if (_TransmissionMode == ModbusTransmissionMode.Ascii) 
                { 
                    // ASCII example with delay 1000 at 9600 baud: 1000 × (0.0010417 + 1) ≈ 1001
                    // ms. That gives _TimeoutPeriod = 1201 ms.
                    timeOutPeriod = (int)(delay  * (silentTime + 1));
                }
                else if (_TransmissionMode == ModbusTransmissionMode.Rtu)
                {
                    // RTU multiplies the character time by 257 (silentTime + 256 × silentTime).
                    // With delay 1000 at 9600 baud: 1000 × 0.26771 ≈ 267 ms. That gives
                    // _TimeoutPeriod = 467 ms.
                    timeOutPeriod = (int)(delay  * (silentTime + (silentTime * 256)));
                }

                // 200 ms is added on top of the computed value. If the mode is neither ASCII nor
                // RTU, the result is DEFAULTTIMEOUT + 200 = 2200 ms.
                _TimeoutPeriod = timeOutPeriod + 200;

                _SerialPort.DtrEnable = true;
                _SerialPort.RtsEnable = true;
                _SerialPort.DiscardNull = false;
                _SerialPort.Handshake = Handshake.None;
                Log.Debug(string.Format("Opening modbus serial port {0}.", portName));

                // The port was just constructed, so it is normally closed here. Open is where
                // access and I/O failures arise, and the catch blocks below handle them.
                if (!_SerialPort.IsOpen)
                {
                    _SerialPort.Open();
                    Log.Debug(string.Format("Modbus Serial port {0} opened successfully.", portName));
                }
			}
            catch(UnauthorizedAccessException ex)
            {
                // For access failures, the exception text and the connection properties go into
                // the activity message returned in diagnosticInfo.
                activityMessage = ex.Message;
                activityMessage += "\r\nPort Attributes: \r\n";
                activityMessage += NamedProperties.ToActivityLogString(_ConnectionProperties);
                activityMessage += "\r\n";
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);
            }
            catch (IOException ex)
            {
                activityMessage = string.Format("Port {0} is in invalid state/doesn't exist.", portName);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);
            }
            catch (Exception ex)
            {
                activityMessage = string.Format("Serial port {0} is invalid.", portName);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(BadSerialPortCode);
            }
			finally
			{
                
                // On any failure status, diagnosticInfo is rebuilt with the SerialPortNotOpen
                // error, the property string and the exception message. Its status code is kept,
                // so it is what Connect returns.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    Log.Error("Error Message:" + activityMessage.ToString() + "Exception :" + _ExceptionMessage);
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, Namespace.Connection, SerialPortErrors.SerialPortNotOpen, activityMessage);
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                    
                }

                // Startup runs even when opening failed. After a 100 ms pause, the channel's
                // processing starts regardless of the returned status.
                Thread.Sleep(100);
                Startup();
                
			}
            
            return diagnosticInfo.StatusCode;
            
		}

        /// <summary>
        /// Check port in already avaiable port list
        /// </summary>
        /// <param name="portName">port name</param>
        private bool CheckPortExist(string portName)
        {
            // GetPortNames lists the ports present on the machine. The match is an exact,
            // case-sensitive string comparison, so "com3" does not match "COM3".
            List<string> availablePorts = new List<string>(SerialPort.GetPortNames());
            if (availablePorts.Contains(portName))
                return true;
            return false;
        }

        /// <summary>
        /// Sends the request over the serial port.
        /// </summary>
        internal void Send()
        {
            try
            {
                // Reset and the None frame state prepare the receive side before the write, so the
                // parser starts from a fresh frame for this request.
                Reset();
                _FrameState = ModbusFrameState.None;

                if (!_SerialPort.IsOpen)
                {
                    _SerialPort.Open();
                }

                // With no current request, only the reset and the port opening happen, and nothing
                // is written.
                if (CurrentRequest != null)
                {
                    var dataFrame = CurrentRequest.Data as byte[];
                    // Encryption uses the flag value from before this request's
                    // Bluetooth-forwarding check. The check below changes the flag for decrypting
                    // the reply and for later sends, not for this write.
                    if (_IsEncryptedData)
                    {                       
                        VAModbusBluetoothEncryption.Encrypt_Packet(ref dataFrame);
                    }

                    // For forwarded requests, the request's encryption setting replaces the
                    // channel flag.
                    if (CurrentRequest.Context.BTFWDEncryptionInformation.IsFWDViaBluetooth)
                    {
                        if (CurrentRequest.Context.BTFWDEncryptionInformation.IsEncryptionRequired == false)
                        {
                            _IsEncryptedData = false;
                        }
                        if (CurrentRequest.Context.BTFWDEncryptionInformation.IsEncryptionRequired == true)
                        {
                            _IsEncryptedData = true;
                        }
                    }

                    // The whole frame is written in one call. SetIOBufferRequest then records the
                    // request in the current traffic entry that Run created just before calling
                    // Send.
                    _SerialPort.Write(dataFrame, 0, dataFrame.Length);
                    SetIOBufferRequest();

                    // The request's own delay blocks the run loop after the write. The receive
                    // timer only starts once Send returns.
                    Thread.Sleep(CurrentRequest.Delay);
                }
            }
            catch (Win32Exception ex)
            {
                // Rethrown so that Run's Send case can fail this request with BadSerialPortCode
                // instead of waiting for a response.
                Log.ErrorException("Error while writing to serial port ",  ex);
                throw;            
            }
        }

        /// <summary>
        /// Set Response IO buffer
        /// </summary>
        /// <param name="isValid"></param>
        protected override void SetIOBufferResponse(bool isValid)
        {
            // Getting received frame form the data buffer
            byte[] data = null;

            // The frame spans _FrameStart up to _ProcessCursorPosition. For example, a start of 0
            // and a cursor of 8 give an 8-byte RTU frame.
            int frameSize = _ProcessCursorPosition - _FrameStart;
            if (_TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                // ASCII frames are converted to binary starting one byte past the frame start,
                // over frameSize − 5 characters, so only the converted bytes are recorded.
                data = ModbusHelper.ConvertAsciiToRtu(_DataBuffer, (_FrameStart + 1), frameSize - 5);
            }
            else
            {
                data = new byte[frameSize];
                Array.Copy(_DataBuffer, _FrameStart, data, 0, frameSize);
            }
            // Inserting data to traffice queue
            lock (_TrafficeQueueLock)
            {
                // The response fields are written under the traffic queue lock because the same
                // IOBuffer is then enqueued and may be read elsewhere.
                _CurrTrafficData.ResponseData.Data = data;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            // This is called once for each retried attempt and once more from Respond. Each
            // attempt therefore produces its own traffic record.
            EnqueueChannelTrafficData();

        }

		/// <summary>
		/// The thread used to send requests and poll for responses. 
		/// </summary>
		protected override void Run()
		{
            // Shutdown waits on _IsRunning, which is cleared only at the very end of this method
            // after the port is closed.
            _IsRunning = true;
            _ThreadStarted = true;
            FrameProcessStatus retValue;
			
			#region Clear all data if any in Read Buffer

			// Bytes already waiting in the port are read out before the first request so they are
			// not parsed as its response. A read error is only logged.
			try
			{
				int bytes = _SerialPort.BytesToRead;

				if (bytes > 0)
				{
					_SerialPort.Read(_DataBuffer, _CurrentPosition, bytes);
				}
			}
			catch (Exception ex)
			{
                Log.ErrorException("Exception occurred while reading data from serial port", ex);
			}

			#endregion

            // Reset runs after the read-out so the parser starts clean.
            Reset();

            retValue = FrameProcessStatus.None;

			// Loop until we are signaled to stop
			// _StopMaster is set by the IOCommunicationManager when the connection is deactivated

			while (!_StopMaster)
			{
				try
				{
					// Each loop pass runs one state step. The usual path is None → Ready → Send →
					// Receive → Completed → None. Receive goes to Retry on a parse error or a
					// timeout, and Retry goes back to Send or on to Completed.
					switch (_SendState)
					{
                        #region None

						// The queue count is only a hint; Ready may still find nothing and fall
						// back to None. The error code is cleared here so a new request starts
						// without the previous one's status.
						case ModbusMasterRequestState.None:
							// Check queue for pending request
							if (_RequestQueue.Count > 0)
							{
                                _SendState = ModbusMasterRequestState.Ready;
                                _ErrorCode = 0;
							}
							else
							{
								// sleep 
								Thread.Sleep(5);
							}
							break;

                        #endregion

                        #region Ready

						// GetNextRequest supplies the request that Send, Receive, Retry and
						// Respond all read through CurrentRequest.
						case ModbusMasterRequestState.Ready:
                            // Then try to get an object from the queue
							CurrentRequest = GetNextRequest();

							if (CurrentRequest == null)
							{
								// Nothing in the queue to send, start over
								_SendState = ModbusMasterRequestState.None;
								continue;
							}

							_SendState = ModbusMasterRequestState.Send;
							
							break;

                        #endregion

                        #region Send

						// Each attempt, including every retry, gets a new IOBuffer, so the request
						// and response of one attempt stay together.
						case ModbusMasterRequestState.Send:
							// send the current request
							try
							{
                                // The response frame is replaced after the write, ready for the
                                // Receive state.
                                _CurrTrafficData = new IOBuffer();
								Send();

								_ResponseFrame = new ModbusFrame();

                                // A request-specific SpecialRequiredDelay takes the place of the
                                // computed _TimeoutPeriod as the receive window. It is not added
                                // to it.
                                if (CurrentRequest.Context.SpecialRequiredDelay > 0)
                                {
                                    _Timer.Start(CurrentRequest.Context.SpecialRequiredDelay);
                                }
                                else
                                {
                                    _Timer.Start(_TimeoutPeriod);
                                }
                                _SendState = ModbusMasterRequestState.Receive;
							}
                            catch (Win32Exception)
                            {
                                // A failed write fails the request at once and skips the retry
                                // logic. The DiagnosticInfo is built from _ErrorCode before that
                                // field is set to BadSerialPortCode, so it carries the value the
                                // code held before this line.
                                AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;

                                // ERROR_ACCESS_DENIED
                                // ERROR_FILE_NOT_FOUND
                                // ERROR_INVALID_HANDLE
                                result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                _ErrorCode = BadSerialPortCode;
                                
                                _SendState = ModbusMasterRequestState.Completed;
                                
                            }
							break;

                        #endregion

                        #region Receive

						// The request stays in Receive until the parser reports a final status or
						// the timer expires. Partial frames are kept in _DataBuffer across passes.
						case ModbusMasterRequestState.Receive:
							// check for response or timeout
							if (!_Timer.IsExpired)
							{
								// process serial port data
								try
								{
									// New bytes are appended at _CurrentPosition, so a frame can
									// be built up over several reads.
									int bytes = _SerialPort.BytesToRead;

									if (bytes > 0)
									{
										// Read may return fewer bytes than BytesToRead reported.
										// Only bytesRead advances the cursor.
										int bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, bytes);
                                        if(bytesRead > 0 && _IsEncryptedData==true)
                                        {
                                            // Only the bytes that just arrived are decrypted.
                                            VAModbusBluetoothEncryption.Decrypt_Packet(ref _DataBuffer, _CurrentPosition);
                                        }
										// update new data data
										_CurrentPosition += bytesRead;

                                        // The loop keeps parsing while more bytes keep arriving.
                                        // It also ends when NotEnoughData finds nothing new to
                                        // read, and the request then stays in Receive.
                                        do
                                        {
                                            // The byte at index 1 is the function code position in
                                            // the frame. When it equals the CCM function code,
                                            // ProcessFC100 is used instead of the general parser.
                                            if (_DataBuffer[1] == SOLRELIOConstant.CCMFunctionCode)
                                            {
                                                retValue = ProcessFC100();
                                            }
                                            else
                                            {
                                                retValue = ProcessIncomingData();
                                            }

                                            // The parser is asked again after a 5 ms pause that
                                            // lets more bytes arrive, so one pass can complete a
                                            // frame that came in pieces.
                                            if (retValue == FrameProcessStatus.NotEnoughData)
                                            {
                                                // read more bytes
                                                Thread.Sleep(5);
                                                bytes = _SerialPort.BytesToRead;
                                                // With nothing new to read, the loop ends. The outer
                                                // loop returns to Receive until the timer runs out.
                                                if (bytes <= 0)
                                                {
                                                    break;
                                                }

                                                bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, bytes);
                                                if (bytesRead > 0 && _IsEncryptedData == true)
                                                {
                                                    VAModbusBluetoothEncryption.Decrypt_Packet(ref _DataBuffer, _CurrentPosition);
                                                }
                                                _CurrentPosition += bytesRead;
                                            }
                                            else if (retValue == FrameProcessStatus.SlaveDeviceBusy)
                                            {
                                                // A SlaveDeviceBusy status ends the do-while loop, so
                                                // the exception byte is not parsed again.
                                                _ErrorCode = IncompatibleSlaveDeviceCode;
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                            else if (retValue == FrameProcessStatus.IllegalDataAddress)
                                            {
                                                // IllegalDataAddress also marks the request
                                                // finished, with DynamicAddressFailureCode as its
                                                // status.
                                                _ErrorCode = DynamicAddressFailureCode;
                                                _SendState = ModbusMasterRequestState.Completed;
                                            }
                                        } while (retValue != FrameProcessStatus.Error && retValue != FrameProcessStatus.Completed && retValue != FrameProcessStatus.SlaveDeviceBusy);

									    // Completed goes straight to Respond. Error goes to Retry,
									    // which resends the request or gives up, depending on the
									    // retry count.
									    if (retValue == FrameProcessStatus.Completed)
                                        {
    										_SendState = ModbusMasterRequestState.Completed;
    									}
    									// Only Error triggers a retry here. An unfinished frame
    									// keeps waiting in Receive.
    									if (retValue == FrameProcessStatus.Error)
                                        {
    										_SendState = ModbusMasterRequestState.Retry;
    									}
                                    }
                                    else
                                    {
                                        // wait for data to arrive
                                        Thread.Sleep(5);
                                    }
								}
                                catch (Win32Exception ex)
								{
                                    // A read failure fails the request with BadSerialPortCode and
                                    // skips any remaining retries.
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    _ErrorCode = BadSerialPortCode;
                                    _SendState = ModbusMasterRequestState.Completed;
								}
                                catch(Exception ex)
                                {
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    _ErrorCode = BadSerialPortCode;
                                    _SendState = ModbusMasterRequestState.Completed;
								}

								break;
							}
                            

                            // timed out - fall through to retry!
                            _SendState = ModbusMasterRequestState.Retry;

                            /*************** BT - FWD *************************/

                            if (CurrentRequest.Context.BTFWDEncryptionInformation.IsFWDViaBluetooth)
                            {
                                // On a timeout, the encryption flag for forwarded requests is set
                                // opposite to the request's IsEncryptionRequired, so the retry in
                                // the Retry state uses the other setting. Send sets the flag back
                                // from the request before decrypting the next reply.
                                if (CurrentRequest.Context.BTFWDEncryptionInformation.IsEncryptionRequired == false)
                                {
                                    _IsEncryptedData = true;
                                }
                                if (CurrentRequest.Context.BTFWDEncryptionInformation.IsEncryptionRequired == true)
                                {
                                    _IsEncryptedData = false;
                                }
                            }

							break;

                        #endregion

                        #region Retry

						// Example with NumberOfRetry = 2: the first attempt fails and RetryCount
						// goes 0 → 1, the second attempt fails and it goes 1 → 2, and the third
						// attempt fails with 2 < 2 false. That is three sends in all, ending with
						// BadNoCommunicationCode.
						case ModbusMasterRequestState.Retry:
                            AsyncQueryResult res = CurrentRequest.AsyncResult as AsyncQueryResult;

							// Check to see if the current request retry count <
							// the retry counter value passed, if it is, increment the 
							// the retry count and submit the request again.
							if (res.RetryCount < CurrentRequest.Context.NumberOfRetry)
							{
								// Until we have a robust way to use request
								// all data goes into the one box and will be deleted
								// if retried so write it before we retry
								SetIOBufferResponse(false);

								// The counter is kept on the request's AsyncQueryResult, so it
								// belongs to that request and not to the channel.
								res.RetryCount++;
								_ErrorCode = 0;

                                // The request's RetryDelay blocks the whole run loop before the
                                // resend, including all other queued requests.
                                Thread.Sleep(CurrentRequest.RetryDelay);

								_SendState = ModbusMasterRequestState.Send;
							}
							else
							{
								// retry failed, move onto next request
								_SendState = ModbusMasterRequestState.Completed;
                                // Respond later copies this code into the response status.
                                _ErrorCode = BadNoCommunicationCode;
                                res.IsCompleted = true;
							}

							break;

                        #endregion

                        #region Completed

						// Every path ends here. Respond builds the response and marks the result
						// completed, and then the loop looks at the queue again.
						case ModbusMasterRequestState.Completed:
							Respond();
							_SendState = ModbusMasterRequestState.None;
                            
							break;

                        #endregion
					}
				}
                catch (InvalidOperationException ex)
                {
                    // Any exception thrown out of a state step fails the current request instead
                    // of stopping the loop. The 10 ms pause keeps a repeating failure from
                    // spinning.
                    Log.ErrorException(ex.Message, ex);
                    _SendState = ModbusMasterRequestState.Completed;
                    Thread.Sleep(10);
                }
				catch (Exception ex)
				{
					Log.ErrorException("Error in modbus processing ", ex);
                    _SendState = ModbusMasterRequestState.Completed;    // fail out this request
					Thread.Sleep(10);
				}

				// call sleep to keep from looping endlessly
				Thread.Sleep(1);
			}

			// shutting down
            string portName = _SerialPort.PortName;
			// The port is closed only after the loop ends. A close error is logged and does not
			// stop _IsRunning from being cleared.
			try
			{
				// close port
				_SerialPort.Close();
			}
			catch (Exception ex)
			{
				Log.ErrorException("Error while closing port " + portName, ex);
			}

	        Log.Info("Modbus channel is closed for port " + portName);
			// Clearing this flag last lets Shutdown's wait finish only after the port has been
			// closed.
			_IsRunning = false;
		}

        /// <summary>
        /// The response data is copied only when the parser left the frame in the Ready state. A
        /// frame shorter than 5 bytes is still copied, but it is marked invalid. Missing data, or
        /// data under 5 bytes, sets a BadNoCommunicationCode diagnostic. The response status is
        /// always _ErrorCode, so a request that failed with a code still reports it even if data
        /// exists.
        /// </summary>
        protected void Respond()
        {
            bool isValid = true;
            AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;
            // If the frame never reached Ready, for example after a timeout, Response.Data keeps
            // whatever it already held.
            if (_FrameState == ModbusFrameState.Ready)
            {
                int frameSize = _ProcessCursorPosition - _FrameStart;
                
                // Example: a start of 4 and a cursor of 8 give frameSize 4, so the response is
                // marked invalid.
                if (frameSize < 5)
                {
                    isValid = false;
                    Log.Info("Couldn't read complete data...");
                }

                // The same decoding as SetIOBufferResponse: ASCII is converted starting one byte
                // past the frame start over frameSize − 5 characters, and RTU bytes are copied as
                // they are.
                if (_TransmissionMode == ModbusTransmissionMode.Ascii)
                {
                    result.Response.Data = ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, frameSize - 5);
                }
                else
                {
                    result.Response.Data = new byte[frameSize];
                    Array.Copy(_DataBuffer, _FrameStart, result.Response.Data, 0, frameSize);
                }
            }
            // This check applies whether or not a frame was copied above, so it also covers
            // timeouts that left Data null.
            if (result.Response.Data == null || result.Response.Data.Length < 5)
            {
                 isValid = false;
                 result.Response.DiagnosticInfo = new DiagnosticInfo(BadNoCommunicationCode);
                 result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Modbus IO Operation.";
            }
            
            SetIOBufferResponse(isValid);
            // A value of 0 stored by Ready or Retry becomes the response's status code unless a
            // failure path set another code.
            result.Response.StatusCode = (StatusCode)_ErrorCode;
            result.IsCompleted = true;
        }

        /// <summary>
        /// Shorthand to the available data in Read Buffer.
        /// </summary>
        /// <param name="reqBytes"></param>
        protected bool HasRequiredData(int reqBytes)
        {
            // True when at least reqBytes unparsed bytes lie between the parse cursor and the
            // write position. Example: with _CurrentPosition 10 and _ProcessCursorPosition 6,
            // reqBytes 4 gives 0 (true) and reqBytes 5 gives −1 (false).
            return (_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0;
        }

		#endregion

		#region IDisposable Members

        /// <summary>
        /// Only the disposing path does any work. It calls Shutdown so the run loop is asked to
        /// stop and given up to 1000 ms before the port is disposed and the field cleared.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Make sure the background thread stops
                Shutdown();
                // free managed resources
                if (_SerialPort != null)
                {
                    // The port is disposed after Shutdown waits for the run loop to stop.
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }
            }
        }

		#endregion

    }
}
