/*
 * Runs Foundation Fieldbus reads and writes through a 770 service for one configured device.
 * Connect subscribes to live-list changes, starts the service if it is not running, looks the
 * device up by FFDEVICEID and starts the base worker loop. ExecuteQuery checks a query and queues
 * it. Run is a state machine that takes one request at a time: Send resolves its parameter node,
 * Receive reads or writes that node, failures go through Retry, and Response completes the
 * caller's result. The fields _FFRequestState, _ErrorCode, _Frame, _Vfd and _Node carry the
 * in-flight request between these steps, and RequestChannel and ReleaseChannel count data sources
 * until the last release shuts the loop down.
 */
using System;
using System.Linq;
using Velledex.FoundationFieldbus;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Common;
using C5;
using SOLRELIO.Util;
using System.ComponentModel;
using System.Collections.Generic;
using Segment = Velledex.FoundationFieldbus.Segment;

namespace SOLRELIO.FF
{
    /// <summary>
    /// FF770ChannelMaster
    /// </summary>
    public class FF770ChannelMaster : FFChannelBase
    {
        /// <summary>
        /// Current step of the Run state machine. Send and Receive may also switch it to Retry
        /// themselves, and Run checks for that before moving on.
        /// </summary>
        protected FFRequestState _FFRequestState;
        /// <summary>
        /// Response treats zero as success. Failures set it to an error code, and each retry resets
        /// it to 0 before the next send.
        /// </summary>
        protected uint _ErrorCode;
        /// <summary>
        /// Started after every Send with _TimeoutPeriod. Once it expires, the Receive step gives up
        /// on the attempt and moves to Retry.
        /// </summary>
        Util.HiPerfTimer _Timer = new HiPerfTimer();
        protected int _TimeoutPeriod = 1000;
        /// <summary>
        /// Unpacked from the current request's data in Send. Its Index and SubIndex select the
        /// parameter that Receive works on.
        /// </summary>
        FFFrame _Frame;
        /// <summary>
        /// Set in Send to the device's second child. SetIOBufferResponse reads the response bytes
        /// for the traffic log from it.
        /// </summary>
        Velledex.FoundationFieldbus.Vfd _Vfd = null;
        /// <summary>
        /// Parameter node resolved by Send. Its runtime type (Parameter, ParameterArray or
        /// ParameterRecord) chooses how Receive reads or writes it.
        /// </summary>
        Velledex.FoundationFieldbus.Node _Node = null;
        string _RegPath = string.Empty;
        /// <summary>
        /// Set after the first segment event has been handled, so node address and power setup run
        /// once per instance.
        /// </summary>
        bool _IsPowerSegmentEnabled = false;
        /// <summary>
        /// Looked up by FFDEVICEID in Connect and again on every live-list Add of a device;
        /// ReleaseChannel sets it back to null.
        /// </summary>
        public Velledex.FoundationFieldbus.Device Device { get; set; }
        public override event OnDeviceUpdateDelegate OnDeviceStatusUpdateEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionProperties"></param>
        public FF770ChannelMaster(NamedProperties connectionProperties) : base(connectionProperties)
        {
        }

        /// <summary>
        /// Constructor 2
        /// </summary>
        public FF770ChannelMaster()
        {

        }

        /// <summary>
        /// Connect to FF channel
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // diagnosticInfo is always returned with Good status, even on the Bad return below.
            diagnosticInfo = new DiagnosticInfo()
            {
                StatusCode = SOLRELIO.Common.StatusCode.Good
            };

            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                return SOLRELIO.Common.StatusCode.Bad;
            }

            // Without PORT or FFDEVICEID nothing is subscribed or started, yet the call still
            // reports Good.
            if (!_ConnectionProperties.ContainsKey("PORT") || !_ConnectionProperties.ContainsKey("FFDEVICEID"))
            {
                Log.Debug("FF770ChannelMaster::Connect: Port/DeviceID is empty.");
                return SOLRELIO.Common.StatusCode.Good;
            }

            // Starts the Fieldbus services and subscribes OnLiveDeviceListChanges. A failure here
            // is only logged, and Connect carries on.
            RegisterLiveListEvent();

            if (!Cfg770.Is770ServerRunning())
            {
                // The return value of StartServer is not used; the server state is checked again
                // after the pause instead.
                StartServer();
            }

            // Fixed 500 ms pause before the second check. If the server is still not running, the
            // worker loop is not started, but Good is still returned.
            System.Threading.Thread.Sleep(500);

