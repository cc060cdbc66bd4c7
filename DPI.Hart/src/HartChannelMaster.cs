/*
 * Drives HART devices through a native port driver: Connect opens and configures the port,
 * ExecuteQuery and ExecuteQuerySync queue queries, and Run, the master loop, takes one request at
 * a time through send, receive, retry and completion. Replies are parsed one step per call by
 * ProcessIncomingData into a HartFrame, and Respond turns the parsed bytes into the caller's
 * AsyncQueryResult. Run, Send, ProcessIncomingData, Respond and SetIOBufferResponse all share
 * _DataBuffer, the cursor fields, _FrameState and _ErrorCode, so only one request is handled at a
 * time. RequestChannel and ReleaseChannel count the devices using the channel, and the last
 * release closes the port and stops the loop.
 */
namespace SOLRELIO.HART
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    #region Using Directives

    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.DataAccess;
    using SOLRELIO.Network;
    using SOLRELIO.Util;

    using C5;

    #endregion

    /// <summary>
    /// Channel representation for HART over COM ports
    /// </summary>
    public class HartChannelMaster : ChannelBase
    {
        #region Fields

        /// <summary>
        /// Size in bytes of the receive array allocated for _DataBuffer when the object is built.
        /// </summary>
        private static readonly int _MaxBuffer = 1024;

        /// <summary>
        /// Reply deadline for the current request; Run starts it in the Send state and checks it in
        /// the Receive state.
        /// </summary>
        private readonly HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// Handle filled by hart_open and passed to every later native call; Connect also stores it
        /// as PORTHANDLER in the connection properties.
        /// </summary>
        private short _PortHandler;

        /// <summary>
        /// Pinned handle to the array _DataBuffer holds when Initialize runs, so the garbage
        /// collector cannot move that array while _ReadBuffer points into it.
        /// </summary>
        private GCHandle _GchBuffer;

        private unsafe byte* _ReadBuffer;

        /// <summary>
        /// Command number of the most recently queued query, set in ExecuteQuery.
        /// </summary>
        protected byte _CommandNumber;

        /// <summary>
        /// Frame object created once in the constructor and filled field by field by
        /// ProcessIncomingData; Respond unpacks into a separate HartFrame instead.
        /// </summary>
        protected HartFrame _HartFrame;

        private int _CurrentPosition = 0;

        /// <summary>
        /// Index of the delimiter byte, where a frame begins; both the checksum and the bytes
        /// copied into the response start here.
        /// </summary>
        protected int _FrameStart = 0;

        /// <summary>
        /// Cursor position recorded when the parser reaches the Status state.
        /// </summary>
        protected int _StatusCodePosition = -1;

        /// <summary>
        /// Index of the next unread byte in _DataBuffer; Reset sets it back to 0 before each send.
        /// </summary>
        protected int _ProcessCursorPosition = 0;

        /// <summary>
        /// Becomes the response status in Respond. It is set from the first data byte of a reply,
        /// or to fixed codes on read or write failure, on a retry and when retries run out.
        /// </summary>
        protected uint _ErrorCode = 0;

        protected byte[] _DataBuffer = new byte[_MaxBuffer];

        protected HartFrameState _FrameState = HartFrameState.None;

        protected HartRequestState _HartRequestState = HartRequestState.None;

        /// <summary>
        /// Base reply wait in milliseconds; it defaults to 800 and is replaced by the DELAY
        /// connection property when that property is set.
        /// </summary>
        private int _RT1 = 800;

        #endregion

        #region Properties

        public int CurrentPosition
        {
            set
            {
                _CurrentPosition = value;
            }

            get
            {
                return _CurrentPosition;
            }
        }

        /// <summary>
        /// Reply timeout used when a request has no SpecialRequiredDelay; with the default _RT1 of
        /// 800 this gives 900 ms.
        /// </summary>
        protected int MasterWaitTime
        {
            get
            {
                return _RT1 + 100;
            }
        }

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initialize a new instance of the <see cref="HartChannelMaster"/> class
        /// </summary>
        /// <param name="connectionProperties">
        /// Connection properties of the port
        /// </param>
        public HartChannelMaster(NamedProperties connectionProperties) : base(connectionProperties)
        {
            // All four serial settings must be present in the properties, or construction fails in
            // the guards.
            Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
            Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", new object[] { "PORT", "BAUDRATE", "PARITY", "STOPBITS" });
            // The name joins the connection type and the port name, so a connection type of HART
            // on PORT COM3 gives HARTCOM3.
            this._Name = this._ConnectionProperties["CONNECTIONTYPE"] + this._ConnectionProperties["PORT"];
            this._HartFrame = new HartFrame();
            // DELAY is parsed as a 16-bit integer, so its text must be a whole number within the
            // range of short.
            if (!string.IsNullOrEmpty(base.ConnectionProperties["DELAY"]))
            {
                this._RT1 = Convert.ToInt16(base.ConnectionProperties["DELAY"]);
            }
        }
        #endregion
        
         /// <summary>
         /// Replaces the connection properties and pins the receive buffer; the channel provider
         /// calls it before Connect.
         /// </summary>
         public override void Initialize(NamedProperties connectionProperties)
        {
            this._ConnectionProperties = connectionProperties;
            
            // GCHandleType.Pinned keeps the array at a fixed address, which is needed before
            // AddrOfPinnedObject can be turned into a raw pointer.
            this._GchBuffer = GCHandle.Alloc(this._DataBuffer, GCHandleType.Pinned);
            unsafe
            {
                this._ReadBuffer = (byte*)this._GchBuffer.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// Connect method starts the port by initializing communication parameters
        /// </summary>
        /// <param name="diagnosticInfo">
        /// diagnosticinfo passed by the client
        /// </param>
        /// <returns>
        /// Status of the connect process
        /// </returns>
        public override SOLRELIO.Common.StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // The diagnostic starts as Good; the exception handlers below replace it with one that
            // carries a message.
            diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
            if (this._ConnectionProperties == null || this._ConnectionProperties.Count == 0)
            {
                Log.Error(string.Format("HartChannelMaster :: Connect ConnectionProperties Length is {0}.", this._ConnectionProperties == null ? 0 : this._ConnectionProperties.Count));
                return StatusCode.Bad;
            }

            try
            {
                // The Windows checks need a COM name, so a PORT of HART3 becomes COM3 here, while
                // hart_open further down maps COM back to HART.
                string port = this._ConnectionProperties["PORT"].Replace("HART", "COM");

                // The COM port checks are Windows ones (COMn names, kernel32); elsewhere the HART driver opens the port itself.
                bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                // The port must appear in the list of serial ports the system reports before it is
                // opened.
                if (isWindows && !this.CheckPortExist(port))
                {
                    Log.WriteExceptionMessage(string.Format("Port {0} is in invalid state/doesn't exist.", port));
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, string.Format("Port {0} is in invalid state/doesn't exist.", port));

                    return diagnosticInfo.StatusCode;
                }

                // The port is rejected when ComPortHelper.IsInUse returns false, and the error
                // text then includes all connection properties.
                if (isWindows && !ComPortHelper.IsInUse(port))
                {
                    Log.WriteExceptionMessage(string.Format("Access to the Port '{0}' is denied", port));
                    string errorString = string.Format("Access to the Port '{0}' is denied", port);
                    errorString += "\r\nPort Attributes: \r\n";
                    errorString += NamedProperties.ToActivityLogString(this._ConnectionProperties);
                    errorString += "\r\n";
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, errorString);

                    return diagnosticInfo.StatusCode;
                }

                int iRet = -1;
                // A handle saved by an earlier Connect is closed first, so reconnecting does not
                // leave the old driver handle open; the result of that close is replaced by the
                // hart_open result.
                if (this._ConnectionProperties.ContainsKey("PORTHANDLER") && !string.IsNullOrEmpty(this._ConnectionProperties["PORTHANDLER"]))
                {
                    short tPortHandler = Convert.ToInt16(this._ConnectionProperties["PORTHANDLER"]);
                    iRet = NativeMethods.hart_close(tPortHandler);
                }

                // hart_open writes the new handle through ref; any nonzero return ends the connect
                // attempt.
                iRet = NativeMethods.hart_open(this._ConnectionProperties["PORT"].Replace("COM", "HART"), ref this._PortHandler);
                if (iRet != 0)
                {
                    Log.Error(string.Format("Hart Open method returns error code {0}", iRet));
                    return diagnosticInfo.StatusCode;
                }

                // The handle is only added when the key is missing, so an existing PORTHANDLER
                // entry keeps its earlier value.
                if (!this._ConnectionProperties.ContainsKey("PORTHANDLER"))
                {
                    this._ConnectionProperties.Add("PORTHANDLER", this._PortHandler.ToString());
                }

                NativeMethods.CONFIG_DATA chan_config = new NativeMethods.CONFIG_DATA();

                // BAUDRATE must parse as an unsigned 16-bit value, that is 0 to 65535.
                chan_config.baud_rate = Convert.ToUInt16(this._ConnectionProperties["BAUDRATE"]);
                // The comparison is exact and case-sensitive: only Primary selects a master_type
                // of 128, and every other value selects 0.
                if (this._ConnectionProperties["MASTERTYPE"].Equals("Primary"))
                {
                    chan_config.master_type = 128;
                }
                else
                {
                    chan_config.master_type = 0;
                }

                // Configure and subscribe follow the same rule as open: a nonzero return is logged
                // and stops the connect before Start is reached.
                iRet = NativeMethods.hart_configure(this._PortHandler, ref chan_config);
                if (iRet != 0)
                {
                    Log.Error(string.Format("Hart Configuration method returns error code {0}", iRet));
                    return diagnosticInfo.StatusCode;
                }

                iRet = NativeMethods.hart_subscribe(this._PortHandler, 9);
                if (iRet != 0)
                {
                    Log.Error(string.Format("Hart Subscribtion method returns error code {0}", iRet));
                    return diagnosticInfo.StatusCode;
                }

                // Reached only when open, configure and subscribe all returned 0.
                this.Start();
            }
            catch (DllNotFoundException dllEx)
            {
                Log.ErrorException("LorsaVan not able to detect suitable driver for HART communication. Please contact system administrator. " + dllEx.Message, dllEx);
                diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, "LorsaVan not able to detect suitable driver for HART communication. Please contact system administrator.");
            }
            catch (Exception exception)
            {
                Log.ErrorException("Error while initializing Hart channel. " + exception.Message, exception);
                diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, exception.Message);
            }

            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Checks the port exist.
        /// </summary>
        /// <param name="portName"> Name of the port. </param>
        /// <returns> Status Of the </returns>
        private bool CheckPortExist(string portName)
        {
            // Matching uses List.Contains, so the name must equal a reported port name exactly,
            // including case.
            List<string> portList = new List<string>(SerialPort.GetPortNames());
            if (portList.Contains(portName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Synchronized query execution method
        /// </summary>
        /// <param name="query">
        /// Query object
        /// </param>
        /// <returns>
        /// Channel response
        /// </returns>
        public override IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            // Blocks the caller by polling the asynchronous result every 10 ms for up to 20000 ms,
            // then returns the response whether or not Run has completed it.
            Guard.ArgumentNotNull(query, "IChannelQuery");
            Guard.ArgumentNotNull(query.DataBytes, "IChannelQuery");
            // ExecuteQuery always returns an AsyncQueryResult, so this cast yields a usable
            // object.
            AsyncQueryResult asyncCommandResult = this.ExecuteQuery(query) as AsyncQueryResult;
            HiPerfTimer timer = new HiPerfTimer();
            timer.Start(20000);
            while (!asyncCommandResult.IsCompleted && !timer.IsExpired)
            {
                System.Threading.Thread.Sleep(10);
            }

            // On expiry the response gets a fixed status code, but it is still returned to the
            // caller.
            if (timer.IsExpired)
            {
                asyncCommandResult.Response.StatusCode = (StatusCode)2147483648u;
                Log.Error("Time expired while waiting");
            }

            return asyncCommandResult.Response;
        }

        /// <summary>
        /// Asynchronous query exection method. 
        /// </summary>
        /// <param name="query">
        /// A query object
        /// </param>
        /// <returns>
        /// Query response object
        /// </returns>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.DataBytes, "query.DataBytes");

            byte[] outputData = query.DataBytes;
            this._CommandNumber = query.CommandNumber;
            // An empty payload and a failed IsValidRequest check are only logged; the query is
            // still queued below.
            if (outputData.Length == 0)
            {
                Log.Error("Output data buffer is empty");
            }

            this.PreProcessRequest(query);
            if (!this.IsValidRequest(query))
            {
                Log.Error("Invalid Hart request. ");
            }

            // Attaching the result to the query lets Run reach it through
            // CurrentRequest.AsyncResult, and Respond later sets IsCompleted on it.
            AsyncQueryResult result = new AsyncQueryResult();
            query.AsyncResult = result;
            this.AddRequest(query);
            return result;
        }

        /// <summary>
        /// Shut down method
        /// </summary>
        public override void Shutdown()
        {
            // Run checks this flag once per loop iteration; Shutdown then waits up to 1000 ms, in
            // 10 ms steps, for IsRunning to turn false.
            this._StopMaster = true;
            HiPerfTimer watch = new HiPerfTimer();
            watch.Start(1000);
            while (this.IsRunning && !watch.IsExpired)
            {
                Thread.Sleep(10);
            }

            // Only the reference to the thread is dropped; the thread itself is not touched here.
            if (this._MasterThread != null)
            {
                this._MasterThread = null;
            }

            Log.Info("Shutting down the serial port master");
        }

        public override void RequestChannel(IDataSource dataSource)
        {
            // A device is added only when no device with the same DeviceID is listed, and the
            // reference count rises only then, so repeated requests count once.
            if (this._Devices != null && this._Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault() == null)
            {
                this._Devices.Add(dataSource);
                this._ReferenceCount++;
            }
        }

        /// <summary>
        /// Releases the channel for the data source
        /// </summary>
        /// <param name="dataSource"></param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            if (this._Devices != null && this._Devices.Count > 0)
            {
                this._Devices.Remove(dataSource);
            }

            // The count drops on every release, even when the device was not in the list.
            this._ReferenceCount--;

            // When the last user leaves, the channel is removed from the registry under _Name, the
            // native port is closed, and the master loop is stopped.
            if (this._ReferenceCount <= 0)
            {
                ObjectRegistry.GetInstance().RemoveComponentInstance(this._Name, typeof(IChannel));

                try
                {
                    int iRet = NativeMethods.hart_close(this._PortHandler);
                    if (iRet != 0)
                    {
                        // A failed close still stops the master loop before returning.
                        this.Shutdown();

                        Log.Error(string.Format("Hart Configuration method returns error code {0}", iRet));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error while closing port " + this._PortHandler, ex);
                }

                Log.Info("Hart channel is closed for port " + this._PortHandler);
                this.Shutdown();
            }
        }

        /// <summary>
        /// Master Thread if the channel
        /// </summary>
        protected override void Run()
        {
            // Shutdown watches this flag to know when the loop has left.
            this._IsRunning = true;
            HartFrameState frameState = HartFrameState.None;

            while (!this._StopMaster)
            {
                // States move None, Ready, Send, Receive, then Completed directly or through
                // Retry; Retry leads back to Send while attempts remain.
                switch (this._HartRequestState)
                {
                    case HartRequestState.None:
                        // When idle, the loop checks the queue every 5 ms and only moves to Ready
                        // when a request is waiting.
                        if (this._RequestQueue.Count > 0)
                        {
                            this._HartRequestState = HartRequestState.Ready;
                        }
                        else
                        {
                            Thread.Sleep(5);
                        }

                        break;
                    case HartRequestState.Ready:
                        this.CurrentRequest = this.GetNextRequest();
                        // The queue may yield no request, in which case the loop goes back to
                        // None; continue skips the 1 ms pause at the bottom of the loop.
                        if (this.CurrentRequest == null)
                        {
                            this._HartRequestState = HartRequestState.None;
                            continue;
                        }

                        this._HartRequestState = HartRequestState.Send;
                        break;
                    case HartRequestState.Send:
                        try
                        {
                            // Each attempt, retries included, gets its own traffic record.
                            this._CurrTrafficData = new IOBuffer();

                            this.Send();
                            // A per-request SpecialRequiredDelay replaces the reply timeout; with
                            // 0 the default MasterWaitTime of 900 ms applies.
                            if (this.CurrentRequest.Context.SpecialRequiredDelay > 0)
                            {
                                this._Timer.Start(this.CurrentRequest.Context.SpecialRequiredDelay);
                            }
                            else
                            {
                                this._Timer.Start(this.MasterWaitTime);
                            }

                            this._HartRequestState = HartRequestState.Receive;
                        }
                        catch (Win32Exception)
                        {
                            // A write failure ends the request at once with no retry, and a
                            // diagnostic is attached to the response.
                            AsyncQueryResult asyncResult = this.CurrentRequest.AsyncResult as AsyncQueryResult;
                            asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(this._ErrorCode);
                            asyncResult.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                            this._ErrorCode = 2147811328;
                            this._HartRequestState = HartRequestState.Completed;
                        }
                        
                        break;
                    case HartRequestState.Receive:
                        // hart_read is polled until the timer expires; a read with no data waits
                        // 100 ms before the next poll.
                        if (!this._Timer.IsExpired)
                        {
                            try
                            {
                                NativeMethods.HART_MESSAGE hartMessage;
                                hartMessage = new NativeMethods.HART_MESSAGE();
                                // The driver writes into this array through the ref structure, so
                                // it has to be allocated before the call; Send uses the same
                                // packet size.
                                hartMessage.packet = new byte[284];
                                //hart_read method will read data from the channel (com port) and returns as HART_MESSAGE object
                                int iStatus = NativeMethods.hart_read(this._PortHandler, ref hartMessage);
                                
                                if (iStatus == 0 && hartMessage.size > 0)
                                {   //convert the payload content into byte[] so that it can be further processed
                                    // Only the size bytes the driver reported are copied, and
                                    // _DataBuffer is replaced by this array of exact length, so
                                    // the parser's bounds check is made against the real reply
                                    // length.
                                    byte[] dataMessage = new byte[hartMessage.size];
                                    for (int i = 0; i < hartMessage.size; i++)
                                    {
                                        dataMessage[i] = hartMessage.packet[i];
                                    }

                                    this._DataBuffer = dataMessage;
                                    // Each call advances the parser by one state, with a 5 ms
                                    // pause between calls. A short-address reply with a byte count
                                    // of 2 passes None, Preample, Delimiter, Address, Command,
                                    // ByteCount, Status, Data, CheckByte and StatusCode, and then
                                    // reaches Completed.
                                    do
                                    {
                                        frameState = this.ProcessIncomingData();
                                        if (frameState != HartFrameState.Completed)
                                        {
                                            Thread.Sleep(5);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    while (frameState != HartFrameState.Error && frameState != HartFrameState.Completed);

                                    if (frameState == HartFrameState.Completed)
                                    {
                                        this._HartRequestState = HartRequestState.Completed;
                                    }

                                    // A reply that ends in Error, for example because its data is
                                    // shorter than its byte count, is handled as a retry, the same
                                    // as a timeout.
                                    if (frameState == HartFrameState.Error)
                                    {
                                        Log.Info("Retry: Due to incorrect response");
                                        this._HartRequestState = HartRequestState.Retry;
                                    }
                                }
                                else
                                {
                                    Thread.Sleep(100);
                                }
                            }
                            catch (Win32Exception ex)
                            {
                                Log.Error("Error while reading from serial port " + ex.Message);
                                this._ErrorCode = 2147811328;
                                this._HartRequestState = HartRequestState.Completed;
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error while reading from serial port " + ex.Message);
                                this._ErrorCode = 2147811328;
                                this._HartRequestState = HartRequestState.Completed;
                            }
                        }
                        else
                        {
                            // No complete reply arrived before the deadline.
                            Log.Info("Retry: Due to timeout");
                            this._HartRequestState = HartRequestState.Retry;
                        }

                        break;

                    case HartRequestState.Retry:
                        
                        // With NumberOfRetry set to 2, RetryCount goes 0, then 1, then 2, so the
                        // request is sent three times before it completes with the
                        // retries-exhausted code.
                        AsyncQueryResult asResult = this.CurrentRequest.AsyncResult as AsyncQueryResult;
                        if (asResult.RetryCount < this.CurrentRequest.Context.NumberOfRetry)
                        {
                            // The failed attempt is written to the traffic log as invalid before
                            // the request is sent again.
                            this.SetIOBufferResponse(false);
                            asResult.RetryCount++;
                            this._ErrorCode = 2147483648;
                            Thread.Sleep(this.CurrentRequest.RetryDelay);
                            this._HartRequestState = HartRequestState.Send;
                        }
                        else
                        {
                            this._HartRequestState = HartRequestState.Completed;
                            this._ErrorCode = 2148139008;
                        }

                        break;
                    case HartRequestState.Completed:
                        // Respond completes the caller's result, and the loop returns to None to
                        // pick up the next request.
                        this.Respond();
                        this._HartRequestState = HartRequestState.None;
                        break;
                }

                Thread.Sleep(1);
            }

            Log.Info("Master thread closed for port handler " + this._PortHandler);

            this._IsRunning = false;
        }

        /// <summary>
        /// Send method for application to send the query for
        /// the specific port
        /// </summary>
        private void Send()
        {
            // Writes the current request to the driver. It pauses before the write (Delay, or 800
            // ms when Delay is 0) and 250 ms after it, and both pauses happen before Run starts
            // the reply timer.
            try
            {
                // Clears the cursors and zeroes the buffer, so the next reply is parsed from index
                // 0.
                this.Reset();
                // HartID is local and starts at 1 on every call, so every outgoing message carries
                // id 1.
                short HartID = 1;
                this._FrameState = HartFrameState.None;
                if (this.CurrentRequest != null)
                {
                    Thread.Sleep(this.CurrentRequest.Delay == 0 ? 800 : this.CurrentRequest.Delay);
                    byte[] sendCommand = this.CurrentRequest.DataBytes;

                    NativeMethods.HART_MESSAGE hartMessage;
                    hartMessage = new NativeMethods.HART_MESSAGE();
                    hartMessage.id = HartID++;
                    hartMessage.size = (short)sendCommand.Length;
                    hartMessage.type = 0;
                    hartMessage.status = 0;
                    hartMessage.packet = new byte[284];
                    // The request bytes must fit in the fixed packet array, or BlockCopy throws an
                    // ArgumentException.
                    Buffer.BlockCopy(sendCommand, 0, hartMessage.packet, 0, sendCommand.Length);
                    //Will send the command to device 
                    int iStatus = NativeMethods.hart_write(this._PortHandler, ref hartMessage);
                    // A nonzero write status is only logged; Run still moves to Receive and waits
                    // for a reply.
                    if (iStatus != 0)
                    {
                        Log.Error(string.Format("ExecuteQuery method returns error code {0}!", iStatus));
                    }

                    this.SetIOBufferRequest();
                    Thread.Sleep(250);
                }
            }
            catch (Win32Exception exception)
            {
                Log.ErrorException("Error while writing to serial port ", exception);
            }
        }

        /// <summary>
        /// ProcessIncomingData
        /// </summary>
        /// <returns>HartFrameState</returns>
        protected HartFrameState ProcessIncomingData()
        {
            // Parses one field per call and returns the new state. The None and Preample states
            // consume no bytes, so the delimiter is read at the current cursor, which is 0 after
            // Reset.
            switch (this._FrameState)
            {
                case HartFrameState.None:
                    this._FrameState = HartFrameState.Preample;
                    break;
                case HartFrameState.Preample:
                    this._FrameState = HartFrameState.Delimiter;
                    break;
                case HartFrameState.Delimiter:
                    this._FrameStart = this._ProcessCursorPosition;
                    this._HartFrame.Delimiter = (HartDelimiter)this._DataBuffer[this._ProcessCursorPosition];
                    this._ProcessCursorPosition++;
                    this._FrameState = HartFrameState.Address;
                    break;
                case HartFrameState.Address:
                    // Address bytes are folded in with the most significant byte first, five bytes
                    // for a long address and one byte otherwise.
                    int AddressLength = this._HartFrame.IsLongAddress ? 5 : 1;
                    this._HartFrame.Address |= this._DataBuffer[this._ProcessCursorPosition];
                    this._ProcessCursorPosition++;
                    for (int i = 1; i < AddressLength; i++)
                    {
                        this._HartFrame.Address <<= 8;
                        this._HartFrame.Address |= this._DataBuffer[this._ProcessCursorPosition];
                        this._ProcessCursorPosition++;
                    }

                    this._FrameState = HartFrameState.Command;
                    break;
                case HartFrameState.Command:
                    this._HartFrame.Command = this._DataBuffer[this._ProcessCursorPosition];
                    this._ProcessCursorPosition++;
                    this._FrameState = HartFrameState.ByteCount;
                    break;
                case HartFrameState.ByteCount:
                    // A byte count of 0 jumps straight to CheckByte; otherwise the count, which
                    // includes the status bytes, sets the data length.
                    this._HartFrame.CommandDataLength = this._DataBuffer[this._ProcessCursorPosition];
                    this._HartFrame.DataSize = this._HartFrame.CommandDataLength;
                    this._HartFrame.AllocDataBuffer();
                    this._ProcessCursorPosition++;
                    if (this._HartFrame.CommandDataLength == 0)
                    {
                        this._FrameState = HartFrameState.CheckByte;
                    }
                    else
                    {
                        this._FrameState = HartFrameState.Status;
                    }

                    break;
                case HartFrameState.Status:
                    // Status consumes no bytes; the status bytes are read as the start of Data.
                    if (this._HartFrame.DataSize != 0)
                    {
                        this._FrameState = HartFrameState.Data;
                    }
                    else
                    {
                        this._FrameState = HartFrameState.CheckByte;
                    }

                    this._StatusCodePosition = this._ProcessCursorPosition;
                    break;
                case HartFrameState.Data:

                    // Guards against a byte count larger than the bytes actually received; this is
                    // checked before anything is copied.
                    if (this._ProcessCursorPosition + this._HartFrame.DataSize > this._DataBuffer.Length)
                    {
                        Log.Error(string.Format("Response Data is not sufficient for the command {0}", this._HartFrame.Command));
                        this._FrameState = HartFrameState.Error;
                        break;
                    }

                    byte[] responseData = new byte[this._HartFrame.DataSize];
                    Array.Copy(this._DataBuffer, this._ProcessCursorPosition, responseData, 0, this._HartFrame.DataSize);
                    this._HartFrame.Data = responseData;
                    // The first data byte is kept as the error code; Respond later overrides it
                    // from its own unpacked frame.
                    this._ErrorCode = this._HartFrame.Data[0];
                    this._ProcessCursorPosition += this._HartFrame.DataSize;

                    if (this._HartFrame.Data == null || this._HartFrame.Data.Length != this._HartFrame.DataSize)
                    {
                        Log.Error(string.Format("Response Data is not sufficient for the command {0}", this._HartFrame.Command));
                        this._FrameState = HartFrameState.Error;
                    }
                    else
                    {
                        this._FrameState = HartFrameState.CheckByte;
                    }

                    break;
                case HartFrameState.CheckByte:
                    // The checksum is the XOR of every byte from the delimiter up to the check
                    // byte. Delimiter 0x06, address 0x80, command 0x00 and count 0x00 give 0x86. A
                    // mismatch only sets CheckSumError, and parsing still goes on to completion.
                    this._HartFrame.CheckSum = this._DataBuffer[this._ProcessCursorPosition];
                    int checksum = 0;
                    for (int i = this._FrameStart; i < this._ProcessCursorPosition; i++)
                    {
                        checksum ^= this._DataBuffer[i];
                    }

                    this._HartFrame.EndTime = DateTime.Now;
                    this._HartFrame.CheckSumError = false;
                    if (checksum != this._HartFrame.CheckSum)
                    {
                        this._HartFrame.CheckSumError = true;
                    }

                    // The cursor moves past the check byte, so the frame copied by Respond and
                    // SetIOBufferResponse includes it.
                    this._ProcessCursorPosition++;
                    this._FrameState = HartFrameState.StatusCode;
                    break;
                case HartFrameState.StatusCode:
                    this._FrameState = HartFrameState.Completed;
                    break;
            }

            return this._FrameState;
        }

        /// <summary>
        /// Method of setting the response value and enqueue it to 
        /// channel trace log
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            // Logs the bytes from _FrameStart up to the cursor; after a timeout with nothing
            // parsed this is an empty array.
            byte[] outputData = null;
            var noOfBytes = this._ProcessCursorPosition - this._FrameStart;
            outputData = new byte[noOfBytes];
            Array.Copy(this._DataBuffer, this._FrameStart, outputData, 0, noOfBytes);

            // Shares the traffic lock with the code that reads traffic records.
            lock (this._TrafficeQueueLock)
            {
                this._CurrTrafficData.ResponseData.Data = outputData;
                this._CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                this._CurrTrafficData.ResponseData.IsValid = isValid;
            }

            this.EnqueueChannelTrafficData();
        }

        /// <summary>
        /// Zeroes whichever array _DataBuffer currently holds, which after a reply is the array
        /// copied from the last read.
        /// </summary>
        protected void Reset()
        {
            this.CurrentPosition = 0;

            this._ProcessCursorPosition = 0;
            this._FrameStart = 0;
            for (int i = 0; i < this._DataBuffer.Length; i++)
            {
                this._DataBuffer[i] = 0x00;
            }
        }

        protected override void SetIOBufferRequest()
        {
            lock (this._TrafficeQueueLock)
            {
                this._CurrTrafficData.RequestData.Data = this.CurrentRequest.DataBytes;
                this._CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// To prepare query response.
        /// </summary>
        protected void Respond()
        {
            // Builds the caller's response from the parsed frame bytes; the frame length is
            // counted from the delimiter to just past the check byte.
            var isValidResponse = true;
            AsyncQueryResult asyncResult = this.CurrentRequest.AsyncResult as AsyncQueryResult;

            if (this._FrameState == HartFrameState.Completed || this._FrameState == HartFrameState.Error)
            {
                var length = this._ProcessCursorPosition - this._FrameStart;
                // A short-address frame with no data is 5 bytes (delimiter, address, command,
                // count, check byte) and is marked invalid, while a long-address frame with 2 data
                // bytes is 11 bytes.
                if (length < 7)
                {
                    isValidResponse = false;
                    Log.Info("Couldn't read complete data...");
                }
                asyncResult.Response.Data = new byte[length];
                Array.Copy(this._DataBuffer, this._FrameStart, asyncResult.Response.Data, 0, length);
            }

            // Missing or short data gets the retries-exhausted diagnostic, which reports how many
            // retries were made.
            if (asyncResult.Response.Data == null || asyncResult.Response.Data.Length < 7)
            {
                isValidResponse = false;
                asyncResult.Response.DiagnosticInfo = new DiagnosticInfo(2148139008);
                asyncResult.Response.DiagnosticInfo.AdditionalInfo = @"Failed to perform Hart IO Operation : Number of retries " + asyncResult.RetryCount;
            }

            // Only frames longer than 7 bytes are unpacked, and their first data byte becomes the
            // error code; a frame of exactly 7 bytes keeps the earlier _ErrorCode.
            if (asyncResult.Response.Data != null && asyncResult.Response.Data.Length > 7)
            {
                HartFrame hartFrame = new HartFrame();
                hartFrame.Unpack(asyncResult.Response.Data);
                asyncResult.Response.StatusCode = (StatusCode)(this._ErrorCode = hartFrame.Data[0]);
            }

            this.SetIOBufferResponse(isValidResponse);
            // IsCompleted is set last, so ExecuteQuerySync, which polls it, only sees the response
            // once its data and status are in place.
            asyncResult.Response.StatusCode = (StatusCode)this._ErrorCode;
            asyncResult.IsCompleted = true;
        }

        /// <summary>
        /// Only the device list is cleared and dropped here; the port itself is closed in
        /// ReleaseChannel.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // free managed resources
                if (this._Devices != null)
                {
                    this._Devices.Clear();
                    this._Devices = null;
                }
            }
        }
    }
}
