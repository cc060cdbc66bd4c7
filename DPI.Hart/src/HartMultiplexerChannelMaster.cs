/*
 * Runs HART requests over a multiplexer driver. Connect opens the driver on the configured port
 * and baud rate and then calls base.Start. Run loops as a state machine that moves each request
 * from None through Ready, Send and Receive to Retry or Completed. Send hands the request bytes to
 * the driver and keeps the driver's result in _CommandResult; Receive strips leading 0xFF bytes
 * from that result, parses it and checks it for busy or delayed-response status.
 * OnDRRequestExecution also writes Run's state field, when the lazily created delayed-response
 * manager raises its event. ReleaseChannel, once the last reference goes, and Shutdown close the
 * driver and stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;

using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;
using SOLRELIO.MUXDriver;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HartMultiplexerChannelMaster runs the HART channel master
    /// over a multiplexer driver
    /// </summary>
    public class HartMultiplexerChannelMaster : HartChannelMaster
    {
        /// <summary>
        /// Status stored in the response and in _ErrorCode when no reply data came back and the
        /// driver's port reports an exception message.
        /// </summary>
        private const uint BadConnectionClosed = 0x80AE0000;
        /// <summary>
        /// Left in _ErrorCode by the Retry state when it gives up without a usable reply.
        /// </summary>
        private const uint BadTimeout = 0x800A0000;

        /// <summary>
        /// Created by Connect; RunException, ReleaseChannel and Shutdown close it.
        /// </summary>
        private HartMuxDriver _Communication = null;
        /// <summary>
        /// Result of the last driver Send; Receive reads its Data as the reply to the current
        /// request.
        /// </summary>
        private CommandResult _CommandResult = null;
        /// <summary>
        /// Reply window started in the Send state; Receive parses a reply only while it has not
        /// expired, and otherwise moves to Retry.
        /// </summary>
        private HiPerfTimer _MuxTimer = new HiPerfTimer();
        private LongAddress _CommunicationAddress = new LongAddress(0x00, 0x00, new byte[] { 0x00, 0x00, 0x00 });
        /// <summary>
        /// Created on the first busy or delayed-response-running reply and disposed when that cycle
        /// ends; its DRRequestExecution event calls OnDRRequestExecution.
        /// </summary>
        private IDelayedResponseManager _DRResponseManager = null;

        public HartMultiplexerChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Status starts Good and only the failed-open branch lowers it; the finally block uses
            // it to decide whether to log and attach the message.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = SOLRELIO.Common.StatusCode.Good; ;

            // Missing or empty properties return Bad before any driver is created.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                Log.Error(string.Format("HartMultiplexerChannelMaster :: Connect ConnectionProperties Length is {0}.",
                    _ConnectionProperties == null ? 0 : _ConnectionProperties.Count));
                return SOLRELIO.Common.StatusCode.Bad;
            }

            string message = string.Empty;
            string exception = string.Empty;

            string portName = string.Empty;
            int baudRate = 0;

            //Parameters are Port - COM Port, BaudRate
            portName = _ConnectionProperties[Constants.PORT];
            // This conversion sits before the try, so a non-numeric baud rate throws straight out
            // of Connect.
            baudRate = Convert.ToInt32(_ConnectionProperties[Constants.BAUDRATE]);

            try
            {
                _Communication = new HartMuxDriver(portName, baudRate, 0);

                //Open COM Port
                OpenResult openResult = _Communication.Open();

                if (openResult == OpenResult.Success)
                {
                    Log.Debug(string.Format("Port {0} opened successfully.", portName));

                }

                // base.Start is reached only after a successful open, so the request loop starts
                // with an open driver.
                if (openResult == OpenResult.Success)
                {
                    //Allow COM port to start
                    Thread.Sleep(200);
                    base.Start();
                }
                else
                {
                    // A failed open with an existing Port object is reported as
                    // BadCommunicationError, with the port name in the message.
                    if (_Communication != null && _Communication.Port != null)
                    {
                        message = string.Format("Port {0} is in invalid state/doesn't exist.", portName);
                        diagnosticInfo.StatusCode = SOLRELIO.Common.StatusCode.BadCommunicationError;
                    }
                }
            }
            finally
            {
                // If the driver constructor or Open throws, the status is still Good here, so
                // nothing is logged and the exception leaves Connect.
                if (!SOLRELIO.Common.StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    Log.Error("Error Message:" + message.ToString() + "Exception :" + exception);
                    // Rebuilt so the caller receives the message together with the status.
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, message);
                }
            }

            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Run
        /// </summary>
        protected override void Run()
        {
            // Counts Receive visits that found no reply data for a non-zero command. The Retry
            // state gives up once it passes 4 with no driver result, and a parsed reply of 3 or
            // more bytes resets it.
            int retryCount = 0;
            _IsRunning = true;
            // Declared outside the loop so the Retry state can still see the length of the last
            // reply.
            byte[] responseBytes = null;

            // Counts resends made by the Retry state when there is no driver result; it is local
            // to Run and is not reset between requests.
            Byte masterWriteLockCounter = 0;

            // Reused across requests; the Retry state reads frame.Data from the most recent
            // Unpack.
            HartFrame frame = new HartFrame();

            HartFrameState hartFrameState = HartFrameState.None;

            // Shutdown sets _StopMaster; leaving the loop clears _IsRunning, which Shutdown polls
            // before closing the driver.
            while (!_StopMaster)
            {
                //If channel has no request, sleeps
                switch (_HartRequestState)
                {
                    case HartRequestState.None:
                        if (_RequestQueue.Count > 0)
                        {
                            //Channel has request, move to Ready state
                            _HartRequestState = HartRequestState.Ready;
                        }
                        else
                        {
                            //No Request, sleep for 5ms
                            Thread.Sleep(5);
                        }
                        break;

                    case HartRequestState.Ready:
                        //Get next request from the Prio Queue
                        CurrentRequest = GetNextRequest();

                        //If no request
                        if (CurrentRequest == null)
                        {
                            _HartRequestState = HartRequestState.None;
                            // continue skips the 1 ms pause at the bottom, so the None state
                            // checks the queue again at once.
                            continue;
                        }

                        //Request available, move to Send operation
                        _HartRequestState = HartRequestState.Send;
                        break;

                    case HartRequestState.Send:
                        try
                        {
                            // A fresh traffic buffer for each send; Send fills its request half
                            // and SetIOBufferResponse its response half before queuing it.
                            _CurrTrafficData = new IOBuffer();

                            //Send request to device
                            Send();

                            // Send returns only after the request's post delay, so this window
                            // starts after that pause. A positive SpecialRequiredDelay replaces
                            // MasterWaitTime; zero or less uses MasterWaitTime.
                            if (CurrentRequest.Context.SpecialRequiredDelay > 0)
                            {
                                _MuxTimer.Start(CurrentRequest.Context.SpecialRequiredDelay);
                            }
                            else
                            { 
                                _MuxTimer.Start(MasterWaitTime);
                            }

                            //Device communication initiated, move to Recieve state
                            _HartRequestState = HartRequestState.Receive;
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            // Send logs and rethrows a write failure; the request then completes
                            // with BadCommunicationError and is not retried.
                            AsyncQueryResult asyncQueryResult = (CurrentRequest.AsyncResult as AsyncQueryResult);
                            asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo();
                            asyncQueryResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                            _ErrorCode = SOLRELIO.Common.StatusCode.BadCommunicationError.Code;
                            _HartRequestState = HartRequestState.Completed;
                        }
                        break;

                    case HartRequestState.Receive:

                        #region Receive Logic

                        var asyncResult = (CurrentRequest.AsyncResult as AsyncQueryResult);

                        //Do not read any bytes until byteToRead frames are received completely
                        if (_CommandResult == null || _CommandResult.Data == null)
                        {
                            // No reply data: a port exception message ends the request as a closed
                            // connection; otherwise a non-zero command goes to Retry, and command
                            // 0 completes at once with BadCommunicationError.
                            if (_Communication.Port != null && !String.IsNullOrEmpty(_Communication.Port.ExceptionMessage))
                            {
                                _HartRequestState = HartRequestState.Completed;
                                asyncResult.Response.StatusCode = _ErrorCode = BadConnectionClosed;
                                asyncResult.IsCompleted = true;
                                Thread.Sleep(100);
                            }
                            else
                            {
                                // This is the only path that raises retryCount, which the Retry
                                // state compares with 4.
                                if (_CommandNumber != 0)
                                {
                                    retryCount++;
                                    asyncResult.Response.StatusCode = StatusCode.BadCommunicationError;
                                    _HartRequestState = HartRequestState.Retry;
                                }
                                else
                                {
                                    asyncResult.Response.StatusCode = StatusCode.BadCommunicationError;
                                    _HartRequestState = HartRequestState.Completed;
                                }
                            }
                        }
                        else
                        {
                            //Recieve messages until timback timer expires
                            if (_MuxTimer.IsExpired == false)
                            {
                                try
                                {
                                    Array tempData = null;
                                    int dataLength;

                                    if (_CommandResult != null && _CommandResult.Data != null)
                                    {
                                        // Each element goes through Convert.ToByte, so any numeric
                                        // array type is accepted; an element above 255 throws
                                        // OverflowException, which the last catch hands to
                                        // RunException.
                                        tempData = (Array)_CommandResult.Data;
                                        responseBytes = new byte[tempData.Length];
                                        for (var i = 0; i < tempData.Length; i++)
                                        {
                                            responseBytes[i] = Convert.ToByte(tempData.GetValue(i));
                                        }

                                        // Replies of 0 to 2 bytes skip parsing and go to Retry,
                                        // where a separate branch resends them.
                                        if (responseBytes.Length >= 3)
                                        {
                                            // Counts the leading run of 0xFF preamble bytes among
                                            // indices 0 to 3 of the reply. Example: FF FF FF 86 ...
                                            // gives 3, so the copy starts at index 3.
                                            int preambleCount = 0;
                                            //Remove 255 from the response
                                            for (var i = 0; i <= 3 && i < responseBytes.Length; i++)
                                            {
                                                if (responseBytes[i] != 0xff)
                                                {
                                                    break;
                                                }
                                                preambleCount++;
                                            }

                                            // Example: a 20-byte reply with 3 leading 0xFF bytes
                                            // leaves a 17-byte frame, copied from index 3 into a
                                            // new array that then becomes _DataBuffer.
                                            dataLength = responseBytes.Length - preambleCount;

                                            byte[] tempCopyTRFSU = new byte[dataLength];
                                            Buffer.BlockCopy(responseBytes, preambleCount, tempCopyTRFSU, 0, tempCopyTRFSU.Length);

                                            //Read responseBytes into _DataBuffer
                                            _DataBuffer = tempCopyTRFSU;

                                            // The whole stripped reply is already in _DataBuffer;
                                            // the loop calls ProcessIncomingData again after 5 ms
                                            // pauses and leaves only on Completed or Error.
                                            do
                                            {
                                                hartFrameState = ProcessIncomingData();

                                                //Sleep until next byte arrives
                                                if (hartFrameState != HartFrameState.Completed)
                                                {
                                                    Thread.Sleep(5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            } while (hartFrameState != HartFrameState.Error
                                                       && hartFrameState != HartFrameState.Completed);

                                            //Frame completed, move to Completed state
                                            if (hartFrameState == HartFrameState.Completed)
                                            {
                                                _HartRequestState = HartRequestState.Completed;
                                            }

                                            //If any error, set request to Retry state
                                            if (hartFrameState == HartFrameState.Error)
                                            {
                                                _HartRequestState = HartRequestState.Retry;
                                            }

                                            // Reset whenever a reply of 3 or more bytes was
                                            // parsed, whatever the frame state.
                                            retryCount = 0;

                                            // Unpacked apart from ProcessIncomingData; the first
                                            // data byte becomes the response status and drives the
                                            // checks below, which can override the state chosen
                                            // just above.
                                            frame.Unpack(tempCopyTRFSU);

                                            if (frame.Data != null
                                                && frame.Data.Length >= 1)
                                            {
                                                asyncResult.Response.StatusCode = frame.Data[0];
                                            }

                                            // A busy or delayed-response-running status sends the
                                            // request back to Retry even when the frame parsed as
                                            // Completed. The log reads the command number from
                                            // byte 6 of the stripped frame.
                                            if (IsRetryRequired(frame.Data))
                                            {
                                                Log.Debug(string.Format("Delayed Response Status Code: {0} for Command number : {1}",
                                                                frame.Data[0].ToString(), (int)tempCopyTRFSU[6]));

                                                // Created once and subscribed; later busy replies
                                                // reuse it until DisposeDelayedResponse clears it.
                                                if (_DRResponseManager == null)
                                                {
                                                    _DRResponseManager = new DelayedResponseManager();
                                                    _DRResponseManager.DRRequestExecution += new DRRequestExecutionDelegate(OnDRRequestExecution);
                                                }

                                                _DRResponseManager.SetDRExecutionCycle();
                                                _HartRequestState = HartRequestState.Retry;
                                            }
                                            else if (IsDRDead(frame.Data))
                                            {
                                                // A dead delayed response completes the request with
                                                // no data, the device status byte and
                                                // BadCommunicationError diagnostics, then drops the
                                                // manager.
                                                Log.Debug(string.Format("Delayed Response Dead {0}", frame.Data[0].ToString()));

                                                asyncResult.Response.Data = null;
                                                asyncResult.Response.StatusCode = frame.Data[0];
                                                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo
                                                                    {
                                                                        StatusCode = StatusCode.BadCommunicationError,
                                                                        AdditionalInfo = "Delayed Response Dead"
                                                                    };
                                                _HartRequestState = HartRequestState.Completed;
                                                asyncResult.IsCompleted = true;

                                                DisposeDelayedResponse();
                                            }
                                            else
                                            {
                                                // Any other status ends a delayed-response cycle
                                                // that may be running; the state chosen from the
                                                // frame parse stands.
                                                DisposeDelayedResponse();
                                            }
                                        }
                                        else
                                        {
                                            _HartRequestState = HartRequestState.Retry;
                                        }
                                    }
                                }
                                catch (UnauthorizedAccessException ex)
                                {
                                    // All four handlers log and call RunException, which fails the
                                    // request and closes the driver.
                                    Log.ErrorException("Error while reading from serial port ", ex);
                                    RunException(asyncResult);
                                }
                                catch (System.IO.IOException ex)
                                {
                                    Log.ErrorException("Error while reading from serial port ", ex);
                                    RunException(asyncResult);
                                }
                                catch (System.ComponentModel.Win32Exception ex)
                                {
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    RunException(asyncResult);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Error while reading from serial port " + ex.Message);
                                    RunException(asyncResult);
                                }
                            }
                            else
                            {
                                // The reply window ran out before the reply was processed, so the
                                // data already fetched is not parsed and the request goes to
                                // Retry.
                                _HartRequestState = HartRequestState.Retry;
                            }
                        }
                        #endregion
                        break;

                    case HartRequestState.Retry:
                        // Branches are tried in order and the first match wins; only the first
                        // branch counts against the request's NumberOfRetry.
                        var reqResult = (CurrentRequest.AsyncResult as AsyncQueryResult);

                        //Retry so many times
                        if (reqResult.RetryCount < CurrentRequest.Context.NumberOfRetry)
                        {
                            // The current response is first logged as invalid. Example: with
                            // NumberOfRetry 2 the request is resent while RetryCount is 0 and 1;
                            // on the third visit RetryCount is 2 and the later branches decide.
                            SetIOBufferResponse(false);
                            //Do retry
                            reqResult.RetryCount++;
                            _ErrorCode = StatusCode.Good.Code;
                            Thread.Sleep(CurrentRequest.RetryDelay);
                            _HartRequestState = HartRequestState.Send;
                        }
                        else if (retryCount > 4 && _CommandResult == null)
                        {
                            // Reached after more than 4 Receive visits found no reply data for a
                            // non-zero command.
                            _HartRequestState = HartRequestState.Completed;
                            _ErrorCode = BadTimeout;
                            Thread.Sleep(100);
                        }
                        else if (IsRetryRequired(frame.Data) && _CommandResult != null)
                        {
                            // Retry() does not raise RetryCount, so a device that keeps answering
                            // busy or delayed-response-running is resent until its status changes
                            // or OnDRRequestExecution acts.
                            Retry();
                        }
                        else if (masterWriteLockCounter < 3 && _CommandResult == null)
                        {
                            // Allows up to 3 extra resends when there is no driver result; the
                            // counter is shared by all requests handled in this Run.
                            masterWriteLockCounter++;
                            Retry();
                        }
                        else if (masterWriteLockCounter > 3 && _CommandResult == null)
                        {
                            _HartRequestState = HartRequestState.Completed;
                        }
                        else if (responseBytes != null && responseBytes.Length < 3)
                        {
                            // A reply shorter than 3 bytes is resent through Retry(), which also
                            // leaves RetryCount unchanged.
                            Retry();
                        }
                        else
                        {
                            // Any other case ends the request as a timeout.
                            _HartRequestState = HartRequestState.Completed;
                            _ErrorCode = BadTimeout;
                        }
                        break;

                    case HartRequestState.Completed:
                        //Give response to caller and move to Ready state again
                        Respond();
                        _HartRequestState = HartRequestState.None;
                        break;
                }

                // A 1 ms pause after every state pass keeps the loop from spinning.
                Thread.Sleep(1);
            }

            _IsRunning = false;
        }

        #region RunException
        /// <summary>
        /// Fails the current request with BadCommunicationError, marks it complete, moves Run to
        /// Completed, closes the driver and drops the delayed-response manager. It does nothing
        /// when the result or its response is missing.
        /// </summary>
        private void RunException(AsyncQueryResult asyncResult)
        {
            if(asyncResult != null && asyncResult.Response != null)
            {
                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo();
                asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Error while reading from serial port";
                asyncResult.Response.DiagnosticInfo.StatusCode = _ErrorCode = StatusCode.BadCommunicationError.Code;
                asyncResult.IsCompleted = true;
                _HartRequestState = HartRequestState.Completed;

                CloseResult result = _Communication.Close();
                if (result != CloseResult.Success)
                {
                    Log.Error("Port not closed");
                }

                DisposeDelayedResponse();
        }
         }
        #endregion RunException

        /// <summary>
        /// Same steps as the first Retry branch (log the response as invalid, reset _ErrorCode,
        /// wait RetryDelay, go to Send), but the request's RetryCount is not raised.
        /// </summary>
        private void Retry()
        {
            SetIOBufferResponse(false);
            _ErrorCode = StatusCode.Good.Code;
            Thread.Sleep(CurrentRequest.RetryDelay);
            _HartRequestState = HartRequestState.Send;
        }

        /// <summary>
        /// Handler for the manager's event. While the delayed response is active it puts Run into
        /// Retry; otherwise it fails the current request as a dead delayed response and drops the
        /// manager.
        /// </summary>
        private void OnDRRequestExecution()
        {
            if (_DRResponseManager != null)
            {
                if (_DRResponseManager.IsDRActive)
                {
                    _HartRequestState = HartRequestState.Retry;
                }
                else
                {
                    if (CurrentRequest == null)
                    {
                        Log.Error("HartMultiplexerChannelMaster::OnDRRequestExecution: Failed to handle transaction response.Current request is null");
                        return;
                    }

                    AsyncQueryResult asyncQueryResult = (CurrentRequest.AsyncResult as AsyncQueryResult);
                    asyncQueryResult.Response.Data = null;
                    asyncQueryResult.Response.StatusCode = StatusCode.BadCommunicationError;
                    // This assignment replaces the one above, so the response carries the
                    // DelayedResponseDead status byte.
                    asyncQueryResult.Response.StatusCode = (byte)DeviceStatus.DelayedResponseDead;
                    asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo
                    {
                        StatusCode = SOLRELIO.Common.StatusCode.BadCommunicationError,
                        AdditionalInfo = "Delayed Response Dead"
                    };
                    asyncQueryResult.IsCompleted = true;
                    DisposeDelayedResponse();
                }
            }
        }

        /// <summary>
        /// Should we stay in retry
        /// </summary>
        /// <param name="responseData"></param>
        /// <returns></returns>
        private bool IsRetryRequired(byte[] responseData)
        {
            bool isRetryRequired = false;

            if (responseData == null)
            {
                return isRetryRequired;
            }

            if (responseData.Length >= 1)
            {
                if (responseData[0] == (byte)DeviceStatus.Busy ||
                    responseData[0] == (byte)DeviceStatus.DelayedResponseRunning ||
                    responseData[0] == 0x22)
                {
                    isRetryRequired = true;
                }
            }

            return isRetryRequired;
        }

        /// <summary>
        /// Is the delayed response dead
        /// </summary>
        /// <param name="responseData"></param>
        /// <returns></returns>
        private bool IsDRDead(byte[] responseData)
        {
            bool isDRDead = false;

            if (responseData == null)
            {
                return isDRDead;
            }

            if (responseData.Length >= 1)
            {
                if (responseData[0] == (byte)DeviceStatus.DelayedResponseDead)
                {
                    isDRDead = true;
                }
            }

            return isDRDead;
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegate removal matches on
        /// target and method. After the first call the field is null, so repeat calls do nothing.
        /// </summary>
        public void DisposeDelayedResponse()
        {
            if (_DRResponseManager != null)
            {
                _DRResponseManager.DRRequestExecution -= new DRRequestExecutionDelegate(OnDRRequestExecution);
                _DRResponseManager.Dispose();
                _DRResponseManager = null;
            }
        }

        /// <summary>
        /// Send
        /// </summary>
        private void Send()
        {
            try
            {

                Reset();
                _FrameState = HartFrameState.None;

                if (CurrentRequest != null)
                {
                    //PacketLength
                    byte[] requestBytes = CurrentRequest.DataBytes;

                    SetIOBufferRequest();

                    #region TRANSPARENT_FSCII_COMMAND

                    if (_CommandNumber == 0)
                    {
                        // Command 0 goes out with the full request bytes and needs no length
                        // check.
                        _CommandResult = _Communication.Send(_CommandNumber, requestBytes);
                    }
                    else
                    {
                        // For non-zero commands the command byte is read from index 11 (after 5
                        // preambles, the delimiter and the 5-byte address). A shorter request
                        // sends nothing and leaves the previous _CommandResult in place.
                        if (requestBytes.Length > 11)
                        {
                            byte commandNumber = requestBytes[11];
                            _CommandResult = _Communication.Send(commandNumber, requestBytes);
                        }
                    }

                    #endregion TRANSPARENT_FSCII_COMMAN

                    //PostDelay
                    Thread.Sleep(CurrentRequest.Delay);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Log.ErrorException("Error while writing to serial port ", ex);
                // Run's Send state fails the request on this exception; swallowed here, Receive
                // would take the previous request's _CommandResult as this one's reply.
                throw;
            }
        }

        #region Request Channel / Release Channel

        public override void RequestChannel(IDataSource dataSource)
        {
            base.RequestChannel(dataSource);
        }

        /// <summary>
        /// Removes the data source and drops one reference. At zero or below it unregisters the
        /// channel, closes the driver and calls Shutdown; an exception from Close is logged and
        /// Shutdown still runs.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {

            if (_Devices != null && _Devices.Count > 0)
            {
                _Devices.Remove(dataSource); 
            }
           
            // The count drops even when the data source was not in _Devices.
            _ReferenceCount--;
           
            if (_ReferenceCount <= 0)
            {
                //Channel is no longer required,remove reference of this HARTChannelMaster instance from ObjectRegistry
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));

                try
                {
                    if (_Communication != null)
                    {
                        DisposeDelayedResponse();
                        CloseResult result = _Communication.Close();
                        if (result != CloseResult.Success)
                        {
                            Log.Error("Port not closed");
                            return;
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.ErrorException("Error while closing port ", ex);
                }
                catch (System.IO.IOException ex)
                {
                    Log.ErrorException("Error while closing port ", ex);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error while closing port ", ex);
                }

                Log.Info("Channel is closed for the port");
                Shutdown();
            }
        }
        #endregion

        #region HARTTraffic
        /// <summary>
        /// Copies _DataBuffer from _FrameStart up to _ProcessCursorPosition into the traffic
        /// buffer, stamps it and queues it. Example: _FrameStart 0 and cursor 12 copy 12 bytes.
        /// Within this class it is called with false, from the Retry paths.
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] rspFrameRx = null;

            //For now just record the receieved data, as received.
            int totalByteCount = _ProcessCursorPosition - _FrameStart;

            rspFrameRx = new byte[totalByteCount];

            //Read all the bytes.
            Array.Copy(_DataBuffer, _FrameStart, rspFrameRx, 0, totalByteCount);

            // Same lock as SetIOBufferRequest, since both write parts of _CurrTrafficData.
            lock (_TrafficeQueueLock)
            {
                //Set the information which we want to send to HARTLogs
                _CurrTrafficData.ResponseData.Data = rspFrameRx;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            //Enqueue traffic data
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Fills the request half of the buffer that Run creates before each send;
        /// SetIOBufferResponse adds the response half later.
        /// </summary>
        protected override void SetIOBufferRequest()
        {
            lock (_TrafficeQueueLock)
            {
                //Set the information which we want to send to HARTLogs
                _CurrTrafficData.RequestData.Data = CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }
        #endregion HARTTraffic

        #region Shutdown

        /// <summary>
        /// Sets the stop flag and waits while Run is still running, bounded by a HiPerfTimer
        /// started with 1000. Only then does it dispose the delayed-response manager and close the
        /// driver; base.Stop comes last.
        /// </summary>
        public override void Shutdown()
        {
            _StopMaster = true;
            //Wait for thread to terminate
            HiPerfTimer timeTracker = new HiPerfTimer();
            timeTracker.Start(1000);
            while (IsRunning && !timeTracker.IsExpired)
            {
                Thread.Sleep(10);
            }
            if (_MasterThread != null)
            {
                System.Threading.Thread.Sleep(300);
                _MasterThread = null;
            }
            DisposeDelayedResponse();
            if (_Communication != null)
            {
                _Communication.Close();
            }
            base.Stop();
        }

        #endregion
    }
}
