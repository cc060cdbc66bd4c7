/*
 * Runs a request loop over queued channel queries: ExecuteQuery attaches a new AsyncQueryResult to
 * each query and queues it, and Run takes queries one at a time, passes each to the
 * OnDTMExecuteCommandEvent handler, polls the handler's result for up to 2000 ms, resends up to
 * the query's NumberOfRetry, and finally writes data and status into the caller's AsyncQueryResult
 * and marks it completed. _HartRequestState, _DataBuffer, _ErrorCode and _Timer are used only by
 * Run and the methods it calls. Every send gets a new IOBuffer that records request and response
 * for the traffic queue. RequestChannel and ReleaseChannel count distinct devices and shut the
 * loop down when the count falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.DataAccess;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Xml.Linq;

namespace SOLRELIO.HartDTM
{
    public class HartDTMChannelMaster : ChannelBase
    {
        #region Fields
        
        protected int                           _ProcessCursorPosition;
        protected int                           _FrameStart;
        protected int                           _StatusCodePosition = -1;
        protected uint                          _ErrorCode;
        protected byte                          _CommandNumber;
        protected byte[]                        _DataBuffer = new byte[1024];        
        protected HartFrame                     _HartFrame;

        /// <summary>
        /// Result object returned by the event handler for the current send; Run polls it for data,
        /// while CurrentRequest.AsyncResult is the one the caller waits on.
        /// </summary>
        private IAsyncResult                    _AsyncResult;
        /// <summary>
        /// Starts in Startup, which waits for queued work; PostRespond and send failures return
        /// here.
        /// </summary>
        private HartRequestState                _HartRequestState = HartRequestState.Startup;
        private HiPerfTimer                     _Timer = new HiPerfTimer();

        public bool DelayedResponse;

        public override event OnDTMExecuteCommandDelegate OnDTMExecuteCommandEvent;

        #endregion

        #region Public Methods

        public HartDTMChannelMaster()
        {
			_HartFrame = new HartFrame();
        }

        public override void Shutdown()
        {
            // Setting _StopMaster makes Run leave its loop at the next pass and clear _IsRunning.
            _StopMaster = true;
            Stop();
            //Wait for 3 seconds
            HiPerfTimer timer = new HiPerfTimer();
            // Polls every 10 ms for up to 3000 ms; if the loop is still busy when the timer
            // expires, Dispose runs anyway.
            timer.Start(3000);   // 3 second timeout
            // wait until thread has terminated or timeout
            while (IsRunning && !timer.IsExpired)
            {
                Thread.Sleep(10);
            }
            if (_MasterThread != null)
            {
                _MasterThread = null;
            }
            // Dispose(true) clears and drops _Devices, so RequestChannel does nothing afterwards.
            Dispose(true);
        }

        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {            
            diagnosticInfo = null;
            // Good is returned without checking the outcome of Start.
            Start();            
            diagnosticInfo = new DiagnosticInfo(StatusCode.Good);           
            return StatusCode.Good;
        }
        
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.DataBytes, "query.DataBytes");
            
            // _CommandNumber is overwritten on each call, so with several callers it holds the
            // latest queued query's command, not the one being processed.
            byte[] data = query.DataBytes;
            _CommandNumber = query.CommandNumber;
            
            // Empty data and a failed IsValidRequest check are only logged; the query is still
            // queued.
            if (data.Length == 0)
            {
                Log.Error("Output data buffer is empty");
            }

            PreProcessRequest(query);
            if (!IsValidRequest(query))
            {
                Log.Error("Invalid Hart request. ");
            }

            // The caller gets the same AsyncQueryResult stored on the query and can wait for
            // IsCompleted, which Respond or the send-failure path sets.
            AsyncQueryResult asyncResult = new AsyncQueryResult();
            query.AsyncResult = asyncResult;

            AddRequest(query);
            return asyncResult;
        }
        
        public override void RequestChannel(IDataSource dataSource)
        {
            if (_Devices != null)
            {
                // Devices are matched by DeviceID, so requesting the same device twice leaves one
                // entry and counts it once; with two different devices the count is 2.
                var device = (from D in _Devices
                              where D.DeviceID == dataSource.DeviceID
                              select D).FirstOrDefault();
                if (device == null)
                {
                    _Devices.Add(dataSource);
                    _ReferenceCount++;
                }
            }
        }

        /// <summary>
        /// The worker is shut down and the channel is removed from the registry only when the count
        /// reaches zero or below.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (_Devices != null && _Devices.Count > 0)
            {
                // Removal uses the list's equality for the data source, and the count is
                // decremented even when the source was not found in the list.
                _Devices.Remove(dataSource);
            }
            _ReferenceCount--;
            if (_ReferenceCount <= 0)
            {
                Shutdown();
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));
                Log.Info("Channel is closed for the port");
            }
        }

        #endregion

        #region IDTMChannelMaster Members

        protected override void SetIOBufferRequest()
        {
            // Writes are made under _TrafficeQueueLock, the same lock used for the response half,
            // so a reader holding it sees the request data and time together.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.Data = CurrentRequest.Data;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }

        protected override void SetIOBufferResponse(bool isValid)
        {
            lock (_TrafficeQueueLock)
            {
                // Stores a reference to the current _DataBuffer; Send replaces the buffer with a
                // new array before the next attempt, so the stored response is not overwritten.
                _CurrTrafficData.ResponseData.Data = _DataBuffer;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            // Enqueued after the lock is released; each call queues the current IOBuffer, so a
            // retried request yields one entry per failed attempt plus the final one.
            EnqueueChannelTrafficData();
        }

        #endregion

        #region Thread Base Methods

        protected override void Run()
        {
            _IsRunning = true;
            while (_StopMaster == false)
            {
                switch (_HartRequestState)
                {
                    case HartRequestState.Startup:
                        if (_RequestQueue.Count > 0)
                        {
                            _HartRequestState = HartRequestState.GetNextRequest;
                        }
                        else
                        {
                            // Idle wait of 5 ms between queue checks while nothing is queued.
                            Thread.Sleep(5);
                        }
                        break;

                    case HartRequestState.GetNextRequest:
                        CurrentRequest = GetNextRequest();
                        if (CurrentRequest == null)
                        {
                            _HartRequestState = HartRequestState.Startup;
                            // continue skips the 1 ms sleep at the end of the pass and goes
                            // straight back to Startup.
                            continue;
                        }
                        _HartRequestState = HartRequestState.SendRequest;
                        break;

                     case HartRequestState.SendRequest:
                        try
                        {
                            // A new IOBuffer for each attempt, including retries, so every attempt
                            // is recorded separately.
                            _CurrTrafficData = new IOBuffer();
                            Send();
                            // The 2000 ms window starts after Send returns, so time spent inside
                            // the event handler is not counted.
                            _Timer.Start(2000);
                            _HartRequestState = HartRequestState.CheckResponse;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(string.Format("HartDTMChannelMaster->Run: Exception occured {0}", ex.Message));
                            // After a send exception the request is completed as Bad and the
                            // state returns to Startup.
                            if (CurrentRequest != null && CurrentRequest.AsyncResult is AsyncQueryResult)
                            {
                                var resultCode = StatusCode.Bad;
                                AsyncQueryResult asyncResult = (AsyncQueryResult)CurrentRequest.AsyncResult;
                                asyncResult.Response.StatusCode = (StatusCode)resultCode.Code;
                                asyncResult.IsCompleted = true;
                                CurrentRequest.AsyncResult = asyncResult;
                            }
                            _HartRequestState = HartRequestState.Startup;
                        }
                        break;

                    case HartRequestState.CheckResponse:
                        // The result is polled once per pass until the 2000 ms timer expires. A
                        // completed result without data moves straight to a retry; otherwise
                        // polling continues until the timeout.
                        if (!_Timer.IsExpired)
                        {
                            try
                            {
                                AsyncQueryResult queryResult = _AsyncResult as AsyncQueryResult;                              
                                if (queryResult != null && queryResult.Response != null && queryResult.Response.Data != null)
                                {
                                    // Data present ends polling at once; the status code from the
                                    // handler's result, or Bad when it has none, becomes
                                    // _ErrorCode.
                                    _DataBuffer = queryResult.Response.Data;
                                    _ErrorCode = (queryResult.Response.StatusCode != null) ? queryResult.Response.StatusCode.Code : StatusCode.Bad.Code;
                                    _HartRequestState = HartRequestState.PostRespond;
                                }
                                else
                                {
                                    // An empty buffer marks no data; Reset keeps this zero length
                                    // on the next send, and Respond reports an empty buffer as
                                    // BadTimeout.
                                    _DataBuffer = new byte[0];
                                    if (queryResult == null || queryResult.IsCompleted)
                                    {
                                        _HartRequestState = HartRequestState.RetryCommand;
                                    }
                                    _ErrorCode = (queryResult != null && queryResult.Response != null && queryResult.Response.StatusCode != null) ? queryResult.Response.StatusCode.Code : StatusCode.Bad.Code;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("HartDTMChannelMaster->Run: Error while reading from port " + ex.Message);
                                // An exception while reading goes straight to PostRespond with
                                // BadCommunicationError, without a retry.
                                _ErrorCode = (uint)Status.BadCommunicationError;
                                _HartRequestState = HartRequestState.PostRespond;
                            }
                        }
                        else
                        {
                            _HartRequestState = HartRequestState.RetryCommand;
                        }
                        break;

                    case HartRequestState.RetryCommand:
                        var query = CurrentRequest.AsyncResult as AsyncQueryResult;
                        // RetryCount counts resends, so with NumberOfRetry 2 the query is sent
                        // three times: counts 0 and 1 lead to a resend, and at 2 the state moves
                        // to PostRespond with BadTimeout.
                        if (query.RetryCount < CurrentRequest.Context.NumberOfRetry)
                        {
                            // Each failed attempt is queued as invalid traffic before the resend.
                            SetIOBufferResponse(false);
                            query.RetryCount++;
                            _ErrorCode = 0;
                            // Blocks the loop for RetryDelay, so other queued requests wait as
                            // well.
                            Thread.Sleep(CurrentRequest.RetryDelay);
                            _HartRequestState = HartRequestState.SendRequest;
                        }
                        else
                        {
                            _HartRequestState = HartRequestState.PostRespond;
                            _ErrorCode = (uint)Status.BadTimeout;
                        }                      
                        break;

                    case HartRequestState.PostRespond:
                        Respond();
                        _HartRequestState = HartRequestState.Startup;
                        break;
                }
                // A 1 ms pause each pass keeps CheckResponse from spinning while it polls.
                Thread.Sleep(1);
            }
            _IsRunning = false;
        }

        private void Send()
        {
            // Takes a fresh zeroed buffer before the next send, so the previous response array
            // handed to its caller is left untouched.
            Reset();
            // Without a handler nothing is sent and _AsyncResult keeps its previous value.
            if (OnDTMExecuteCommandEvent != null && CurrentRequest != null)
            {
                CurrentRequest.AsyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                SetIOBufferRequest();
                _AsyncResult = OnDTMExecuteCommandEvent(CurrentRequest as ChannelQuery);
            }
        }

        private void Reset()
        {
            // The new array has the previous buffer's length: 1024 at first, the response length
            // after data was received, or 0 after an empty poll.
            _DataBuffer = new byte[_DataBuffer.Length];
        }

        protected void Respond()
        {
            var isValidData = true;
            var resultQuery = CurrentRequest.AsyncResult as AsyncQueryResult;
            // When called from Run the state is always PostRespond here, so the buffer is copied
            // into the response.
            if (_HartRequestState == HartRequestState.PostRespond)
            {
                resultQuery.Response.Data = _DataBuffer;
            }

            // A null or empty buffer means no data arrived; the diagnostic reports BadTimeout
            // together with the number of resends made.
            if (_DataBuffer == null || _DataBuffer.Count() <= 0)
            {
                isValidData = false;
                resultQuery.Response.DiagnosticInfo = new DiagnosticInfo((uint)Status.BadTimeout);
                resultQuery.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Hart IO Operation : Number of retries " + resultQuery.RetryCount;
            }
            
            SetIOBufferResponse(isValidData);

            // The status is whatever _ErrorCode holds: the handler's code, BadTimeout after
            // retries run out, or BadCommunicationError after a read exception.
            resultQuery.Response.StatusCode = (StatusCode)_ErrorCode;
            resultQuery.IsCompleted = true;            
        }             
        
        #endregion

        #region IDisposable Members

        protected override void Dispose(bool isDisposable)
        {
            // Only _Devices is released; other fields are left to the garbage collector.
            if (isDisposable == true)
            {
                if (_Devices != null)
                {
                    _Devices.Clear();
                    _Devices = null;
                }
            }
        }
        #endregion
    }
}