            if (Cfg770.Is770ServerRunning())
            {
                Device = Fieldbus.Instance.FindDeviceById(_ConnectionProperties["FFDEVICEID"]);

                if (Device == null)
                {
                    Log.Debug("FF770ChannelMaster :: Connect : Device is not available for deviceID " + _ConnectionProperties["FFDEVICEID"]);
                }

                // The worker loop runs whether or not the device has been found: until a later
                // Add event fills it in, Send and Receive fail each request through its retries.
                base.Start();
            }

            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Start FF770 server
        /// </summary>
        /// <returns></returns>
        bool StartServer()
        {
            // Any exception is logged, and the method then returns false.
            try
            {
                // step 1: get 770 server folder: c:\Program Files\Velledex Process Management\USB Fieldbus Interface\Service;
                String path = "c:\\Program Files\\Velledex Process Management\\USB Fieldbus Interface\\Service";
                // The configured service folder may replace the default path. An empty result
                // skips the start and returns false.
                path = Cfg770.Get770ServerPath(path);
                // The executable name is appended with no separator, so the folder path must end
                // with one.
                if (!string.IsNullOrEmpty(path))
                {
                    // step 2: start 770 server:        
                    path += "770FieldbusService.exe";
                    CmdResult result = Cfg770.Start770Server(path);
                    if (result != null && !result.IsSuccess)
                    {
                        Log.Debug("FF770ChannelMaster :: StartServer : Service not started");
                    }
                    return result.IsSuccess;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException("FF770ChannelMaster :: StartServer : Fieldbus server error", e);
            }

            return false;
        }

        /// <summary>
        /// Connect FF
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public override StatusCode ConnectFF(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = new DiagnosticInfo()
            {
                StatusCode = SOLRELIO.Common.StatusCode.Good
            };

            // Unlike Connect, this does no key checks, service start, device lookup or live-list
            // subscription. It only waits 100 ms and starts the worker loop.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                return SOLRELIO.Common.StatusCode.Bad;
            }

            System.Threading.Thread.Sleep(100);

            base.Start();
            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Run select thread
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            // Null arguments are rejected by the Guard checks. An empty DataBytes array, or a
            // query that IsValidRequest refuses, raises ArgumentException.
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.DataBytes, "query.DataBytes");
            if (query.DataBytes.Length == 0)
            {
                throw new System.ArgumentException("Output data buffer is empty", "query.Data");
            }

            if (!IsValidRequest(query))
            {
                throw new ArgumentException("Not a valid data");
            }

