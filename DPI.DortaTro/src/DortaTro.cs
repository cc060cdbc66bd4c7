/*
 * Serves channel queries by reading or writing OPC item groups through an OPCProxyServer, then
 * packs each returned value into a big-endian byte array according to the group's declared data
 * type. ExecuteQuery queues a request and blocks the caller, pumping window messages until the
 * request's result completes or a stop is requested. A master thread running Run takes each queued
 * request through Idle, GetRequest, Send, Respond, then CheckRetry or Success. The thread and the
 * helpers it calls share CurrentRequest, _DataBuffer, _StatusCode, _ErrorCode and
 * _CurrTrafficData, so these are valid only for the request in progress. The two XML-mapped
 * classes describe physical networks and take no part in this flow.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using Opc;
using Opc.Da;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.FF;
using SOLRELIO.FF.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Runtime.InteropServices;
using System.Text;


namespace SOLRELIO.DortaTro
{    
    /// <summary>
    /// Object encepsulating FF Communication using AMS
    /// </summary>
    public class AMSFFChannelMaster : SOLRELIO.FF.FFChannelBase, IAMSChannel
    {
        #region Protected Fields
        protected FFFrame _FFFrame;
        protected int _StatusCodePosition = -1;

        public bool DelayedResponse = false;
        #endregion Protected Fields

        #region Private Fields
        /// <summary>
        /// Value of the last item read or written for the current request; cleared by Reset, filled
        /// by ProcessResponseData, packed by GetBytes and copied into the traffic record.
        /// </summary>
        private object _DataBuffer = null;
        protected int _ProcessCursorPosition;
        protected int _FrameStart;
        /// <summary>
        /// State of the master thread's request machine; only Run and Send change it.
        /// </summary>
        private FFRequestState _FFRequestState = FFRequestState.Idle;
        /// <summary>
        /// Outcome of the last response check: 0 when the last item reported S_OK, 0x80000000
        /// otherwise; Run chooses Success or CheckRetry from it.
        /// </summary>
        private long _StatusCode;
        /// <summary>
        /// Code written into the response status by Respond; set to 0x800A0000 when retries run out
        /// and reset to 0 before each retry.
        /// </summary>
        protected UInt32 _ErrorCode;
        /// <summary>
        /// Number of the current attempt, starting at 1 when a new request leaves Idle.
        /// </summary>
        private int _RetryCount = 1;
        private int _CurrentPosition = 0;
        /// <summary>
        /// Groups held for this channel; Dispose removes their server groups and then sets this
        /// field to null, so the property returns null afterwards.
        /// </summary>
        private Dictionary<String, OPCClientGroup> _OPCClientgroupCollection = new Dictionary<string, OPCClientGroup>();
        private OPCProxyServer _Server;
        #endregion Private Field

        #region Public Properties

        /// <summary>
        /// Current Position
        /// </summary>
        public int CurrentPosition
        {
            get { return _CurrentPosition; }
            set { _CurrentPosition = value; }
        }

        /// <summary>
        /// OPCClientgroupCollection
        /// </summary>
        public Dictionary<string, OPCClientGroup> OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }

        /// <summary>
        /// Gets and Sets the OPC ProxyServer
        /// </summary>
        public OPCProxyServer Server
        {
            get { return _Server; }
            set { _Server = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates the new instance of AMSChannelMaster
        /// </summary>
        public AMSFFChannelMaster()
        {
            // The proxy server is created here but not connected; Connect(out DiagnosticInfo)
            // connects it when a plant server name is configured.
            this.Server = new OPCProxyServer();
            _FFFrame = new FFFrame();
        }

        #endregion Constructor

        #region Shutdown

        /// <summary>
        /// Shutdown the transaction level of the network stack.
        /// </summary>
        public override void Shutdown()
        {
            // Setting _StopMaster first ends both the Run loop and any ExecuteQuery wait loop
            // before the thread is awaited.
            _StopMaster = true;
            Stop();

            HiPerfTimer t = new HiPerfTimer();
            // Waits at most for the timer started with 3000 for Run to clear IsRunning; if it does
            // not, shutdown goes ahead anyway.
            t.Start(3000);

            while (IsRunning && !t.IsExpired)
            {
                Thread.Sleep(10);
            }
            
            if (null != _MasterThread)
                _MasterThread = null;
            
            // Dispose clears the groups and disconnects the server, so no request should still be
            // sending when it runs.
            Dispose(true);
        }

        #endregion Shutdown

        #region Connect

        /// <summary>
        /// IMthod to connect
        /// </summary>
        /// <param name="diagnosticInfo">Diognostic Info</param>
        /// <returns>StatusCode</returns>
        public override StatusCode Connect(out Common.DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;

            // Without a PLANTSERVERNAME entry no server connection is attempted, yet the master thread
            // is still started and Good is returned.
            if (this._ConnectionProperties != null && this._ConnectionProperties.ContainsKey(Constants.PLANT_SERVER_NAME))
            {
                if (this.Server.Connect(_ConnectionProperties[Constants.PLANT_SERVER_NAME]) != true)
                {
                    Log.Error("AMSChannelMaster :: Connect: Service connection failed!!!!");
                    diagnosticInfo = new DiagnosticInfo(StatusCode.Bad);
                    return StatusCode.Bad;
                }
            }
            this.Start();
            diagnosticInfo = new DiagnosticInfo(StatusCode.Good);
            return StatusCode.Good;
        }


        /// <summary>
        /// This method connectes to the plant server.
        /// </summary>
        /// <param name="plantServer">Plant Server String</param>
        /// <returns>Connection Status</returns>
        public bool Connect(string plantServer)
        {
            // The plantServer argument is not used: only the master thread is started and true is
            // always returned, without connecting the proxy server.
            this.Start();
            return true;
        }
        #endregion

        #region ExecuteQuery
        
        /// <summary>
        /// Executes the AMS query.
        /// </summary>
        /// <param name="channelQuery"></param>
        /// <returns></returns>
        public override IAsyncResult ExecuteQuery(IChannelQuery channelQuery)
        {
            Guard.ArgumentNotNull(channelQuery, "channelQuery");
            Guard.ArgumentNotNull(channelQuery.Data, "channelQuery.Data");

            // Pre-processing runs before validation, so IsValidRequest sees the request as it is
            // after PreProcessRequest.
            this.PreProcessRequest(channelQuery);
            
            if (!this.IsValidRequest(channelQuery))
            {
                Log.Error("Invalid request. ");
                // Any failed validation is reported with the message "Checksum failed", whatever
                // the actual check was.
                throw new ArgumentException("Checksum failed", "channelQuery.Data");
            }

            //add query to the request queue
            AsyncQueryResult asyncResult = new AsyncQueryResult();

            // The waiting loop below reads channelQuery.AsyncResult on each pass, so a result
            // replaced on the request later by the master thread is what it checks.
            channelQuery.AsyncResult = asyncResult;

            AddRequest(channelQuery);

            #region Perform ASync Operation
            // wait until the IO operation is completed.
            MSG msg = new MSG();
            // Although an IAsyncResult is returned, the caller is blocked here until the result
            // completes or a stop is requested; after a stop the returned result may still be
            // incomplete.
            while (!channelQuery.AsyncResult.IsCompleted && !_StopMaster)
            {
                // PeekMessage with a zero window handle takes messages for any window of the
                // calling thread, so they keep being translated and dispatched while it waits.
                while (PeekMessage(ref msg, 0, 0, 0, PeekMessageOption.PM_REMOVE))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);

                    if (channelQuery.AsyncResult.IsCompleted || _StopMaster)
                        break;
                }

                // Sleeps between pump passes so the wait polls about every 50 milliseconds instead
                // of spinning.
                System.Threading.Thread.Sleep(50);
            }

            #endregion Perform ASync Operation

            return channelQuery.AsyncResult;
        }

        #endregion ExecuteQuery

        /// <summary>
        /// Request Channel
        /// </summary>
        /// <param name="dataSource">Data Source</param>
        public override void RequestChannel(IDataSource dataSource)
        {
            if (null != _Devices)
            {
                // Devices are matched by DeviceID, so a second request for the same device neither
                // adds it again nor raises the reference count.
                IDataSource device = _Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault();

                if (null == device)
                {
                    _Devices.Add(dataSource);
                    // Counts only new devices; if _Devices is null nothing is added or counted.
                    _ReferenceCount++;
                }
            }
        }

        /// <summary>
        /// Release Channel
        /// </summary>
        /// <param name="dataSource">Data Souce</param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (null != _Devices && _Devices.Count > 0)
                _Devices.Remove(dataSource);
            
            // The count drops on each call even when the device was not in the list; with two
            // devices requested, the second release brings it to zero and shuts the channel down.
            _ReferenceCount--;

            if (_ReferenceCount <= 0)
            {
                //Remove IChannel from ObjectRegistry
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));
                Log.Info("Channel is closed for the port");
                // The channel is removed from the registry before Shutdown, so a later lookup by
                // _Name no longer finds this instance.
                Shutdown();
            }           
        }

        #region Run

        /// <summary>
        /// SetIOBufferRequest for Channel
        /// </summary>
        protected override void SetIOBufferRequest()
        {
            // The traffic record is shared with the code that writes traffic entries, so it is
            // filled only under _TrafficeQueueLock.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.RequestParameter = CurrentRequest.ParameterName;
                _CurrTrafficData.RequestData.Data = CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// SetIOBufferResponse for Channel
        /// </summary>
        /// <param name="isValid">isValid is true Requested parameter is valid false otherwise</param>
        protected override void SetIOBufferResponse(bool isValid)
        {
            lock (_TrafficeQueueLock)
            {
                // ParameterStatus records whether the request was a write, not whether it
                // succeeded; validity goes into ResponseData.IsValid.
                _CurrTrafficData.RequestData.ParameterStatus = CurrentRequest.IsWriteRequest;
                _CurrTrafficData.RequestData.RequestParameter = CurrentRequest.ParameterName;
                _CurrTrafficData.ResponseData.Data = _DataBuffer;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }

            // Write a record to channel level file

            EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Run method for AMSChannelMaster Thread
        /// </summary>
        protected override void Run()
        {
            bool isError = false;

            // IsRunning stays true until the loop ends, which is what Shutdown waits on.
            _IsRunning = true;
            
            while (!_StopMaster)
            {
                switch (_FFRequestState)
                {
                    case FFRequestState.Idle:

                        if (_RequestQueue.Count > 0)
                        {
                            // reset retry count
                            _RetryCount = 1;
                            // A new request always starts with one attempt counted, whatever the
                            // previous request used.
                            _FFRequestState = FFRequestState.GetRequest;
                        }
                        else
                        {
                            Thread.Sleep(5);
                        }

                        break;

                    case FFRequestState.GetRequest:
                        {
                            CurrentRequest = GetNextRequest();

                            if (null != CurrentRequest)
                            {
                                _FFRequestState = FFRequestState.Send;
                            }
                            else
                            {
                                _FFRequestState = FFRequestState.Idle;
                                // Goes straight back to Idle without the one millisecond sleep at
                                // the end of the loop.
                                continue;
                            }

                            break;
                        }

                    case FFRequestState.Send:
                        {
                            try
                            {
                                // Send sets the state to Idle before doing IO, so when it throws
                                // the state remains Idle and the request skips Respond and
                                // CheckRetry.
                                Send();
                                _FFRequestState = FFRequestState.Respond;
                            }
                            catch (Opc.ResultIDException ex)
                            {
                                SOLRELIO.Common.StatusCode statusCode = SOLRELIO.Common.StatusCode.Bad;

                                // Both branches log the same text; isError only records that a
                                // not-supported or network error was seen.
                                if (isError == false)
                                {
                                    Log.Error(string.Format("AMSChannelMaster->Run: Exception occured {0}", ex.Message));
                                }
                                else
                                {
                                    Log.Error(string.Format("AMSChannelMaster->Run: Exception occured {0}", ex.Message));
                                }

                                // Only these two OPC result IDs map to status 0x80050000; any
                                // other ResultIDException gives Bad.
                                if (ex.Result == ResultID.E_NOTSUPPORTED ||
                                    ex.Result == ResultID.E_NETWORK_ERROR )
                                {
                                    statusCode = new StatusCode(0x80050000);
                                    isError = true;
                                }

                                // The request's result is replaced by a completed one carrying the
                                // error, which is what ends the caller's wait for this request.
                                if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                                {
                                    AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();
                                    // Carries whatever _ErrorCode holds at this point, which is 0
                                    // when the failure happens after a retry.
                                    asyncResult.Response.DiagnosticInfo = new SOLRELIO.Common.DiagnosticInfo(_ErrorCode);
                                    asyncResult.Response.StatusCode = (SOLRELIO.Common.StatusCode)(statusCode.Code);
                                    asyncResult.IsCompleted = true;
                                    CurrentRequest.AsyncResult = asyncResult;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("AMSChannelMaster->Run: Exception occured {0}", ex.Message));

                                // Non-OPC exceptions complete the request with Bad and no
                                // diagnostic info.
                                if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                                {
                                    SOLRELIO.Common.StatusCode statusCode = SOLRELIO.Common.StatusCode.Bad;
                                    AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();
                                    asyncResult.Response.StatusCode = (SOLRELIO.Common.StatusCode)(statusCode.Code);
                                    asyncResult.IsCompleted = true;
                                    CurrentRequest.AsyncResult = asyncResult;
                                }
                            }
                            break;
                        }

                    case FFRequestState.Respond:
                        // CurrentRequest.AsyncResult here is the result ReadItems or WriteItems
                        // returned in Send; a failed server call leaves no group on it, so
                        // _StatusCode becomes 0x80000000.
                        ProcessResponseData(CurrentRequest.AsyncResult);
                        if (_StatusCode == 0)
                        {
                            _FFRequestState = FFRequestState.Success;
                        }
                        else
                        {
                            _FFRequestState = FFRequestState.CheckRetry;
                        }

                        break;

                    case FFRequestState.CheckRetry:
                        {
                            // With NumberOfRetry 3 the request is sent with counts 1, 2 and 3;
                            // after the third failure 3 < 3 is false, so at most NumberOfRetry
                            // attempts are made, and always at least one.
                            if (_RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                // Logs the failed attempt as invalid before the request is sent
                                // again.
                                SetIOBufferResponse(false);

                                _RetryCount++;
                                // Cleared so a retry that succeeds does not carry an old error
                                // code into the response.
                                _ErrorCode = 0;

                                // Blocks the master thread, so no other queued request is served
                                // during the retry delay.
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _FFRequestState = FFRequestState.Send;
                            }
                            else
                            {
                                _FFRequestState = FFRequestState.Success;
                                // Retries exhausted: the request still goes through Respond, which
                                // writes this code into the response status.
                                _ErrorCode = 0x800A0000;
                            }
                            break;
                        }

                    case FFRequestState.Success:
                        // Respond completes the result, which releases the caller blocked in
                        // ExecuteQuery.
                        Respond();
                        _FFRequestState = FFRequestState.Idle;
                        break;
                }

                // Paces the state machine; every transition except GetRequest with no request
                // waits here.
                Thread.Sleep(1);
            }

            _IsRunning = false;
        }

        /// <summary>
        /// Handles Respond transactions for the AMSChannelMaster Thread
        /// </summary>
        private void Respond()
        {
            bool isValid = true;
            AMSAsyncQueryResult amsAsyncResult = null;
            // The same result object viewed as AsyncQueryResult, used to set the status and
            // completion that the caller checks.
            AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;

            if (_CurrentRequest.AsyncResult != null)
                amsAsyncResult = _CurrentRequest.AsyncResult as AMSAsyncQueryResult;

            // The response is valid only when the first item of the group has a value that
            // converts to a non-empty string; only item 0 is checked here.
            if (null == amsAsyncResult ||
                null == amsAsyncResult.OPCClientGroup ||
                null == amsAsyncResult.OPCClientGroup.ItemCollection ||
                String.IsNullOrEmpty(Convert.ToString(amsAsyncResult.OPCClientGroup.ItemCollection[0].Value)))
            {
                isValid = false;
                // Diagnostic info is replaced only when the result already has some; otherwise the
                // failure shows only in the status code.
                if (null != result.Response.DiagnosticInfo)
                {
                    result.Response.DiagnosticInfo = new DiagnosticInfo(new StatusCode(0x800A0000), string.Empty);
                    result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform FF IO Operation : Number of retries " + result.RetryCount.ToString();
                }
            }
            else
            {                
                // Packs the value into bytes for the traffic record; _ErrorCode takes _StatusCode,
                // which is 0 on this path.
                _DataBuffer = this.GetBytes();
                result.Response.StatusCode = (SOLRELIO.Common.StatusCode)(_ErrorCode = (uint)_StatusCode);
            }

            SetIOBufferResponse(isValid);
            // Always overrides the status from _ErrorCode, so an invalid response after exhausted
            // retries reports 0x800A0000, while an empty value on a first success reports 0.
            result.Response.StatusCode = (SOLRELIO.Common.StatusCode)_ErrorCode;
            result.IsCompleted = true;

            // Adds a fixed pause after each completed request before the machine returns to Idle.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Handles request transactions for the AMSChannelMaster Thread
        /// </summary>
        private void Send()
        {
            // Per-request buffers are cleared before each attempt, so a retry never sees the
            // previous attempt's value.
            Reset();
            // Run sets Respond after a normal return; this value remains only when the IO below
            // throws.
            _FFRequestState = FFRequestState.Idle;

            // For other data types the request's AsyncResult is left as it was.
            if (CurrentRequest.Data is OPCClientChannelData)
            {
                OPCClientChannelData opcClientChannelData = CurrentRequest.Data as OPCClientChannelData;

                if (opcClientChannelData.AccessType == AccessType.Read)
                {
                    CurrentRequest.AsyncResult = ReadItems(opcClientChannelData.OPCClientGroup);
                }
                else
                {
                    CurrentRequest.AsyncResult = WriteItems(opcClientChannelData.OPCClientGroup);
                }
            }
        }

        /// <summary>
        /// Read the ams Items
        /// </summary>
        /// <param name="opcClientGroup">OPCClient Group</param>
        /// <returns>on Return IAsync Results</returns>
        private IAsyncResult ReadItems(OPCClientGroup opcClientGroup)
        {
            SOLRELIO.Common.StatusCode statusCode = SOLRELIO.Common.StatusCode.Bad;
            AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();

            // Each request starts a new traffic record.
            _CurrTrafficData = new SOLRELIO.DataAccess.IOBuffer();


            long result = _Server.ReadOPCItem(opcClientGroup);

            // A zero result means success; only then is the group attached, which
            // ProcessResponseData needs to read the item values.
            if (0 == result)
            {
                statusCode = SOLRELIO.Common.StatusCode.Good;
                asyncResult.OPCClientGroup = opcClientGroup;
            }
            else
            {
                statusCode = SOLRELIO.Common.StatusCode.Bad;
                // This one server result maps to status 0x80050000; any other non-zero result
                // gives Bad.
                if (result == -2147807235L)
                {
                    statusCode = new StatusCode(0x80050000);                    
                }
            }

            asyncResult.Response.StatusCode = (SOLRELIO.Common.StatusCode)(statusCode.Code);

            return asyncResult;
        }

        /// <summary>
        /// Function to Write Items
        /// </summary>
        /// <param name="opcClientGroup">OPCClient Group</param>
        /// <returns>Return IAsync Results</returns>
        private IAsyncResult WriteItems(OPCClientGroup opcClientGroup)
        {
            SOLRELIO.Common.StatusCode statusCode = SOLRELIO.Common.StatusCode.Bad;
            AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();
            _CurrTrafficData = new SOLRELIO.DataAccess.IOBuffer();

            // Same flow as ReadItems, but with the group's values written instead of read.
            long result = Server.WriteOPCItem(opcClientGroup);

            if (0 == result)
            {
                statusCode = SOLRELIO.Common.StatusCode.Good;
                asyncResult.OPCClientGroup = opcClientGroup;
            }
            else
            {
                statusCode = SOLRELIO.Common.StatusCode.Bad;
                if (result == -2147807235L)
                {
                    statusCode = new StatusCode(0x80050000);                    
                }

                // A second server result is recognised for writes and maps to status 0x80730000.
                if (result == -2147024891L)
                {
                    statusCode = new StatusCode(0x80730000);
                }
            }

            asyncResult.Response.StatusCode = (SOLRELIO.Common.StatusCode)(statusCode.Code);
            return asyncResult;
        }

        /// <summary>
        /// Reset the AMSChannelMaster buffer
        /// </summary>
        private void Reset()
        {
            // Resets position and frame cursors along with the value buffer for a new attempt.
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            _DataBuffer = null;
        }

        /// <summary>
        /// Process the response data 
        /// </summary>
        /// <param name="asyncResult">AsyncResult object</param>
        /// <returns></returns>
        private void ProcessResponseData(IAsyncResult asyncResult)
        {
            AMSAsyncQueryResult result = null;
            
            if (null != asyncResult)
                result = asyncResult as AMSAsyncQueryResult;

            if ((null != result) && (null != result.OPCClientGroup))
            {
                // Each item overwrites both the value and the status, so with several items the
                // last one alone decides success and the packed value.
                foreach (OPCClientSideItem opcClientItem in result.OPCClientGroup.ItemCollection)
                {
                    _DataBuffer = opcClientItem.Value;
                    _StatusCode = opcClientItem.ResultID == Opc.ResultID.S_OK ? 0 : 0x80000000;
                }
            }
            else
            {
                // A missing result or group counts as a failure, which sends Run to CheckRetry.
                _StatusCode = 0x80000000;
            }
        }

        /// <summary>
        /// Gets the Byte[] representation of the object
        /// </summary>
        /// <returns>Byte[] representation of the object</returns>
        public byte[] GetBytes()
        {
            // Non-OPC request data gives an empty data type, so the check below returns a
            // zero-filled buffer of 10 bytes.
            String dataType = CurrentRequest.Data is OPCClientChannelData ? (CurrentRequest.Data as OPCClientChannelData).OPCClientGroup.DataType : string.Empty;
            int length = CurrentRequest.Data is OPCClientChannelData ? (CurrentRequest.Data as OPCClientChannelData).OPCClientGroup.Length : 10;
            // The buffer always has the declared length; cases that fail conversion return it
            // zero-filled, and multi-byte types are written big-endian.
            byte[] bufferArray = new byte[length];

            if (null == this._DataBuffer || String.IsNullOrEmpty(dataType))
            {
                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to pack the data. Value is null for this parameter {0}", Name));
                return bufferArray;
            }

            switch (dataType)
            {
                // Bit values are not packed: the buffer stays all zeros.
                case "Bit":
                    {
                        return bufferArray;
                    }

                case "Bits":
                case "BitStatus":
                case "Packed":
                    {
                        if (dataType == "Bits")
                        {
                            // Bits and BitStatus write 1 or 0 into the first byte only.
                            bufferArray[0] = Convert.ToBoolean(_DataBuffer) ? (byte)1 : (byte)0;                            
                        }
                       
                        else if (dataType == "BitStatus")
                        {
                            bufferArray[0] = Convert.ToBoolean(_DataBuffer) ? (byte)1 : (byte)0;
                        }
                       
                        else
                        {
                            string value = (string)_DataBuffer;
                            value = value.ToUpper();
                            // Counts how many 6-bit characters fit in the buffer; each pass below
                            // packs four characters into three bytes, so a length of 6 gives 8
                            // characters in two passes.
                            int validBits = length * 8 / 6;
                            int totalASClength = value.Length;
                            byte[] asciiArrary = new byte[value.Length];
                            char[] first = value.ToCharArray();
                            byte[] secondArray;
                            int newIndex = 0;

                            for (int i = 0; i < value.Length; i++)
                            {
                                asciiArrary[i] = (byte)((i >= value.Length) ? 32 : (byte)first[i]);
                            }

                            int asciiArrayIndex = 0;

                            while (validBits > 0)
                            {
                                UInt32 newNumber = 0;

                                for (int asciiIndex = 0; asciiIndex < 4; asciiIndex++)
                                {
                                    newNumber <<= 6;

                                    if (asciiArrayIndex < totalASClength)
                                    {
                                        // Keeps the low six bits of each uppercased character;
                                        // positions past the string add 32 instead. For "AB" the
                                        // first group is 01, 02, 32, 32, giving 0x042820.
                                        newNumber |= (uint)(asciiArrary[asciiArrayIndex] & 0x3F); // & 0x3F - 00111111
                                    }
                                    else
                                    {
                                        newNumber |= (uint)32;
                                    }

                                    asciiArrayIndex++;
                                }

                                secondArray = BitConverter.GetBytes(newNumber);

                                // Takes the three low bytes of the 32-bit number from high to low,
                                // which relies on BitConverter producing little-endian bytes;
                                // 0x042820 is written as 04 28 20.
                                for (int byteArrayIndex = 2; byteArrayIndex >= 0; byteArrayIndex--)
                                {
                                    bufferArray[newIndex] = secondArray[byteArrayIndex];
                                    newIndex++;
                                }

                                // Four characters were consumed in this pass.
                                validBits -= 4;
                            }
                        }
                        return bufferArray;
                    }

                case "Byte":
                    {
                        byte output = 0;

                        // Values outside 0 to 255 or that are not numeric fail the parse and leave
                        // the buffer zeroed.
                        if (byte.TryParse(_DataBuffer.ToString(), out output))
                        {
                            bufferArray[0] = output;
                            bufferArray[0] = Convert.ToByte(_DataBuffer);
                            return bufferArray;
                        }

                        Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Byte type for the parameter {1}", _DataBuffer, Name));
                        return bufferArray;
                    }

                case "Bool":
                    {
                        bufferArray[0] = Convert.ToBoolean(_DataBuffer) ? (byte)1 : (byte)0;
                        return bufferArray;
                    }

                case "Int8":
                    {
                        sbyte output = 0;

                        if (sbyte.TryParse(_DataBuffer.ToString(), out output))
                        {
                            // The short is reversed to big-endian, and the copy starts at index 1
                            // to take only its low byte. A negative value keeps its two's-complement
                            // low byte. For example, -1 becomes FF FF, and FF is written.
                            byte[] secondArray = BitConverter.GetBytes((short)output);
                            Array.Reverse(secondArray);
                            Array.Copy(secondArray, 1, bufferArray, 0, length);
                            return bufferArray;
                        }

                        Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Int8 type for the parameter {1}", _DataBuffer, Name));
                        return bufferArray;
                    }

                case "UInt8":
                    {
                        byte output = 0;

                        if (byte.TryParse(_DataBuffer.ToString(), out output))
                        {
                            // For example, 200 becomes 00 C8, and C8 is written.
                            byte[] secondArray = BitConverter.GetBytes((short)output);
                            Array.Reverse(secondArray);
                            Array.Copy(secondArray, 1, bufferArray, 0, length);
                            return bufferArray;
                        }

                        Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to UInt8 type for the parameter {1}", _DataBuffer, Name));
                        return bufferArray;
                    }

                // Both signed and unsigned 64-bit types are parsed as long, so unsigned values
                // above long.MaxValue fail the parse and give a zeroed buffer.
                case "Int64":
                case "UInt64":
                    {
                        long longValue = 0;

                        if (!long.TryParse(_DataBuffer.ToString(), out longValue))
                        {
                            Log.Error(string.Format("AMSFFChannelMaster :: GetBytes :Failed to convert value {0} from string to long", _DataBuffer));
                            return bufferArray;
                        }

                        byte[] bytes = BitConverter.GetBytes(longValue);
                        int longSize = 8;

                        for (int index = longSize - 1; index > 0; index--)
                        {
                            // Rebuilds the bytes in little-endian order from shifts, so the result
                            // does not depend on the host byte order.
                            bytes[index] = (byte)((longValue >> index * 8) & 0xFF);
                        }

                        bytes[0] = (byte)(longValue & 0xFF);
                        Array.Reverse(bytes);
                        // After the reverse the bytes are big-endian, and the last length bytes
                        // are kept: with length 4, 0x0102030405060708 gives 05 06 07 08.
                        Array.Copy(bytes, longSize - length, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "Int16":
                    {
                        // Convert.ToInt16 throws for values outside the short range; 258 is
                        // written as 01 02.
                        byte[] bytes = BitConverter.GetBytes(Convert.ToInt16(_DataBuffer));
                        Array.Reverse(bytes);
                        Array.Copy(bytes, 0, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "UInt16":
                    {
                        byte[] bytes;
                        // The absolute value is taken, so -5 is written as 00 05; lengths other
                        // than 2 use a 4-byte unsigned value.
                        if (length == 2)
                        {
                            bytes = BitConverter.GetBytes(Convert.ToUInt16(Math.Abs(Convert.ToInt32(_DataBuffer))));
                        }
                        else
                        {
                            bytes = BitConverter.GetBytes(Convert.ToUInt32(Math.Abs(Convert.ToInt32(_DataBuffer))));
                        }
                        Array.Reverse(bytes);
                        Array.Copy(bytes, 0, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "Int24":
                    {
                        byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(_DataBuffer));
                        Array.Reverse(bytes);
                        // Drops the high byte of the big-endian Int32: 0x123456 with length 3 is
                        // written as 12 34 56.
                        Array.Copy(bytes, 1, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "Int32":
                    {
                        // The lowest-order length bytes of the big-endian Int32.
                        byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(_DataBuffer));
                        Array.Reverse(bytes);
                        // With length 2, 0x12345678 is written as 56 78.
                        Array.Copy(bytes, bytes.Length - length, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "UInt32":
                    {
                        uint output = 0;

                        if (uint.TryParse(_DataBuffer.ToString(), out output))
                        {
                            byte[] secondArray = BitConverter.GetBytes(output);
                            Array.Reverse(secondArray);
                            // Copies the leading length bytes of the big-endian value, so with
                            // length 4, 258 is written as 00 00 01 02.
                            Array.Copy(secondArray, 0, bufferArray, 0, length);
                            return bufferArray;
                        }

                        Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to UInt32 type for the parameter {1}", _DataBuffer, Name));
                        return bufferArray;
                    }

                case "Float":
                    {
                        // IEEE single precision, big-endian: 1.0 is written as 3F 80 00 00.
                        byte[] bytes = System.BitConverter.GetBytes(Convert.ToSingle(_DataBuffer));
                        Array.Reverse(bytes);
                        Array.Copy(bytes, 0, bufferArray, 0, length);
                        return bufferArray;
                    }

                case "String":
                    {
                        char[] stringData = Convert.ToString(_DataBuffer).ToCharArray();
                        bufferArray = new byte[length];

                        // A length mismatch is only logged: longer strings are cut to the declared
                        // length and shorter ones are padded with zeros.
                        if (stringData.Length != length)
                        {
                            Log.Error(string.Format("Size of the data type declared and the received data via AMS are mismatched. Received Data Length is {0} and Declared Length is {1} ", stringData.Length, length));
                        }

                        for (int i = 0; i < stringData.Length && i < length; i++)
                        {
                            // Convert.ToByte on a char throws for characters above 255.
                            bufferArray[i] = Convert.ToByte(stringData[i]);
                        }

                        return bufferArray;
                    }

                case "Date":
                    {
                        if (_DataBuffer != null)
                        {
                            string[] delimiters = new string[] { "-", "/" };
                            DateTime dt = Convert.ToDateTime(_DataBuffer);
                            // The date is formatted and split on both "-" and "/" because the "/"
                            // in the format is replaced by the culture's date separator.
                            string[] da = dt.ToString("dd/MM/yyyy").Split(delimiters, StringSplitOptions.None);

                            if (da.Length < 3)
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to write {0}", Name));
                                return bufferArray;
                            }

                            byte result;

                            if (!byte.TryParse(da[0].ToString(), out result))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Byte type for the parameter {1}", da[0], Name));
                                return bufferArray;
                            }

                            // Layout is month in byte 0, day in byte 1, year minus 1900 in byte 2,
                            // so the declared length must be at least 3.
                            bufferArray[1] = result;
                            result = 0;

                            if (!byte.TryParse(da[1].ToString(), out result))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Byte type of the parameter {1}", da[1], Name));
                                return bufferArray;
                            }

                            bufferArray[0] = result;

                            int y = 0;

                            if (!int.TryParse(da[2].ToString(), out y))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Byte type of parameter {1}", da[2], Name));
                                return bufferArray;
                            }

                            int year = y - 1900;

                            // The year offset must fit a byte, so only years 1900 to 2155 are
                            // packed; others leave the day and month already written and log an
                            // error.
                            if (!byte.TryParse(year.ToString(), out result))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes : Failed to convert value from {0} to Byte type of parameter {1}", year, Name));
                                return bufferArray;
                            }

                            bufferArray[2] = result;

                        }
                        else
                        {
                            Log.Error("AMSFFChannelMaster :: GetBytes : Failed to pack the data value");
                        }

                        return bufferArray;
                    }

                case "Time":
                    {
                        if (null != _DataBuffer)
                        {
                            DateTime test = new DateTime();

                            if (!DateTime.TryParse(_DataBuffer.ToString(), out test))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes  : Failed to convert the value from {0} to DateTime type for the parameter {1}", _DataBuffer, Name));
                                return bufferArray;
                            }

                            DateTime result = test;
                            int hour = 0;

                            if (!int.TryParse(result.Hour.ToString(), out hour))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes  : Failed to convert the value from {0} to Byte type for the parameter {1}", result.Hour, Name));
                                return bufferArray;
                            }

                            int minute = 0;

                            if (!int.TryParse(result.Minute.ToString(), out minute))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes  : Failed to convert the value from {0} to Byte type for the parameter {1}", result.Minute, Name));
                                return bufferArray;
                            }

                            int second = 0;

                            if (!int.TryParse(result.Second.ToString(), out second))
                            {
                                Log.Error(string.Format("AMSFFChannelMaster :: GetBytes  : Failed to convert the value from {0} to Byte type for the parameter {1}", result.Second, Name));
                                return bufferArray;
                            }

                            int totalseconds = (hour * 3600) + (minute * 60) + second;
                            // Time of day is counted in units of 1/32000 second: 01:00:00 is 3600
                            // seconds, times 32000 gives 115200000, 0x06DDD000.
                            totalseconds = totalseconds * 32000;

                            for (int i = 0; i < bufferArray.Length; i++)
                            {
                                // Writes the count low byte first, then the reverse makes it
                                // big-endian; with 4 bytes, 01:00:00 becomes 06 DD D0 00.
                                bufferArray[i] = (byte)((totalseconds >> (8 * i)) & 0xFF);
                            }

                            Array.Reverse(bufferArray);
                        }
                        else
                        {
                            Log.Error(string.Format("AMSFFChannelMaster :: GetBytes  : Failed to pack the time value from the parameter {0}", Name));
                            return bufferArray;
                        }

                        return bufferArray;
                    }               

                case "TimeDiff":
                    {
                        // TimeDiff values are not converted; the buffer always carries 1 in its
                        // first byte.
                        bufferArray[0] = 1;
                        return bufferArray;
                    }              
            }

            // Any data type not listed above throws, which inside Respond aborts the completion of
            // the current request.
            throw new NotImplementedException("AMSFFChannelMaster :: GetBytes : Data Type not implemented");
        }
        #endregion Run

        #region Imports

        /// <summary>
        /// PeekMessageOption contains Peekmessages 
        /// </summary>
        private enum PeekMessageOption : int
        {
            /// <summary>
            /// Peak Message Option
            /// </summary>
            PM_NOREMOVE = 0,

            /// <summary>
            /// Peak Message Option
            /// </summary>
            PM_REMOVE = 1
        }

        /// <summary>
        /// Peek Message
        /// </summary>
        /// <param name="lpMsg">lp Message</param>
        /// <param name="hwnd">Handleling Windows</param>
        /// <param name="wMsgFilterMin">Message Filter Minimum</param>
        /// <param name="wMsgFilterMax">Message Filter Maximum</param>
        /// <param name="wRemoveMsg">To Remove Message</param>
        /// <returns>boll on whether peek message or not</returns>

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PeekMessage(ref MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax, PeekMessageOption wRemoveMsg);          
        

        /// <summary>
        /// Translate a Message
        /// </summary>
        /// <param name="lpMsg">lp Message</param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        /// <summary>
        /// Dispacth a Message
        /// </summary>
        /// <param name="lpMsg">Lp Message</param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DispatchMessage(ref MSG lpMsg);
        #endregion Imports

        #region Dispose

        /// <summary>
        /// Dispoes the ams channel maseter resources
        /// </summary>
        /// <param name="disposing">flag to idicate disposing or not</param>
        protected override void Dispose(bool disposing)
        {
            // Each group's items are cleared and its server group removed before the collection
            // itself is cleared.
            if (null != this._OPCClientgroupCollection && this._OPCClientgroupCollection.Count > 0)
            {
                foreach (OPCClientGroup opcClientGroup in this._OPCClientgroupCollection.Values)
                {
                    if (opcClientGroup.ItemCollection != null && opcClientGroup.ItemCollection.Count > 0)
                    {
                        opcClientGroup.ItemCollection.Clear();
                    }
                    if (opcClientGroup.Group != null)
                    {   
                        // The group is removed from the server before its reference is dropped, so
                        // the server does not keep groups for a disposed channel.
                        Server.RemoveGroup(opcClientGroup.Group);
                        opcClientGroup.Group = null;
                    }
                }
                this._OPCClientgroupCollection.Clear();
            }
            // Disconnects only when connected, so disposing a channel that never connected does
            // not call Disconnect.
            if (null != this.Server && this.Server.IsConnected())
            {
                this.Server.Disconnect();
            }

            this._OPCClientgroupCollection = null;

            // The base class is disposed last, after all OPC resources of this channel are
            // released.
            base.Dispose(disposing);
        }
        #endregion Dispose

    }

    /// <summary>
    /// AMSPhysicalNetwork Class contains all the Physical Networks Information
    /// </summary>
    [XmlRoot(ElementName = "PhysicalNetwork")]
    public class AMSPhysicalNetwork
    {
        /// <summary>
        /// GEts and Sets AMSServer
        /// </summary>
        [XmlAttribute(AttributeName = "AMSServer")]        
        public string AMSServer { get; set; }

        /// <summary>
        /// Gets and sets Key
        /// </summary>
        [XmlAttribute(AttributeName = "KEY")]
        public string KEY { get; set; }

        /// <summary>
        /// Gets and Sets Name
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets Kind
        /// </summary>
        [XmlAttribute(AttributeName = "Kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Gets and Sets NetWork ID
        /// </summary>
        [XmlAttribute(AttributeName = "NetworkId")]
        public string NetworkId { get; set; }

        /// <summary>
        /// Gets and sets Asycn Comm Depth
        /// </summary>
        [XmlAttribute(AttributeName = "AsyncCommDepth")]
        public string AsyncCommDepth { get; set; }
    }

    /// <summary>
    /// Physical Networks List
    /// </summary>
    [XmlRoot(ElementName = "PhysicalNetworks")]
    public class PhysicalNetworks
    {
        /// <summary>
        /// Gets and Sets PhysicalNetworks
        /// </summary>
        [XmlElement(ElementName = "PhysicalNetwork")]
        public List<AMSPhysicalNetwork> PhysicalNetwork { get; set; }
    }

}
