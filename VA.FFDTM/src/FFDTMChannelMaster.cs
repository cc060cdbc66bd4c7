/*
 * Runs a single worker loop that takes queued channel queries one at a time and hands each to the
 * subscriber of OnDTMExecuteCommandEvent, which does the actual exchange and returns an async
 * handle. ExecuteQuery validates a query, attaches a fresh AsyncQueryResult and queues it. Run
 * then walks a state machine through dequeue, send, polling receive, retry and respond, and
 * finally fills the result's response and sets IsCompleted. ExecuteQuerySync is the blocking
 * wrapper that polls that flag. Devices share one channel through reference counting, and the last
 * release stops the loop and unregisters the channel.
 */
using C5;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.DataAccess;
using SOLRELIO.FF;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SOLRELIO.FFDTM
{
    public class FFDTMChannelMaster : ChannelBase
    {
        #region Events

        public override event OnDTMExecuteCommandDelegate OnDTMExecuteCommandEvent;

        #endregion Events

        #region Attributes

        /// <summary>
        /// Receive-phase deadline, restarted with 2000 after every send; its expiry moves the loop
        /// to the Error state.
        /// </summary>
        private HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// Current step of the Run state machine; Respond also reads it.
        /// </summary>
        protected FFRequestState _FFRequestState = FFRequestState.Idle;

        /// <summary>
        /// Status handed from the Receive or Error step to Respond, which copies it into the
        /// caller's response.
        /// </summary>
        protected UInt32 _ErrorCode;

        private FFFrame _Frame;
        /// <summary>
        /// Handle returned by the event handler for the last send; the Receive step polls it for
        /// completion and response data.
        /// </summary>
        private IAsyncResult _AsyncResult;

        /// <summary>
        /// Response payload for the current request; it starts at 1024 bytes and is replaced rather
        /// than refilled, so its length follows the last assignment.
        /// </summary>
        protected byte[] _DataBuffer = new byte[1024];

        #endregion Attributes

        #region Constructor

        public FFDTMChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            _Frame = new FFFrame();
        }

        public FFDTMChannelMaster()
        {
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Always reports Good; the returned status does not depend on what Start does.
        /// </summary>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            Start();
            diagnosticInfo = new DiagnosticInfo(StatusCode.Good);
            return StatusCode.Good;
        }

        /// <summary>
        /// Only queues the query and returns at once; the Run loop completes the returned result
        /// later. Throws when the query or its DataBytes is null, when DataBytes is empty, or when
        /// IsValidRequest rejects it.
        /// </summary>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.DataBytes, "query.DataBytes");

            if (query.DataBytes.Length == 0)
            {
                throw new ArgumentException("Output data buffer is empty", "query.Data");
            }

            if (!IsValidRequest(query))
            {
                throw new ArgumentException("Not a valid data");
            }

            // Attaching Async IO Object to the query.
            AsyncQueryResult result = new AsyncQueryResult();
            query.AsyncResult = result;
            base.AddRequest(query);
            return result;
        }

        public override IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "IChannelQuery");
            Guard.ArgumentNotNull(query.DataBytes, "IChannelQuery");
            // ExecuteQuery always returns an AsyncQueryResult, so the cast gives a non-null
            // result.
            AsyncQueryResult asyncResult = ExecuteQuery(query) as AsyncQueryResult;

            HiPerfTimer timer = new HiPerfTimer();
            timer.Start(20000);

            // Polls every 10 until the loop sets IsCompleted or the 20000 timer runs out.
            while (!(asyncResult.IsCompleted) && (!timer.IsExpired))
            {
                Thread.Sleep(10);
            }
            // On expiry only the returned response is marked Bad; the query stays with the master
            // loop, which may still complete it afterwards.
            if (timer.IsExpired)
            {
                asyncResult.Response.StatusCode = StatusCode.Bad;
                Log.Debug("Time expired while waiting");
            }
            return asyncResult.Response;
        }

        public override void RequestChannel(IDataSource dataSource)
        {
            if (_Devices != null)
            {
                // A device is added once per DeviceID; a second request with an ID already present
                // changes neither the list nor _ReferenceCount.
                if (_Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault() == null)
                {
                    _Devices.Add(dataSource);
                    _ReferenceCount += 1;
                }
            }
        }

        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (_Devices != null)
            {
                if (_Devices.Count > 0)
                {
                    _Devices.Remove(dataSource);
                }
            }
            // The master thread is stopped only when the last device releases the channel.
            _ReferenceCount -= 1;
            // Each call lowers the count by one whether or not the device was in the list; at zero
            // or below the loop is stopped and the channel registered under _Name is removed.
            if (_ReferenceCount <= 0)
            {
                Shutdown();
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));
                Log.Info("Channel is closed for the port");
            }
        }

        public override void Shutdown()
        {
            // Setting _StopMaster ends the Run loop after its current pass; the wait below then
            // allows up to 3000 for IsRunning to turn false.
            _StopMaster = true;
            base.Stop();

            HiPerfTimer timer = new HiPerfTimer();
            timer.Start(3000);
            while (base.IsRunning && (!timer.IsExpired))
            {
                Thread.Sleep(10);
            }

            if (_MasterThread != null)
            {
                _MasterThread = null;
            }
            base.Dispose(true);
        }

        #endregion Public Methods

        #region Abstract Methods

        /// <summary>
        /// This method starts the FFDTMChannelMaster
        /// </summary>
        protected override void Run()
        {
            // One request is handled at a time: Idle, DequeueRequest, Send, Receive, then Respond
            // on completion or Error on timeout or a missing result; Error either returns to Send
            // for a retry or moves on to Respond.
            _IsRunning = true;

            while (!_StopMaster)
            {
                switch (_FFRequestState)
                {
                    case FFRequestState.Idle:
                        if (_RequestQueue.Count > 0)
                        {
                            _FFRequestState = FFRequestState.DequeueRequest;
                        }
                        else
                        {
                            Thread.Sleep(5);
                        }
                        break;

                    case FFRequestState.DequeueRequest:
                        // GetNextRequest can return null even after Idle saw a non-empty queue;
                        // continue then goes straight back to Idle and skips the short sleep at
                        // the end of the loop.
                        CurrentRequest = GetNextRequest();
                        if (CurrentRequest == null)
                        {
                            _FFRequestState = FFRequestState.Idle;
                            continue;
                        }
                        _FFRequestState = FFRequestState.Send;
                        break;

                    case FFRequestState.Send:
                        try
                        {
                            // A new traffic record is created for each attempt, so every retry is
                            // logged as its own request and response pair.
                            _CurrTrafficData = new IOBuffer();
                            Send();
                            _Timer.Start(2000);
                            _FFRequestState = FFRequestState.Receive;
                        }
                        catch (Exception err)
                        {
                            Log.Error(string.Format("FFDTMChannelMaster->Run: Exception occured {0}", err.Message));
                            if (CurrentRequest != null)
                            {
                                if (CurrentRequest.AsyncResult != null)
                                {
                                    // A failure here completes the caller's result as Bad and the
                                    // machine returns to Idle.
                                    var statusCode = StatusCode.Bad;
                                    var res = CurrentRequest.AsyncResult as AsyncQueryResult;
                                    if (res != null)
                                    {
                                        res.Response.StatusCode = statusCode.Code;
                                        res.IsCompleted = true;
                                    }
                                }
                            }
                            _FFRequestState = FFRequestState.Idle;
                        }
                        break;

                    case FFRequestState.Receive:
                        // While the timer runs and the handle is not yet completed, no branch
                        // fires and the state stays Receive, so the loop keeps polling on every
                        // pass.
                        if (!(_Timer.IsExpired))
                        {
                            try
                            {
                                var result = _AsyncResult as AsyncQueryResult;
                                // A missing handle or response is treated as a failed attempt and
                                // goes through the retry logic in Error; the data buffer becomes
                                // empty and the code resolves to Bad in this branch.
                                if (result == null || result.Response == null)
                                {
                                    _DataBuffer = new byte[0];
                                    _FFRequestState = FFRequestState.Error;
                                    _ErrorCode = result != null && (result.Response != null) && ((result.Response.StatusCode) != null) ? result.Response.StatusCode.Code : (StatusCode.Bad.Code);
                                }
                                else if (result.IsCompleted)
                                {
                                    // For a request flagged as a write, _DataBuffer keeps the
                                    // zeroed copy made by Reset, so no response data is passed
                                    // back.
                                    if (!(_CurrentRequest.IsWriteRequest))
                                    {
                                        _DataBuffer = result.Response.Data;
                                    }
                                    _ErrorCode = ((result.Response.StatusCode) != null) ? result.Response.StatusCode.Code : (StatusCode.Bad.Code);

                                    _FFRequestState = FFRequestState.Respond;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception while reading goes straight to Respond with
                                // BadCommunicationError, with no retries.
                                Log.Error("FFDTMChannelMaster->Run: Error while reading from port " + ex.Message);
                                _ErrorCode = StatusCode.BadCommunicationError.Code;
                                _FFRequestState = FFRequestState.Respond;
                            }
                        }
                        else
                        {
                            _FFRequestState = FFRequestState.Error;
                        }
                        break;

                    case FFRequestState.Error:
                        AsyncQueryResult asyncResult = _CurrentRequest.AsyncResult as AsyncQueryResult;
                        // RetryCount counts retries, not sends: with NumberOfRetry 2, counts 0 and
                        // 1 each trigger a resend, and at 2 the request is answered with
                        // BadTimeout, which makes three sends in all.
                        if (asyncResult.RetryCount < _CurrentRequest.Context.NumberOfRetry)
                        {
                            // Records the failed attempt as an invalid response before the next
                            // send replaces the traffic record.
                            SetIOBufferResponse(false);
                            asyncResult.RetryCount += 1;
                            _ErrorCode = 0;
                            Thread.Sleep(_CurrentRequest.RetryDelay);
                            _FFRequestState = FFRequestState.Send;
                        }
                        else
                        {
                            _FFRequestState = FFRequestState.Respond;
                            _ErrorCode = StatusCode.BadTimeout.Code;
                        }
                        break;

                    case FFRequestState.Respond:
                        // Respond completes the caller's result, and only after that does the loop
                        // take the next request.
                        Respond();
                        _FFRequestState = FFRequestState.Idle;
                        break;
                }
                Thread.Sleep(1);
            }
            _IsRunning = false;
        }

        /// <summary>
        /// This method sends data to FFDTM
        /// </summary>
        private void Send()
        {
            // Starts from a fresh zeroed buffer so bytes from the previous request cannot leak
            // into this one.
            Reset();
            if (OnDTMExecuteCommandEvent != null && _CurrentRequest != null)
            {
                _CurrentRequest.AsyncResult = _CurrentRequest.AsyncResult as AsyncQueryResult;
                SetIOBufferRequest();
                ReadReservedAParameter();

                // The handler's return value becomes the handle that the Receive step polls.
                _AsyncResult = OnDTMExecuteCommandEvent.Invoke(_CurrentRequest as ChannelQuery);
            }
        }

        /// <summary>
        /// When the 16-bit value read in machine byte order from bytes 2 and 3 of the request data
        /// equals 1296, the handler is called an extra time. The first call has IsWriteRequest set
        /// and a 118-byte payload holding the data from offset 8 onward. After a pause of 100, Send
        /// calls the handler again with a zeroed 118-byte payload. If the first call returns null,
        /// the request stays flagged as a write.
        /// </summary>
        private void ReadReservedAParameter()
        {
            var data = _CurrentRequest.Data as byte[];
            if (BitConverter.ToUInt16(data, 2) == 1296)
            {
                _CurrentRequest.IsWriteRequest = true;
                var writeData = new byte[118];
                Array.Copy(data, 8, writeData, 0, data.Length - 8);
                _CurrentRequest.Data = writeData;
                _AsyncResult = OnDTMExecuteCommandEvent.Invoke(_CurrentRequest as ChannelQuery);
                Thread.Sleep(100);
                if (_AsyncResult != null)
                {
                    _CurrentRequest.IsWriteRequest = false;
                    _CurrentRequest.Data = new byte[118];
                }
            }
        }

        private void Reset()
        {
            // Allocates a new zeroed array of the same length instead of clearing the old one,
            // because Respond may have handed the old array to a caller as response data.
            _DataBuffer = new byte[_DataBuffer.Length];
        }

        protected override void SetIOBufferRequest()
        {
            // Both traffic setters take _TrafficeQueueLock so that code holding the same lock
            // never sees a half-filled record.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.RequestParameter = CurrentRequest.ParameterName;
                _CurrTrafficData.RequestData.Data = CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }

        protected override void SetIOBufferResponse(bool isValid)
        {
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = _DataBuffer;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            // Each call queues the current record, so a request with retries queues one invalid
            // entry per failed attempt plus one final entry from Respond.
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// This method is used to responsd to the ff DTM.
        /// </summary>
        private void Respond()
        {
            bool isValid = true;
            AsyncQueryResult asyncResult = _CurrentRequest.AsyncResult as AsyncQueryResult;

            // Respond is called only from the Respond state, so the response always takes
            // _DataBuffer here.
            if (_FFRequestState == FFRequestState.Respond)
            {
                asyncResult.Response.Data = _DataBuffer;
            }

            // Data is null only when a completed response carried null data; the record is then
            // marked invalid and a BadTimeout diagnostic with the retry count is attached, while
            // StatusCode still comes from _ErrorCode.
            if (asyncResult.Response.Data == null)
            {
                isValid = false;
                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(StatusCode.BadTimeout);
                asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform FF IO Operation : Number of retries " + asyncResult.RetryCount.ToString();
            }
            SetIOBufferResponse(isValid);
            asyncResult.Response.StatusCode = _ErrorCode;
            // IsCompleted is set last so that a poller such as ExecuteQuerySync finds the status
            // and data already assigned.
            asyncResult.IsCompleted = true;
        }

        protected override void Dispose(bool isDisposable)
        {
            // Only managed state is released: the device list is cleared and set to null, after
            // which RequestChannel and ReleaseChannel skip all list handling.
            if (isDisposable)
            {
                // dispose managed state (managed objects).
                if (_Devices != null)
                {
                    _Devices.Clear();
                    _Devices = null;
                }
            }
        }

        #endregion Abstract Methods
    }
}