            // The result is attached to the query so Run can fill in its Response and set
            // IsCompleted, which the caller then polls.
            var asyncResult = new AsyncQueryResult();
            query.AsyncResult = asyncResult;
            base.AddRequest(query);
            return asyncResult;
        }

        /// <summary>
        /// Execute query sync
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "IChannelQuery");
            Guard.ArgumentNotNull(query.DataBytes, "IChannelQuery");

            // Polls every 10 ms until Run marks the result completed or the 20 * 1000 timer
            // expires.
            var result = this.ExecuteQuery(query) as AsyncQueryResult;
            var timer = new HiPerfTimer();
            timer.Start(20 * 1000);
            while (!result.IsCompleted && !timer.IsExpired)
            {
                System.Threading.Thread.Sleep(10);
            }

            // On expiry, the response returned has status 0x80000000. Nothing here removes the
            // request, so Run may still complete it later.
            if (timer.IsExpired)
            {
                result.Response.StatusCode = 0x80000000u;
                Log.Debug("Time expired while waiting");
            }

            return result.Response;
        }

        /// <summary>
        /// Request channel
        /// </summary>
        /// <param name="dataSource"></param>
        public override void RequestChannel(IDataSource dataSource)
        {
            if (_Devices != null)
            {
                // Each data source is counted once, as ReleaseChannel removes it, so a repeated
                // request from the same source does not raise the reference count.
                if (_Devices.Where(D => D == dataSource).FirstOrDefault() == null)
                {
                    _Devices.Add(dataSource);
                    _ReferenceCount++;
                }
            }
        }

        /// <summary>
        /// Release channel
        /// </summary>
        /// <param name="dataSource"></param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (_Devices != null && _Devices.Count > 0)
            {
                // Removing a source that is not in the list changes nothing there.
                _Devices.Remove(dataSource);
            }

            // The count drops on every call, whether or not the source was in the list.
            _ReferenceCount--;
            if (_ReferenceCount <= 0)
            {
                // At zero, the channel is unregistered from ObjectRegistry under _Name, the node
                // and device are cleared and the live-list handler is removed. Failures are
                // logged, and Shutdown runs either way.
                try
                {
                    ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IFFChannel));
                    _Node = null;
                    this.Device = null;
                    LiveList.Instance.LiveListChanges -= OnLiveDeviceListChanges;
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error while releasing the channel", ex);
                }
                this.Shutdown();
            }
        }

        /// <summary>
        /// Shutdown FF
        /// </summary>
        public override void Shutdown()
        {
            // Run checks this flag on each pass. The wait polls every 10 ms for up to 2 * 500
            // timer units and returns on timeout even if the loop is still running.
            _StopMaster = true;
            Util.HiPerfTimer timer = new HiPerfTimer();
            timer.Start(2 * 500);
            while (this.IsRunning && !timer.IsExpired)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 770 live list events
        /// </summary>
        private void RegisterLiveListEvent()
        {
            // If StartServices throws, the handler is not subscribed; the error is only logged.
            try
            {
                Fieldbus.Instance.StartServices();
                LiveList.Instance.LiveListChanges += OnLiveDeviceListChanges;
            }
            catch (Exception ex)
            {
                Log.ErrorException("FFChannelMaster:: Connect(): Error while initializing FF channel. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Run select thread
        /// </summary>
        protected override void Run()
        {
            // Shutdown waits on this flag, and it stays true until the loop exits.
            _IsRunning = true;
            while (!_StopMaster)
            {
                // Normal path is None, Ready, Send, Receive, Completed, then None again. Send or
                // Receive can branch to Retry, which leads back to Send or on to Completed.
                switch (_FFRequestState)
                {
                    case FFRequestState.None:
                        // When the queue is empty, the loop sleeps 5 ms and checks again.
                        if (_RequestQueue.Count > 0)
                        {
                            _FFRequestState = FFRequestState.Ready;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(5);
                        }

                        break;
                    case FFRequestState.Ready:
                        this.CurrentRequest = GetNextRequest();
                        // With no request available, the state goes back to None and the 1 ms
                        // pause at the end of the pass is skipped.
                        if (this.CurrentRequest == null)
                        {
                            _FFRequestState = FFRequestState.None;
                            continue;
                        }
                        _FFRequestState = FFRequestState.Send;
                        break;
                    case FFRequestState.Send:
                        try
                        {
                            // A fresh traffic buffer is created for every attempt, retries
                            // included, since Retry returns here.
                            _CurrTrafficData = new IOBuffer();
                            Send();
                            // The timeout starts only after Send returns. A Send that failed has
                            // already chosen Retry.
                            _Timer.Start(_TimeoutPeriod);
                            // If Send has already set Retry, that choice is kept instead of
                            // waiting for a reply.
                            if (_FFRequestState == FFRequestState.Send)
                                _FFRequestState = FFRequestState.Receive;
                        }
                        catch (Win32Exception)
                        {
                            // A Win32Exception here completes the request at once without retries.
                            // Response then reports it with _ErrorCode 0x80050000.
                            var result = this.CurrentRequest.AsyncResult as AsyncQueryResult;
                            result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                            result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                            _ErrorCode = 0x80050000u;
                            _FFRequestState = FFRequestState.Completed;
                        }
                        break;
                    case FFRequestState.Receive:
                        if (!_Timer.IsExpired)
                        {
                            try
                            {
                                // While no frame is set, the loop checks again right away, without
                                // the 1 ms pause, until the timer expires.
                                if (_Frame == null)
                                {
                                    continue;
                                }

                                // On success, the request's Delay is waited out before completion.
                                // On failure, Receive may already have chosen Retry, and this
                                // branch confirms it.
                                if (Receive(_Frame.Index, _Frame.SubIndex))
                                {
                                    System.Threading.Thread.Sleep(this.CurrentRequest.Delay);
                                    _FFRequestState = FFRequestState.Completed;
                                }
                                else
                                {
                                    _FFRequestState = FFRequestState.Retry;
                                }
                            }
                            catch (Win32Exception e)
                            {
                                // A Win32Exception and any other exception are handled the same
                                // way: the error code is set and the request goes to Retry.
                                Log.Error("Error while reading from FF channel " + e.Message);
                                _ErrorCode = 0x80050000u;
                                _FFRequestState = FFRequestState.Retry;
                            }
                            catch (Exception e)
                            {
                                Log.Error("Error while reading from FF channel " + e.Message);
                                _ErrorCode = 0x80050000u;
                                _FFRequestState = FFRequestState.Retry;
                            }
                        }
                        else
                        {
                            // No successful reply before the timer expired.
                            _FFRequestState = FFRequestState.Retry;
                        }
                        break;
                    case FFRequestState.Retry:
                        var retryRes = this.CurrentRequest.AsyncResult as AsyncQueryResult;
                        // With NumberOfRetry = 2, RetryCount passes 0 and 1, so the request is
                        // sent three times before the third failure completes it with 0x800A0000.
                        if (retryRes.RetryCount < this.CurrentRequest.Context.NumberOfRetry)
                        {
                            // Each failed attempt is logged to the traffic queue as invalid before
                            // the error code is cleared and RetryDelay is waited out.
                            SetIOBufferResponse(false);
                            retryRes.RetryCount += 1;
                            _ErrorCode = 0;
                            System.Threading.Thread.Sleep(this.CurrentRequest.RetryDelay);
                            _FFRequestState = FFRequestState.Send;
                        }
                        else
                        {
                            _FFRequestState = FFRequestState.Completed;
                            _ErrorCode = 0x800A0000u;
                        }
                        break;
                    case FFRequestState.Completed:
                        // Response signals the caller, and the machine goes back to waiting for
                        // the next request.
                        this.Response();
                        _FFRequestState = FFRequestState.None;
                        break;
                }
                System.Threading.Thread.Sleep(1);
            }
            _IsRunning = false;
        }

        /// <summary>
        /// Wrap and signal response from channel
        /// </summary>
        void Response()
        {
            if (_CurrentRequest == null)
            {
                return;
            }

            var result = this.CurrentRequest.AsyncResult as AsyncQueryResult;
            // Only a zero error code marks the traffic entry valid. The error code overwrites
            // whatever status Receive set, so after exhausted retries the caller sees 0x800A0000.
            bool statusFlag = _ErrorCode == 0;
            SetIOBufferResponse(statusFlag);
            result.Response.StatusCode = _ErrorCode;
            // Setting IsCompleted is what releases ExecuteQuerySync's polling loop.
            result.IsCompleted = true;
        }

        /// <summary>
        /// Receive data from 770 master
        /// </summary>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <returns></returns>
        bool Receive(int index, int subIndex)
        {
            // A missing node, device, request or result returns false without touching the state,
            // so Run moves to Retry. A node of none of the three handled types also returns false.
            bool isReceived = false;
            if (_Node == null)
            {
                Log.Debug("FF770ChannelMaster : Receive : Node is null.");
                return isReceived;
            }

            if (this.Device == null)
            {
                Log.Debug("FF770ChannelMaster : Receive : Device is null.");
                return isReceived;
            }

            if (CurrentRequest == null)
            {
                Log.Debug("FF770ChannelMaster : Receive : Current request is null.");
                return isReceived;
            }

            AsyncQueryResult result = this.CurrentRequest.AsyncResult as AsyncQueryResult;
            if (result == null)
            {
                Log.Debug("FF770ChannelMaster :: Receive : AsyncQueryResult is null");
                return isReceived;
            }

            // A write sends the request's Data. A read returns a single value into DataValue,
            // which stays null after a write.
            if (_Node is Parameter)
            {
                object value = null;
                var inputData = new ParameterFrame(_Node);
                isReceived = this.CurrentRequest.IsWriteRequest ? inputData.WriteData(this.CurrentRequest.Data) : inputData.ReadData(out value);

                // On failure, the node handlers clear Data and set status Bad. They also set
                // Retry, matching what Run does with the false return.
                if (inputData != null && isReceived)
                {
                    result.Response.DataValue = value;
                    _ErrorCode = Common.StatusCode.Good.Code;
                    result.Response.StatusCode = Common.StatusCode.Good.Code;
                    result.IsCompleted = true;
                }
                else
                {
                    result.Response.Data = null;
                    result.Response.StatusCode = Common.StatusCode.Bad.Code;
                    this._FFRequestState = FFRequestState.Retry;
                }
            }
            else if (_Node is ParameterArray)
            {
                var inputData = new ParameterArrayFrame(_Node, _Frame.Index, _Frame.SubIndex);
                byte[] data = null;
                byte[] reservedByte = null;
                // RESERVED_A is read through ReadReservedParameter with the request data and
                // counts as received whatever the write flag or the returned bytes.
                if (this.CurrentRequest.ParameterName.Equals("RESERVED_A"))
                {
                    reservedByte = inputData.ReadReservedParameter(this.CurrentRequest.Data);
                    isReceived = true;
                }
                else
                {
                    isReceived = this.CurrentRequest.IsWriteRequest ? inputData.WriteData(this.CurrentRequest.Data) : inputData.ReadDataValueArray(out data);
                }
                

                if (inputData != null && isReceived != false)
                {
                    // Reserved bytes take precedence; otherwise the array read's bytes are
                    // returned, which are null after a write.
                    result.Response.Data = reservedByte != null ? reservedByte : data;
                    _ErrorCode = Common.StatusCode.Good.Code;
                    result.Response.StatusCode = Common.StatusCode.Good.Code;
                    result.IsCompleted = true;
                }
                else
                {
                    result.Response.Data = null;
                    result.Response.StatusCode = Common.StatusCode.Bad.Code;
                    this._FFRequestState = FFRequestState.Retry;
                }
            }
            else if (_Node is ParameterRecord)
            {
                object[] values = null;
                var inputData = new ParameterRecordFrame(_Node, _Frame.Index, _Frame.SubIndex);
                // Record reads return several values, which go into DataValues rather than Data.
                isReceived = this.CurrentRequest.IsWriteRequest ? inputData.WriteData(this.CurrentRequest.Data) : inputData.ReadDataValues(out values);

                if (inputData != null && isReceived)
                {
                    result.Response.DataValues = values;
                    _ErrorCode = Common.StatusCode.Good.Code;
                    result.Response.StatusCode = Common.StatusCode.Good.Code;
                    result.IsCompleted = true;
                }
                else
                {
                    result.Response.Data = null;
                    result.Response.StatusCode = Common.StatusCode.Bad.Code;
                    this._FFRequestState = FFRequestState.Retry;
                }
            }

            return isReceived;
        }

        /// <summary>
        /// Send data to 770 master
        /// </summary>
        internal void Send()
        {
            string type;

            try
            {
                // The node is cleared first, so a request that resolves no parameter fails in
                // Receive instead of acting on the previous request's node.
                _Node = null;
                // Get the current request and read the index and subindex
                if (CurrentRequest == null)
                {
                    Log.Error("FF770ChannelMaster::Send:failed to get current request. Current request is null.");
                    return;
                }

                // FFFrame.Unpack supplies the Index and SubIndex used to find the parameter below.
                byte[] inputData = CurrentRequest.Data as byte[];
                _Frame = FFFrame.Unpack(inputData);

                int paramIndex = 0;

                // These early returns leave _Node null and the state unchanged, so Run goes to
                // Receive, which fails and leads to Retry.
                if (Device == null || Device.Children == null || Device.Children.Count <= 0)
                {
                    Log.Error("FF770ChannelMaster::Send:Error to load 770 Device. Device is null.");
                    return;
                }

                // The VFD is expected as the device's second child.
                _Vfd = Device.Children[1] as Velledex.FoundationFieldbus.Vfd;
                // A request type of "Resouce" is matched as "Resource"; any other type is compared
                // unchanged with each block's type name.
                type = CurrentRequest.Type.Equals("Resouce") ? "Resource" : CurrentRequest.Type;

                // The block used is the first one whose type name matches and whose DirectoryIndex
                // equals the request's.
                var block = _Vfd.Children.Where(B =>
                {
                    if (B is Block)
                    {
                        if ((B as Block).Type.ToString() == type)
                        {
                            return (B as Block).DirectoryIndex == CurrentRequest.DirectoryIndex;
                        }
                    }

                    return false;
                }).FirstOrDefault() as Block;

                if (block == null)
                {
                    Log.Error("FF770ChannelMaster::Send:Error while loading block. Block is null.");
                    return;
                }

                // The parameter index is relative to the block: frame Index 1005 in a block at
                // DirectoryIndex 1000 gives 5. Other block types leave it at 0.
                switch (block.Type)
                {
                    case BlockType.Resource:
                        paramIndex = _Frame.Index - block.DirectoryIndex;
                        break;
                    case BlockType.Transducer:
                        paramIndex = _Frame.Index - block.DirectoryIndex;
                        break;
                    case BlockType.Function:
                        paramIndex = _Frame.Index - block.DirectoryIndex;
                        break;
                }

                _Node = block.GetParameterByIndex(paramIndex);
            }
            catch (Exception ex)
            {
                // Setting Retry here makes Run skip the Receive step for this attempt.
                _ErrorCode = 0x80050000u;
                _FFRequestState = FFRequestState.Retry;
                Log.ErrorException("FFChannelMaster:: Send(): Error while reading the index", ex);
            }
        }

        /// <summary>
        /// Update current traffic data from current request
        /// </summary>
        protected override void SetIOBufferRequest()
        {
            // Written under the traffic lock, since the traffic buffer is shared with the base
            // class queue.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.RequestParameter = this.CurrentRequest.ParameterName;
                _CurrTrafficData.RequestData.Data = this.CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// Update current traffic data from response
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] inputData = CurrentRequest.Data as byte[];
            FFFrame frame = FFFrame.Unpack(inputData);
            // The request data must hold at least 8 bytes. For RESTART, the bytes after the first
            // 8 are logged: 12 input bytes give 4 logged bytes.
            byte[] dataBytes = new byte[inputData.Length - 8];
            var paramIndex = frame.SubIndex;

            // Without a VFD, nothing is logged to the traffic queue for this attempt.
            if (_Vfd == null)
            {
                Log.Debug("FF770ChannelMaster :: SetIOBufferResponse : failed to load VFD. VFD is null");
                return;
            }

            try
            {
                if (CurrentRequest.ParameterName.Equals("RESTART"))
                {
                    Array.Copy(inputData, 8, dataBytes, 0, dataBytes.Length);
                }
                else
                {
                    // Other parameters log the VFD's current content at the frame index. If that
                    // read throws, the zero-filled buffer remains.
                    dataBytes = _Vfd.ReadFromIndex(frame.Index);
                }
            }
            catch (Exception ex) { Log.ErrorException("Node exception ", ex); }

            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.ParameterStatus = this.CurrentRequest.IsWriteRequest;
                _CurrTrafficData.RequestData.RequestParameter = this.CurrentRequest.ParameterName;
                // Invalid attempts log the frame's own data instead of the bytes read.
                _CurrTrafficData.ResponseData.Data = isValid ? dataBytes : frame.Data;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            base.EnqueueChannelTrafficData();
        }

        /// <summary>
        /// OnLiveDeviceListChanges event on Fieldbus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLiveDeviceListChanges(object sender, LiveListEventArgs e)
        {
            // Runs on a segment event only when ISPOWERMODEENABLED converts to true and setup has
            // not yet succeeded. An exception leaves the flag false, so the next segment event
            // tries again.
            if ((e.ChangedDevice is Segment) 
                    && System.Convert.ToBoolean(this.ConnectionProperties["ISPOWERMODEENABLED"])
                    && !_IsPowerSegmentEnabled)
            {
                try
                {
                    Segment segment = e.ChangedDevice as Segment;
                    if (segment == null)
                    {
                        return;
                    }
                    // A visitor node address is replaced with 252 before power is checked.
                    if (Cfg770.IsVisitorAddress(segment.GetNodeAddress()))
                    {
                        segment.SetNodeAddress(252);
                    }
                    if (!segment.IsPowerSegment())
                    {
                        //enable the power
                        segment.SetPowerSegment(true);
                        Log.Debug("Power is enabled for segment of id " + segment.DeviceId);
                    }
                    // Marked done only after the address and power steps finish without an
                    // exception.
                    _IsPowerSegmentEnabled = true;
                }
                catch (Exception ex)
                {
                    Log.ErrorException("OnLiveDeviceListChanges:: Exception occured while SetNodeAddress functiona called ", ex);
                }
            }

            // Any added device triggers a fresh lookup of the configured device, which may still
            // return null.
            if (e.ChangedDevice is  Velledex.FoundationFieldbus.Device && e.Change == ChangeType.Add)
            {
                this.Device = Fieldbus.Instance.FindDeviceById(_ConnectionProperties["FFDEVICEID"]);
            }
            if (OnDeviceStatusUpdateEvent != null)
            {
                // Subscribers receive the change type as its name string.
                OnDeviceStatusUpdateEvent(e.Change.ToString());
            }
        }

        /// <summary>
        /// Dispose managed and unmanaged resources
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {

            // Only the data source list is released here; the worker loop and the live-list
            // subscription are left as they are.
            if (isDisposable)
            {
                if (_Devices != null)
                {
                    _Devices.Clear();
                    _Devices = null;
                }
            }
        }
    }
}
