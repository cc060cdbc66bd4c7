/*
 * Carries HART command frames to devices through an OPC proxy server instead of a serial line, and
 * answers each one with a rebuilt and parsed HART reply. ExecuteQuery checks and queues a query,
 * then blocks while pumping Windows messages. Meanwhile the Run loop serves one queued request at
 * a time. Send strips the request to its payload and writes it through Server. ProcessResponseData
 * wraps the reply in a HART frame held in _DataBuffer, and ProcessIncomingData parses it one state
 * per call, after which the loop either retries or Respond completes the caller's result. The
 * buffer, cursors, error code and current request are shared fields, so only one request can be in
 * flight. Shutdown stops the loop and Dispose releases the OPC groups and the server connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.HART;
using Opc;
using System.Threading;
using SOLRELIO.Util;
using System.Runtime.InteropServices;
using Opc.Da;
using System.Diagnostics;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.FF.DataAccess;
namespace SOLRELIO.DortaTro
{
    public class AMSChannelMaster : ChannelBase, IAMSChannel
    {
        /// <summary>
        /// Parsed fields of the current reply, filled one at a time as ProcessIncomingData walks
        /// _DataBuffer; Respond unpacks into a separate HartFrame of its own.
        /// </summary>
        protected HartFrame _HartFrame;
        public bool DelayedResponse;
        /// <summary>
        /// Parser state shared by Send, ProcessIncomingData and Respond: Send rewinds it to
        /// ReadLowerHARTID, each ProcessIncomingData call moves it one step, and Respond copies a
        /// frame out only when it ended at FrameProcessed or ErrorInResponse.
        /// </summary>
        private HartFrameState _FrameState;
        /// <summary>
        /// Bytes the parser reads. It starts as 1024 zero bytes, but ResponseReceived replaces it
        /// with the frame from ProcessResponseData, so afterwards its length is that of the last
        /// rebuilt reply; Reset zeroes whichever array it holds and SetIOBufferResponse logs it.
        /// </summary>
        protected byte[] _DataBuffer = new byte[1024];
        public int CurrentPosition
        {
            get { return _CurrentPosition; }
            set { _CurrentPosition = value; }
        }
        /// <summary>
        /// Index of the next byte ProcessIncomingData reads; after ReadChecksum it points just past
        /// the checksum byte.
        /// </summary>
        protected int _ProcessCursorPosition;
        /// <summary>
        /// Index of the delimiter byte; both the checksum XOR and the copy in Respond start here.
        /// </summary>
        protected int _FrameStart;
        /// <summary>
        /// Current step of the Run loop; every served, failed or replaced request ends back at
        /// GetRequest.
        /// </summary>
        private HartRequestState _HartRequestState = HartRequestState.GetRequest;
        /// <summary>
        /// Status returned by WriteHARTFrameItem; only zero lets the reply be parsed, any other
        /// value sends the request to ProcessRetry.
        /// </summary>
        private long _StatusCode;
        /// <summary>
        /// Raw bytes of the request being served, kept because ProcessResponseData copies its
        /// delimiter, address and command into the rebuilt frame.
        /// </summary>
        private byte[] _QueryData;
        /// <summary>
        /// Index of the first data byte of the reply, which ReadEndofFrame checks as the response
        /// code; -1 until a data section has been reached.
        /// </summary>
        protected int _StatusCodePosition = -1;
        /// <summary>
        /// Outcome of the current request; Respond writes it as the final status code, so
        /// ProcessRetry clears it before each new attempt.
        /// </summary>
        protected uint _ErrorCode;
        /// <summary>
        /// Reply bytes that WriteHARTFrameItem fills through its out parameter.
        /// </summary>
        private byte[] _ResponseData;
        /// <summary>
        /// Command number taken from the request header; it is passed to the server and appears in
        /// the unpack failure log.
        /// </summary>
        private short _CommandNumber;
        private int _CurrentPosition;
        /// <summary>
        /// OPC groups keyed by string; Dispose removes each group from Server before clearing the
        /// collection.
        /// </summary>
        private Dictionary<string, OPCClientGroup> _OPCClientgroupCollection = new Dictionary<string, OPCClientGroup>();
        private OPCProxyServer _Server;

        public Dictionary<string, OPCClientGroup> OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }
        public OPCProxyServer Server
        {
            get { return _Server; }
            set { _Server = value; }
        }
        private enum PeekMessageOption : int
        {
            PM_NOREMOVE = 0x0000,
            PM_REMOVE = 0x0001,
        };
        /// <summary>
        /// These user32 calls let ExecuteQuery keep dispatching the calling thread's Windows
        /// messages while it blocks, so a window thread that waits on a query goes on handling its
        /// messages.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PeekMessage(ref MSG lpMsg, int hwnd,
        int wMsgFilterMin, int wMsgFilterMax, PeekMessageOption wRemoveMsg);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool TranslateMessage([InAttribute()] ref MSG lpMsg);
        [DllImport("user32.dll", SetLastError = true)]
        static extern int DispatchMessage([InAttribute()] ref MSG lpMsg);

        /// <summary>
        /// The proxy server is only created here; it is first contacted in Connect, when a plant
        /// server name is given.
        /// </summary>
        public AMSChannelMaster()
        {
            Server = new OPCProxyServer();
            _HartFrame = new HartFrame();
        }
        /// <summary>
        /// Sets the stop flag that ends both the Run loop and any ExecuteQuery wait, then polls
        /// every 10 ms for up to 3000 ms until Run reports that it has stopped. Dispose runs after
        /// that wait even if the loop is still running.
        /// </summary>
        public override void Shutdown()
        {
            _StopMaster = true;
            this.Stop();
            HiPerfTimer timer = new HiPerfTimer();
            timer.Start(3000);
            while (this.IsRunning && !timer.IsExpired)
            {
                Thread.Sleep(10);
            }
            if (_MasterThread != null)
            {
                _MasterThread = null;
            }

            Dispose(true);
        }
        public override SOLRELIO.Common.StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            // The plant server is contacted only when a PLANTSERVERNAME connection property is given;
            // with no properties the channel starts with no server connection.
            if (this._ConnectionProperties != null && this._ConnectionProperties.ContainsKey(Constants.PLANT_SERVER_NAME) && Server.Connect(_ConnectionProperties[Constants.PLANT_SERVER_NAME]) == false)
            {
                Log.Error("AMSChannelMaster :: Connect: Service connection failed!!!!");
                diagnosticInfo = new DiagnosticInfo(SOLRELIO.Common.StatusCode.Bad);
                return SOLRELIO.Common.StatusCode.Bad;
            }
            this.Start();
            diagnosticInfo = new DiagnosticInfo(SOLRELIO.Common.StatusCode.Good);
            return SOLRELIO.Common.StatusCode.Good;
        }
        /// <summary>
        /// This overload ignores plantServer and never contacts Server; it only starts the channel
        /// and always returns true.
        /// </summary>
        public bool Connect(string plantServer)
        {
            Start();
            return true;
        }
        /// <summary>
        /// Blocks the caller: the query is checked and queued, then the method waits until its
        /// result completes or the channel is stopped.
        /// </summary>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.Data, "query.Data");
            PreProcessRequest(query);
            if (!IsValidRequest(query))
            {
                Log.Error("Invalid HartIP request. ");
                // A request that fails IsValidRequest is rejected here before it is queued, so Run
                // never sees it.
                throw new System.ArgumentException("Checksum failed", "query.Data");
            }

            AsyncQueryResult task = new AsyncQueryResult();
            query.AsyncResult = task;
            AddRequest(query);
            MSG msg = new MSG();
            // query.AsyncResult is read again on every pass because Run may swap in a new, already
            // completed result when sending throws. The method returns whichever object is there
            // last, which may still be incomplete if the stop flag ended the wait.
            while (!query.AsyncResult.IsCompleted && !_StopMaster )
            {
                // Pending messages are removed and dispatched one after another, and the thread
                // then sleeps 50 ms before it checks again.
                while (PeekMessage(ref msg, 0, 0, 0, PeekMessageOption.PM_REMOVE))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                    if (query.AsyncResult.IsCompleted || _StopMaster)
                        break;
                }
                Thread.Sleep(50);

            }
            return query.AsyncResult;
        }
        /// <summary>
        /// Each DeviceID is added only once, and the reference count grows only for a newly added
        /// device; nothing changes when _Devices is null.
        /// </summary>
        public override void RequestChannel(IDataSource dataSource)
        {
            if (_Devices != null && _Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault() == null)
            {
                _Devices.Add(dataSource);
                _ReferenceCount++;
            }
        }
        /// <summary>
        /// The count drops on every call, even for a device that was never listed; at zero or below
        /// the channel removes itself from ObjectRegistry and shuts down.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (_Devices != null && _Devices.Count > 0)
            {
                _Devices.Remove(dataSource);
            }
            _ReferenceCount--;
            if (_ReferenceCount <= 0)
            {
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));
                Log.Info("Channel is closed for the port");
                Shutdown();
            }
        }
        /// <summary>
        /// Cuts the request down to the payload Server expects and sends it synchronously; the
        /// reply and status are left in fields for the ResponseReceived step. It returns null when
        /// the query's result is not an AsyncQueryResult.
        /// </summary>
        private IAsyncResult SendRawCommand(IChannelQuery query)
        {
            AsyncQueryResult asyncResult = query.AsyncResult as AsyncQueryResult;
            if (asyncResult == null)
                return asyncResult;

            Guard.ArgumentNotNull(query, "ChannelQuery");
            Guard.ArgumentNotNull(query.Data, "query.data");
            byte[] byte_TransmitData = null;
            _CurrTrafficData = new IOBuffer();
            _ResponseData = null;
            _QueryData = query.Data as byte[];
            asyncResult.RetryCount = asyncResult.RetryCount;
            // A request of 14 bytes or more has a 13-byte header with the command at index 11, and
            // its payload runs from index 13 up to, but not including, the last byte. For a
            // 20-byte request that is indices 13 to 18, six bytes.
            if (_QueryData.Length >= 14)
            {
                byte_TransmitData = new byte[_QueryData.Length - 14];
                for (int i = 13; i < _QueryData.Length - 1; i++)
                {
                    byte_TransmitData.SetValue(_QueryData[i], i - 13);
                }
                _CommandNumber = _QueryData[11];
            }
            else if (_QueryData.Length >= 10)
            {
                // A request of 10 to 13 bytes has a 9-byte header with the command at index 7, and
                // its last byte is left out as well; an 11-byte request sends only index 9.
                byte_TransmitData = new byte[_QueryData.Length - 10];
                for (int i = 9; i < _QueryData.Length - 1; i++)
                {
                    byte_TransmitData.SetValue(_QueryData[i], i - 9);
                }
                _CommandNumber = _QueryData[7];
            }
            else
            {
                // A shorter request sends an empty payload.
                byte_TransmitData = new byte[0];
                _CommandNumber = _QueryData.Length < 10 ? _QueryData[7] : _QueryData[11];
            }
            SetIOBufferRequest();
            // WriteHARTFrameItem returns the status and fills _ResponseData; Run reads both in the
            // ResponseReceived step.
            _StatusCode = Server.WriteHARTFrameItem(byte_TransmitData, _CommandNumber, out _ResponseData);

            return asyncResult;
        }
        /// <summary>
        /// Under the traffic lock, stores the current request's bytes and a time stamp in the
        /// record that SendRawCommand created.
        /// </summary>
        protected override void SetIOBufferRequest()
        {
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.Data = CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }
        /// <summary>
        /// Completes the traffic record with the current _DataBuffer and its validity, then queues
        /// the record; failed attempts call it as well as Respond.
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = _DataBuffer;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// A single worker loop that takes each request through the HartRequestState steps and
        /// pauses 1 ms between steps until the stop flag is set.
        /// </summary>
        protected override void Run()
        {
            bool deviceResponse = false;
            _IsRunning = true;
            HartFrameState FrameState = HartFrameState.ReadLowerHARTID;
            while (!_StopMaster)
            {
                switch (_HartRequestState)
                {
                    case HartRequestState.GetRequest:
                        {
                            // While idle, the queue is checked every 5 ms.
                            if (_RequestQueue.Count > 0)
                            {
                                _HartRequestState = HartRequestState.ReadRequestFromQueue;
                            }
                            else
                            {
                                Thread.Sleep(5);
                            }
                        }
                        break;
                    case HartRequestState.ReadRequestFromQueue:
                        CurrentRequest = GetNextRequest();
                        // A null request sends the loop back to polling, and continue skips the 1
                        // ms pause at the bottom.
                        if (CurrentRequest == null)
                        {
                            {
                                _HartRequestState = HartRequestState.GetRequest;
                                continue;
                            }
                        }
                        _HartRequestState = HartRequestState.SendHartRequest;
                        break;
                    case HartRequestState.SendHartRequest:
                        try
                        {
                            // Send blocks through the server write and the request delay, so by
                            // the next step the reply is already in _ResponseData.
                            Send();
                            _HartRequestState = HartRequestState.ResponseReceived;
                        }
                        catch (Opc.ResultIDException e)
                        {
                            SOLRELIO.Common.StatusCode resultCode = SOLRELIO.Common.StatusCode.Bad;

                            if (deviceResponse == false)
                            {
                                Log.Error(string.Format("AMSChannelMaster->Run: Exception occurred {0}", e.Message));
                            }
                            else
                            {
                                Log.Error((string.Format("AMSChannelMaster->Run: Exception occurred {0}", e.Message)));
                            }
                            // Only E_NOTSUPPORTED and E_NETWORK_ERROR get the fixed code below and
                            // set deviceResponse; any other OPC result is reported as Bad.
                            if (e.Result == Opc.ResultID.E_NOTSUPPORTED ||
                                e.Result == Opc.ResultID.E_NETWORK_ERROR)
                            {
                                resultCode = (SOLRELIO.Common.StatusCode)2147811328u;
                                deviceResponse = true;
                            }
                            // A finished result replaces the caller's, so the wait loop in
                            // ExecuteQuery stops, and the machine goes on to the next request.
                            if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                            {
                                AMSAsyncQueryResult task = new AMSAsyncQueryResult();
                                task.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                task.Response.StatusCode = (SOLRELIO.Common.StatusCode)resultCode.Code;
                                task.IsCompleted = true;
                                CurrentRequest.AsyncResult = task;
                            }
                            // These failures skip ProcessRetry and Respond, so no retry is made
                            // and no traffic response is logged.
                            _HartRequestState = HartRequestState.GetRequest;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(string.Format("AMSChannelMaster->Run: Exception occurred {0}", ex.Message));
                            // Any other exception also completes the caller with Bad, but without
                            // diagnostic info.
                            if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                            {
                                SOLRELIO.Common.StatusCode resultCode = SOLRELIO.Common.StatusCode.Bad;
                                AMSAsyncQueryResult task = new AMSAsyncQueryResult();
                                task.Response.StatusCode = (SOLRELIO.Common.StatusCode)resultCode.Code;
                                task.IsCompleted = true;
                                CurrentRequest.AsyncResult = task;
                            }
                            _HartRequestState = HartRequestState.GetRequest;
                        }
                        break;
                    case HartRequestState.ResponseReceived:
                        try
                        {
                            byte[] byte_data = null;
                            // Only a zero server status leads to parsing, and the reply, wrapped
                            // as a HART frame, replaces _DataBuffer.
                            if (_StatusCode == 0)
                            {
                                byte_data = ProcessResponseData(_ResponseData, _QueryData);
                                _DataBuffer = byte_data;
                            }
                            else
                            {
                                _HartRequestState = HartRequestState.ProcessRetry;
                                SetIOBufferResponse(false);
                                break;
                            }
                            do
                            {
                                // Each call moves the parser one state. A frame with data takes
                                // ten calls from ReadLowerHARTID to FrameProcessed, with a 5 ms
                                // pause after each call in between.
                                FrameState = ProcessIncomingData();
                                // ErrorInResponse sets a fixed error code and is turned into
                                // FrameProcessed so that the loop ends; the _FrameState field
                                // keeps ErrorInResponse, which Respond also accepts.
                                if (FrameState == HartFrameState.ErrorInResponse)
                                {
                                    _ErrorCode = 1083244542u;
                                    FrameState = HartFrameState.FrameProcessed;
                                }
                                else if (FrameState == HartFrameState.FrameProcessed)
                                {
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(5);
                                }


                            } while (FrameState != HartFrameState.ReadFailed && FrameState != HartFrameState.FrameProcessed);

                            if (FrameState == HartFrameState.FrameProcessed)
                            {
                                _HartRequestState = HartRequestState.PreparingResponse;
                            }

                            // A frame rejected by ReadEndofFrame, or a busy reply seen in
                            // ReadCommandDataBytes, ends as ReadFailed and goes to retry.
                            if (FrameState == HartFrameState.ReadFailed)
                            {
                                _HartRequestState = HartRequestState.ProcessRetry;
                            }
                        }
                        catch (System.ComponentModel.Win32Exception e)
                        {
                            Log.Error("HartChannelMaster->Run: Error while reading from serial port " + e.Message);
                            _ErrorCode = 2147811328u;
                            _HartRequestState = HartRequestState.ProcessRetry;
                        }
                        catch (Exception e)
                        {
                            Log.Error("HartChannelMaster->Run: Error while reading from serial port " + e.Message);
                            _ErrorCode = 2147811328u;
                            _HartRequestState = HartRequestState.ProcessRetry;
                        }
                        break;

                    case HartRequestState.ProcessRetry:
                        {
                            // Retries are counted on the query's own result object. If RetryCount
                            // starts at 0, a NumberOfRetry of 2 allows three sends in all, each
                            // resend coming after RetryDelay.
                            AsyncQueryResult task = CurrentRequest.AsyncResult as AsyncQueryResult;

                            if (task.RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                SetIOBufferResponse(false);
                                task.RetryCount++;
                                _ErrorCode = 0;
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _HartRequestState = HartRequestState.SendHartRequest;
                            }
                            else
                            {
                                // Once the retries are used up, the request still goes to Respond,
                                // with the fixed failure code in _ErrorCode.
                                _HartRequestState = HartRequestState.PreparingResponse;
                                _ErrorCode = 2148139008u;
                            }
                        }
                        break;

                    case HartRequestState.PreparingResponse:
                        // Respond completes the caller's result, which ends the wait in
                        // ExecuteQuery.
                        Respond();
                        _HartRequestState = HartRequestState.GetRequest;
                        break;
                }
                Thread.Sleep(1);
            }
            // Clearing this flag lets the wait in Shutdown end.
            _IsRunning = false;
        }
        /// <summary>
        /// Copies the parsed frame into the caller's result, derives its status, logs the traffic
        /// and marks the result complete.
        /// </summary>
        private void Respond()
        {
            bool isValid = true;
            AsyncQueryResult task = CurrentRequest.AsyncResult as AsyncQueryResult;

            if (_FrameState == HartFrameState.FrameProcessed ||
                _FrameState == HartFrameState.ErrorInResponse)
            {
                // The copy runs from the delimiter to the cursor. For a short-address reply with
                // three data bytes the cursor stands past the checksum, giving 1 delimiter + 1
                // address + 1 command + 1 length + 3 data + 1 checksum = 8 bytes; after
                // ErrorInResponse the cursor stops before the checksum.
                int DataLength = _ProcessCursorPosition - _FrameStart;
                if (DataLength < 7)
                {
                    isValid = false;
                    Log.Info("Couldn't read complete data...");
                }
                task.Response.Data = new byte[DataLength];
                Array.Copy(_DataBuffer, _FrameStart, task.Response.Data, 0, DataLength);

            }
            // A missing result, or one shorter than 7 bytes, is reported as a failed IO operation,
            // with the retry count in the diagnostic text.
            if (task.Response.Data == null || task.Response.Data.Length < 7)
            {
                isValid = false;
                task.Response.DiagnosticInfo = new DiagnosticInfo(2148139008u);
                task.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Hart IO Operation : Number of retries " + task.RetryCount;
            }
            // A frame longer than 7 bytes is unpacked again, and its first data byte becomes both
            // _ErrorCode and the status.
            if (task.Response.Data != null && task.Response.Data.Length > 7)
            {

                HartFrame AMSHartFrame = new HartFrame();

                AMSHartFrame.Unpack(task.Response.Data);
                task.Response.StatusCode = ((SOLRELIO.Common.StatusCode)(uint)(_ErrorCode = AMSHartFrame.Data[0]));
            }
            if (SOLRELIO.Common.StatusCode.IsError(task.Response.StatusCode))
            {
                Log.Debug(string.Format("Failed to unpack the data for Command number : {0} and its StatusCode {1}", _CommandNumber, task.Response.StatusCode.Code));
            }
            // Any nonzero error marks the logged traffic record invalid.
            if (_ErrorCode != 0)
            {
                isValid = false;
            }
            SetIOBufferResponse(isValid);

            // The final status is _ErrorCode, whatever was set above; marking the result complete
            // releases ExecuteQuery.
            task.Response.StatusCode = (SOLRELIO.Common.StatusCode)_ErrorCode;
            task.IsCompleted = true;
            Thread.Sleep(100);
        }
        /// <summary>
        /// Moves the parser one state, reading _DataBuffer at _ProcessCursorPosition, and returns
        /// the new state. The first two states read no bytes, because the rebuilt frame begins with
        /// the delimiter.
        /// </summary>
        private HartFrameState ProcessIncomingData()
        {
            switch (_FrameState)
            {
                case HartFrameState.ReadLowerHARTID:
                    _FrameState = HartFrameState.ReadSyncCharacter;
                    break;
                case HartFrameState.ReadSyncCharacter:
                    _FrameState = HartFrameState.ReadDelimiter;
                    break;
                case HartFrameState.ReadDelimiter:
                    _FrameStart = _ProcessCursorPosition;
                    _HartFrame.Delimiter = (HartDelimiter)(int)_DataBuffer[_ProcessCursorPosition];
                    _ProcessCursorPosition++;
                    _FrameState = HartFrameState.ReadAddress;
                    break;
                case HartFrameState.ReadAddress:
                    int AddressLength = 1;
                    // A long address takes five bytes and a short one a single byte; each new byte
                    // is shifted in below the earlier ones, so the first byte ends up highest.
                    if (_HartFrame.IsLongAddress == true)
                    {
                        AddressLength = 5;
                    }
                    _HartFrame.Address |= (int)(_DataBuffer[_ProcessCursorPosition]);
                    _ProcessCursorPosition++;
                    for (int i = 1; i < AddressLength; i++)
                    {
                        _HartFrame.Address <<= 8;
                        _HartFrame.Address |= (int)(_DataBuffer[_ProcessCursorPosition]);
                        _ProcessCursorPosition++;
                    }
                    _FrameState = HartFrameState.ReadCommand;
                    break;
                case HartFrameState.ReadCommand:
                    _HartFrame.Command = _DataBuffer[_ProcessCursorPosition];
                    _ProcessCursorPosition++;
                    _FrameState = HartFrameState.ReadCommandDataLength;
                    break;
                case HartFrameState.ReadCommandDataLength:
                    // The length byte sizes the data array, and a zero length goes straight to the
                    // checksum.
                    _HartFrame.CommandDataLength = _DataBuffer[_ProcessCursorPosition];
                    _HartFrame.DataSize = _HartFrame.CommandDataLength;
                    _HartFrame.AllocDataBuffer();
                    _ProcessCursorPosition++;

                    if (_HartFrame.CommandDataLength == 0)
                    {
                        _FrameState = HartFrameState.ReadChecksum;
                    }
                    else
                    {
                        _FrameState = HartFrameState.ReadCommandData;
                    }
                    break;
                case HartFrameState.ReadCommandData:
                    if (_HartFrame.DataSize != 0)
                    {
                        _FrameState = HartFrameState.ReadCommandDataBytes;
                    }
                    else
                    {
                        _FrameState = HartFrameState.ReadChecksum;
                    }

                    // No byte is read here; the position of the first data byte is saved so that
                    // ReadEndofFrame can check it as the response code.
                    _StatusCodePosition = _ProcessCursorPosition;
                    break;

                case HartFrameState.ReadCommandDataBytes:
                    byte[] data = new byte[_HartFrame.DataSize];
                    Array.Copy(_DataBuffer, _ProcessCursorPosition, data, 0, _HartFrame.DataSize);
                    _HartFrame.Data = data;
                    // The first data byte is also kept as _ErrorCode.
                    _ErrorCode = _HartFrame.Data[0];
                    _ProcessCursorPosition += _HartFrame.DataSize;

                    if (_HartFrame.Data == null || _HartFrame.Data.Length != _HartFrame.DataSize)
                    {
                        Log.Error(string.Format("Response Data is not sufficient for the command {0}", _HartFrame.Command));
                        _FrameState = HartFrameState.ReadFailed;
                    }
                    else
                    {
                        // Modbus Over Hart communication needs to check their additional response code for Modbus Errors which are encreptulate
                        //into hart response.
                        if (_HartFrame.Command == 170 && _HartFrame.Data.Length == 7)
                        {
                            // For command 170 with seven data bytes, the byte three places before
                            // the cursor is data byte 4 (7 − 3). An illegal-data-address value
                            // ends parsing with ErrorInResponse, and a busy value ends it with
                            // ReadFailed, which Run retries.
                            byte MODBUS_HART_ERROR_RESPONSE = _DataBuffer[_ProcessCursorPosition - 3];

                            if (MODBUS_HART_ERROR_RESPONSE == ModbusOverHartExceptions.IllegelDataAddress)
                            {
                                _HartFrame.ErrorCode = MODBUS_HART_ERROR_RESPONSE;
                                return _FrameState = HartFrameState.ErrorInResponse;
                            }
                            else if (MODBUS_HART_ERROR_RESPONSE == ModbusOverHartExceptions.SlaveDeviceBusy)
                            {
                                _HartFrame.ErrorCode = MODBUS_HART_ERROR_RESPONSE;
                                return _FrameState = HartFrameState.ReadFailed;
                            }
                        }
                        {
                            _FrameState = HartFrameState.ReadChecksum;
                        }
                    }

                    break;
                case HartFrameState.ReadChecksum:
                    {
                        _HartFrame.CheckSum = _DataBuffer[_ProcessCursorPosition];
                        // The checksum is the XOR of every byte from the delimiter up to the
                        // checksum byte; for example, 0x06, 0x80, 0x01 and 0x00 XOR to 0x87. A
                        // mismatch only sets CheckSumError and parsing carries on.
                        int CalculateChecksum = 0x00;
                        for (int i = _FrameStart; i < _ProcessCursorPosition; i++)
                        {
                            CalculateChecksum ^= (int)_DataBuffer[i];
                        }
                        _HartFrame.EndTime = DateTime.Now;
                        _HartFrame.CheckSumError = false;
                        if (CalculateChecksum != _HartFrame.CheckSum)
                        {
                            _HartFrame.CheckSumError = true;
                        }
                        _ProcessCursorPosition++;
                        _FrameState = HartFrameState.ReadEndofFrame;
                    }
                    break;
                case HartFrameState.ReadEndofFrame:
                    // A nonzero response code fails the frame so that it is retried; the
                    // greater-than-zero test skips the check while the position is still -1.
                    if (_StatusCodePosition > 0 && _DataBuffer[_StatusCodePosition] != 0)
                    {
                        _FrameState = HartFrameState.ReadFailed;
                    }
                    else
                    {
                        _FrameState = HartFrameState.FrameProcessed;
                    }
                    break;
            }

            return _FrameState;
        }
        /// <summary>
        /// Clears the buffer and cursors, rewinds the parser, sends synchronously, then waits the
        /// request's Delay, or 800 ms when Delay is 0, before Run parses the reply.
        /// </summary>
        private void Send()
        {
            Reset();
            _FrameState = HartFrameState.ReadLowerHARTID;
            CurrentRequest.AsyncResult = SendRawCommand(CurrentRequest);
            if (CurrentRequest != null)
            {
                Thread.Sleep(CurrentRequest.Delay == 0 ? 800 : CurrentRequest.Delay);
            }
        }
        /// <summary>
        /// Only the cursors are reset and the current buffer zeroed; the buffer keeps its length.
        /// </summary>
        private void Reset()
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
        /// Wraps the server reply in a HART frame for the parser: a header taken from the request,
        /// then the reply data, then a checksum byte.
        /// </summary>
        private byte[] ProcessResponseData(byte[] response, byte[] queryData)
        {
            // The first two bytes of the server reply are dropped, and the rest becomes the data
            // section.
            byte[] packet = new byte[response.Length - 2];
            System.Buffer.BlockCopy(response, 2, packet, 0, packet.Length);

            byte[] temp_Array = null;
            if (packet != null)
            {
                if (queryData != null)
                {
                    // A request of 14 bytes or more gives an 8-byte header: 7 bytes from request
                    // index 5, which the parser reads as delimiter, five address bytes and
                    // command, then the data length. A shorter request gives 4 bytes: delimiter,
                    // one address byte, command and length.
                    byte[] queryDataPacket = new byte[queryData.Length >= 14 ? 8 : 4];
                    System.Buffer.BlockCopy(queryData, 5, queryDataPacket, 0, queryDataPacket.Length - 1);
                    queryDataPacket[queryDataPacket.Length - 1] = (byte)packet.Length;
                    // Example: a 12-byte request and a 6-byte reply give 4 data bytes and a header
                    // of request bytes 5 to 7 plus 0x04, so the frame is 4 + 4 + 1 = 9 bytes, with
                    // the checksum last.
                    temp_Array = new byte[packet.Length + queryDataPacket.Length + 1];
                    System.Buffer.BlockCopy(queryDataPacket, 0, temp_Array, 0, queryDataPacket.Length);
                    System.Buffer.BlockCopy(packet, 0, temp_Array, (queryDataPacket.Length), packet.Length);
                }
                else
                {
                    temp_Array = new byte[packet.Length + 1];
                    System.Buffer.BlockCopy(packet, 0, temp_Array, 0, packet.Length);
                }
                // The last byte is the XOR of all bytes before it, the same rule ReadChecksum
                // applies.
                int checksum = 0;
                for (int i = 0; i < temp_Array.Length - 1; i++)
                {
                    checksum ^= temp_Array[i];
                }
                temp_Array[temp_Array.Length - 1] = (byte)checksum;
            }
            return temp_Array;
        }
        /// <summary>
        /// When disposing, every OPC group is removed from Server and the server is disconnected if
        /// it is connected, before the base cleanup runs; the group collection is then set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_OPCClientgroupCollection != null && _OPCClientgroupCollection.Count > 0)
                {
                    foreach (var g in _OPCClientgroupCollection.Values)
                    {
                        if (g.ItemCollection != null && g.ItemCollection.Count > 0)
                        {
                            g.ItemCollection.Clear();
                        }
                        if (g.Group != null)
                        {
                            Server.RemoveGroup(g.Group);
                            g.Group = null;
                        }
                    }
                    _OPCClientgroupCollection.Clear();
                }
                if (Server != null)
                {
                    if (Server.IsConnected())
                    {
                        Server.Disconnect();
                    }
                }
                _OPCClientgroupCollection = null;
            }
            base.Dispose(disposing);
        }
    }
}
