/*
 * Drives Foundation Fieldbus parameter reads and writes through the National Instruments FieldBus
 * library, one request at a time. Connect opens a session, searches every link for the device
 * whose ADDRESS and FFDEVICEID match, opens its first VFD and starts the worker; ConnectFF only
 * opens the links. ExecuteQuery queues a request with an AsyncQueryResult, and Run moves it
 * through the states None, Ready, Send, Receive, then Retry or Completed. Send resolves the
 * fieldbus parameter, Receive reads or writes it through the parameter frame classes, and Response
 * publishes the status and sets IsCompleted, which ExecuteQuerySync polls. CurrentRequest, _Frame,
 * _Parameter, _ErrorCode and _FFRequestState carry the request between these steps on the worker
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using C5;
using SOLRELIO.Util;
using SOLRELIO.DataAccess;
using SOLRELIO.Common;
using SOLRELIO.Network;
using NationalInstruments.FieldBus;
using NationalInstruments.FieldBus.ParameterHandler;
using System.ComponentModel;

using Device = NationalInstruments.FieldBus.Device;

namespace SOLRELIO.FF
{
    /// <summary>
    /// NI interface for FF communication.
    /// </summary>
    public class NIFFChannelMaster : FFChannelBase
    {
        #region Members

        /// <summary>
        /// Current step of the Run state machine. Run advances it, and both Send and Receive may
        /// switch it to Retry from inside their own work.
        /// </summary>
        protected FFRequestState _FFRequestState;
        /// <summary>
        /// Outcome code of the current request. Response casts it to StatusCode, and 0 marks the
        /// traffic record valid. A retry resets it to 0, and failures set it to fixed nonzero
        /// codes.
        /// </summary>
        protected uint _ErrorCode;
        /// <summary>
        /// Parameter resolved by Send for the current request and used by Receive and
        /// SetIOBufferResponse. When it is null, Receive returns false and SetIOBufferResponse
        /// writes no traffic record.
        /// </summary>
        private Parameter _Parameter;
        /// <summary>
        /// Per-attempt response timer. It is restarted after every Send, and the Receive state
        /// checks IsExpired before each read attempt.
        /// </summary>
        private HiPerfTimer _Timer = new HiPerfTimer();
        /// <summary>
        /// Value passed to _Timer.Start after each Send. The request's retry delay is not added to
        /// it.
        /// </summary>
        protected int _TimeoutPeriod = 5000;
        /// <summary>
        /// Index and subindex unpacked from the request bytes by Send. Receive waits while this is
        /// null.
        /// </summary>
        private FFFrame _Frame;

        #endregion

        #region Constructor

        /// <summary>
        /// Hands the connection properties to the base class. No NI objects are opened until
        /// Connect or ConnectFF runs.
        /// </summary>
        public NIFFChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {

        }

        /// <summary>
        /// Used when the channel is created through Activator, as FFChannelProvider does. The
        /// provider supplies the properties afterwards through Initialize, then sets Name and
        /// connects.
        /// </summary>
        public NIFFChannelMaster()
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Device connected to master.
        /// </summary>
        public Device NIDevice
        {
            // Set by Connect to the first device on any link whose NodeAddress and Id both match.
            // It is null when no link holds such a device.
            get;
            set;
        }
        /// <summary>
        /// Channel to VFD.
        /// Channel  the  foundation  fieldbus links  present
        /// in the system.
        /// </summary>
        public Session NISession
        {
            // Each Connect or ConnectFF call creates and opens a new session and assigns it here.
            // DisconnectSession closes and disposes it.
            get;
            set;
        }

        /// <summary>
        /// A network  interface that conveys
        /// system-management  information.
        /// </summary>
        public Link NILink
        {
            // Assigned only by Connect, and only when a matching device is found on this link.
            // ConnectFF opens links without storing one.
            get;
            set;
        }
        /// <summary>
        /// Virtual  field  device
        /// </summary>
        public Vfd NIVfd
        {
            // First VFD of NIDevice. Send needs it to be non-null before it can resolve any
            // parameter.
            get;
            set;
        }
        #endregion

        #region Functions

        public override void Initialize(NamedProperties connectionProperties)
        {
            // Only stores the properties through the base class. Connect later reads PORT,
            // FFDEVICEID and ADDRESS from them.
            base.Initialize(connectionProperties);
        }

        /// <summary>
        /// Connects the communication channel.
        /// The function is implementation dependent.
        /// </summary>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Only the catch block below changes this to Bad. The early Bad returns leave it Good,
            // so the returned code is what decides the outcome, and the provider registers the
            // channel on that code.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Good;
            // Without properties, nothing is opened and the worker is not started. The provider
            // then does not register the channel.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                Log.Debug("NIFFChannelMaster::Connect:Connection property is null.");
                return StatusCode.Bad;
            }
            //If COMPORT/DeviceID is empty this means there is no actual device connected.
            //Return good otherwise the component will get discarded.
            if (!_ConnectionProperties.ContainsKey("PORT") || !_ConnectionProperties.ContainsKey("FFDEVICEID"))
            {
                Log.Debug("NIFFChannelMaster::Connect: Port/DeviceID is empty.");
                return StatusCode.Good;
            }
            try
            {
                // Every call opens a new Session and assigns it, replacing any earlier reference.
                NISession = new Session();
                NISession.Open();
                // Closes and disposes a device and VFD left by an earlier connect before the
                // search starts. Both properties keep their references until they are reassigned.
                DisconnectDevice();
                DisconnectVfd();
                // Examples: ADDRESS "12" gives 12, and a missing ADDRESS keeps -1. An ADDRESS that
                // does not parse, such as "abc", gives 0, because TryParse writes 0 when it fails.
                int nodeAddress = -1;
                if (_ConnectionProperties.ContainsKey("ADDRESS"))
                {
                    Int32.TryParse(_ConnectionProperties["ADDRESS"], out nodeAddress);
                }
                // The check above already returned when FFDEVICEID is absent, so this lookup
                // always finds the key.
                string deviceID = string.Empty;
                if (_ConnectionProperties.ContainsKey("FFDEVICEID"))
                {
                    deviceID = _ConnectionProperties["FFDEVICEID"];
                }
                // Links are opened in order, and the search stops at the first link holding a
                // match. Links opened before the match stay open. NIDevice is overwritten on each
                // link, so it ends null when no link matches.
                for (int iLink = 0; iLink < NISession.Links.Count; iLink++)
                {
                    Link l = NISession.Links[iLink] as Link;
                    if (l != null)
                    {
                        l.Open();
                        // A device matches only when its NodeAddress equals nodeAddress and its Id
                        // equals deviceID exactly, using ordinal string equality.
                        NIDevice = l.Devices.ToArray().ToList().Where(D => (((Device)D).NodeAddress == nodeAddress && deviceID == ((Device)D).Id)).FirstOrDefault() as Device;
                        if (NIDevice != null)
                        {
                            NILink = l;
                            break;
                        }
                    }
                }
                if (NIDevice == null)
                {
                    Log.Debug("Failed to connect the device");
                    //If VFD is not connected then we still go ahead and instantiate the master, it will have a chance
                    //to connect with the VFD once it is online. If we dont allow this instantiation the 
                    //network will never be operational.
                    base.Start();
                    return StatusCode.Good;
                }

                // The device is opened so that its VFDs can be read. A device without VFDs is
                // closed and reported Bad, and the worker is not started.
                NIDevice.Open();
                if (NIDevice.Vfds.Count <= 0)
                {
                    DisconnectDevice();
                    return StatusCode.Bad;
                }
                // Only the first VFD is used. Every parameter lookup in Send goes through it.
                NIVfd = NIDevice.Vfds[0] as Vfd;

                if (NIVfd == null)
                {
                    Log.Debug("Failed to connect the device");
                    return StatusCode.Bad;
                }
                // After the VFD opens, the code pauses briefly and then starts the base worker.
                // Shutdown later waits on IsRunning, which Run sets.
                NIVfd.Open();
                Thread.Sleep(100);
                base.Start();

            }
            catch (Exception ex)
            {
                // Any exception while opening or searching turns both the diagnostic and the
                // returned code to Bad.
                Log.ErrorException("FFChannelMaster:: Connect(): Error while initializing FF channel. " + ex.Message, ex);
                diagnosticInfo.StatusCode = StatusCode.Bad;
            }
            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Send a query asynchronously.
        /// </summary>
        /// <param name="query"></param>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            // A null query, null or empty DataBytes, or a failed IsValidRequest check throws an
            // exception. Otherwise the query gets a new AsyncQueryResult and is queued. The caller
            // polls IsCompleted, which Response or Receive sets.
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.DataBytes, "query.DataBytes");
            if (query.DataBytes.Length == 0) throw new ArgumentException("Output data buffer is empty", "query.Data");
            if (!IsValidRequest(query)) throw new ArgumentException("Not a valid data");
            AsyncQueryResult asyncResult = new AsyncQueryResult();
            query.AsyncResult = asyncResult;
            AddRequest(query);
            return asyncResult;
        }

        /// <summary>
        /// Execute the query synchronously.
        /// </summary>
        /// <param name="query"></param>
        public override IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            // Queues the query through ExecuteQuery, so the same validation applies. It then polls
            // every 10 ms until the result completes or the 20000 timer expires.
            Guard.ArgumentNotNull(query, "IChannelQuery");
            Guard.ArgumentNotNull(query.DataBytes, "IChannelQuery");
            AsyncQueryResult result = ExecuteQuery(query) as AsyncQueryResult;
            HiPerfTimer tp = new HiPerfTimer();
            tp.Start(20000);
            while (result.IsCompleted != true && !tp.IsExpired)
            {
                Thread.Sleep(10);
            }
            // On expiry the status is overwritten with a fixed code. The response is returned
            // anyway, and the worker may still be processing that request.
            if (tp.IsExpired)
            {
                result.Response.StatusCode = (StatusCode)0x80000000u;
                Log.Debug("Time expired while waiting");
            }
            return result.Response;

        }
        /// <summary>
        /// Requests the channel.
        /// </summary>
        /// <param name="dataSource"></param>
        public override void RequestChannel(IDataSource dataSource)
        {
            // A data source is added only if no registered source has the same DeviceID, so a
            // duplicate does not raise the reference count. Nothing happens when _Devices is null.
            if (_Devices != null && _Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault() == null)
            {
                _Devices.Add(dataSource);
                _ReferenceCount++;
            }
        }
        /// <summary>
        /// Releases the channel.
        /// </summary>
        /// <param name="dataSource"></param>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            // Removes the source and decrements the count on every call. When the count reaches
            // zero or less, the registry entry under _Name is removed; the provider registered the
            // channel under that same key. Every call ends by closing all NI handles.
            if (_Devices != null && _Devices.Count > 0)
            {
                _Devices.Remove(dataSource);
            }
            _ReferenceCount--;
            if (_ReferenceCount <= 0)
            {
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IFFChannel));
            }
            // Errors while closing the handles are logged and not rethrown.
            try
            {
                this.Disconnect();
            }
            catch (Exception e)
            {
                Log.ErrorException("Error while releasing the channel", e);
            }
        }

        /// <summary>
        /// Shut down the instance.
        /// </summary>
        public override void Shutdown()
        {
            // Sets the stop flag, then polls IsRunning every 10 ms on a 1000 timer. It returns
            // when the loop ends or the timer expires, and it does not close the NI handles.
            _StopMaster = true;
            HiPerfTimer tp = new HiPerfTimer();
            tp.Start(1000);
            while (IsRunning && !tp.IsExpired)
            {
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Close is called before Dispose. NIDevice keeps its reference afterwards.
        /// </summary>
        private void DisconnectDevice()
        {
            if (NIDevice != null)
            {
                NIDevice.Close();
                NIDevice.Dispose();
            }
        }
        private void DisconnectVfd()
        {
            if (NIVfd != null)
            {
                NIVfd.Close();
                NIVfd.Dispose();
            }
        }
        private void DisconnectLink()
        {
            if (NILink != null)
            {
                NILink.Close();
                NILink.Dispose();
            }
        }
        private void DisconnectSession()
        {
            if (NISession != null)
            {
                NISession.Close();
                NISession.Dispose();
            }
        }
        /// <summary>
        /// Closes the objects from the innermost outwards: device, VFD, link, then session.
        /// </summary>
        private void Disconnect()
        {
            DisconnectDevice();
            DisconnectVfd();
            DisconnectLink();
            DisconnectSession();
        }

        /// <summary>
        /// Connects the communication channel for diagnostics.
        /// The function is implementation dependent.
        /// </summary>
        public override StatusCode ConnectFF(out DiagnosticInfo diagnosticInfo)
        {
            // Diagnostic connect. Unlike Connect, it does not need PORT or FFDEVICEID and selects
            // no device or VFD. Send therefore keeps whatever NIVfd an earlier Connect left, and
            // with none every request ends by retrying.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = SOLRELIO.Common.StatusCode.Good;
            // Without properties it returns Bad before opening anything. The diagnostic object
            // still reports Good.
            if (_ConnectionProperties == null || _ConnectionProperties.Count == 0)
            {
                return StatusCode.Bad;
            }

            try
            {
                NISession = new Session();
                NISession.Open();
                DisconnectDevice();
                DisconnectVfd();
                int nodeAddress = -1;
                if (_ConnectionProperties.ContainsKey("ADDRESS"))
                {
                    Int32.TryParse(_ConnectionProperties["ADDRESS"], out nodeAddress);
                }
                // Opens every link in the session so that the diagnostics have all links
                // available. No link is stored in NILink.
                for (int iLink = 0; iLink < NISession.Links.Count; iLink++)
                {
                    Link l = NISession.Links[iLink] as Link;
                    if (l != null)
                    {
                        l.Open();
                    }
                }
                Thread.Sleep(100);
                // Starts the worker even though no device is bound.
                base.Start();
            }
            catch (Exception ex)
            {
                // Any exception while opening the session or links turns both the diagnostic and
                // the returned code to Bad.
                Log.ErrorException("FFChannelMaster:: ConnectFF(): Error while initializing FF channel. " + ex.Message, ex);
                diagnosticInfo.StatusCode = StatusCode.Bad;
            }
            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Worker loop that handles one request at a time. Each pass runs one state and then sleeps
        /// 1 ms; an empty queue adds a 5 ms sleep. The loop exits once _StopMaster is set, leaving
        /// the current state as it was.
        /// </summary>
        protected override void Run()
        {
            _IsRunning = true;
            while (!_StopMaster)
            {
                switch (_FFRequestState)
                {
                    case FFRequestState.None:
                        {
                            // With a null queue the state stays None, and the loop only idles.
                            if (_RequestQueue != null)
                            {
                                if (_RequestQueue.Count > 0)
                                {
                                    _FFRequestState = FFRequestState.Ready;
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(5);
                                }
                            }
                        }
                        break;
                    case FFRequestState.Ready:
                        {
                            // Takes the next request from the base queue. A null result goes back
                            // to None, and continue skips the 1 ms sleep.
                            CurrentRequest = base.GetNextRequest();
                            if (CurrentRequest == null)
                            {
                                _FFRequestState = FFRequestState.None;
                                continue;

                            }
                            _FFRequestState = FFRequestState.Send;
                        }
                        break;
                    case FFRequestState.Send:
                        {
                            try
                            {
                                // Each attempt gets a new IOBuffer, so every retry produces its
                                // own traffic record through SetIOBufferResponse.
                                _CurrTrafficData = new IOBuffer();
                                Send();
                                //It is unexpected that an FF device will not response in a given time period. Hence, not taking
                                //into consideration of the retry delay, we are setting the timeout value.
                                _Timer.Start(this._TimeoutPeriod);
                                // A Send that failed has already chosen Retry.
                                if (_FFRequestState == FFRequestState.Send)
                                    _FFRequestState = FFRequestState.Receive;
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                // Marks the request Completed so that Response publishes the
                                // failure. No retry is attempted for this exception.
                                AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;
                                result.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
                                result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                _ErrorCode = 0x80050000u;
                                _FFRequestState = FFRequestState.Completed;
                            }
                        }
                        break;
                    case FFRequestState.Receive:
                        {
                            // While the timer runs, one Receive is tried. True waits the request's
                            // Delay and then completes; false goes to Retry. Any exception sets a
                            // fixed error code and completes without a retry.
                            if (_Timer.IsExpired == false)
                            {
                                try
                                {
                                    // Until a frame exists, continue re-enters this state without
                                    // sleeping. When the timer expires, the request moves to
                                    // Retry.
                                    if (_Frame == null)
                                        continue;
                                    // Receive may already have set Retry and filled the response
                                    // itself. Its return value then picks the next state again.
                                    bool rVal = Receive(_Frame.Index, _Frame.SubIndex);
                                    {
                                        if (rVal)
                                        {
                                            Thread.Sleep(CurrentRequest.Delay);
                                            _FFRequestState = FFRequestState.Completed;
                                        }
                                        else
                                        {
                                            _FFRequestState = FFRequestState.Retry;
                                        }
                                    }
                                }
                                catch (System.ComponentModel.Win32Exception win32Exception)
                                {
                                    Log.Error("Error while reading from FF channel " + win32Exception.Message);
                                    _ErrorCode = 0x80050000u;
                                    _FFRequestState = FFRequestState.Completed;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Error while reading from FF channel " + ex.Message);
                                    _ErrorCode = 0x80050000u;
                                    _FFRequestState = FFRequestState.Completed;
                                }
                            }
                            else
                            {
                                //Timer has expired, try for retry;
                                _FFRequestState = FFRequestState.Retry;
                            }
                        }
                        break;
                    case FFRequestState.Retry:
                        {
                            // Example with NumberOfRetry 2: RetryCount goes 0→1→2, giving three
                            // sends in total. At 2 the check fails, and the request completes with
                            // the timeout code. Each retry first records the failed attempt as an
                            // invalid traffic record.
                            AsyncQueryResult result = CurrentRequest.AsyncResult as AsyncQueryResult;
                            if (result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                            {
                                SetIOBufferResponse(false);
                                result.RetryCount++;
                                _ErrorCode = 0;
                                Thread.Sleep(CurrentRequest.RetryDelay);
                                _FFRequestState = FFRequestState.Send;
                            }
                            else
                            {
                                _FFRequestState = FFRequestState.Completed;
                                _ErrorCode = 0x800A0000u; //Timeout
                            }
                        }
                        break;
                    case FFRequestState.Completed:
                        // Publishes the outcome and returns to None so the next queued request can
                        // be taken.
                        Response();
                        _FFRequestState = FFRequestState.None;
                        break;
                }
                System.Threading.Thread.Sleep(1);
            }
            // Cleared only after the loop exits. Shutdown polls this flag through IsRunning.
            _IsRunning = false;
        }
        /// <summary>
        /// Copies _ErrorCode into the response status, replacing any status Receive wrote. A value
        /// of 0 makes the traffic record valid. Setting IsCompleted releases callers that poll the
        /// result.
        /// </summary>
        private void Response()
        {
            if (CurrentRequest != null)
            {
                AsyncQueryResult asyncResult = (CurrentRequest.AsyncResult as AsyncQueryResult);
                if (_ErrorCode == 0)
                {
                    //Ok, parse the response.
                    SetIOBufferResponse(true);
                }
                else
                {
                    SetIOBufferResponse(false);
                }

                asyncResult.Response.StatusCode = (StatusCode)_ErrorCode;
                asyncResult.IsCompleted = true;
            }
        }

        /// <summary>
        /// Reads or writes _Parameter according to its parameter type. It returns false without
        /// touching any state when the parameter, the request or its AsyncQueryResult is missing,
        /// and Run then retries.
        /// </summary>
        private bool Receive(int index, int subIndex)
        {
            bool isSuccess = true;
            if (_Parameter == null || CurrentRequest == null)
            {
                Log.Debug("NIFFChannelMaster:Receive:Fieldbus parameter is null.");
                return isSuccess = false;
            }
            ArrayParameterFrame arrayParamFrame = null;
            SimpleTypeParameterFrame simpleParamFrame = null;
            RecordParameterFrame recordParameterFrame = null;
            SimpleVarParameterFrame simpleVarParameterFrame = null;
            byte[] sourceArray = null;
            object parameterValue = null;
            object[] parameterValues = null; //Used while reading a record.
            AsyncQueryResult result = (CurrentRequest.AsyncResult as AsyncQueryResult);
            if (result == null)
            {
                Log.Debug("NIFFChannelMaster:: Receive : Current request is null.");
                return isSuccess = false;
            }
            // Array, Record, SimpleType and SimpleVariable report results. The Domain, Event,
            // ProfileInformation, Structure and VariableList cases read a value into DataValue,
            // and isSuccess stays true.
            switch (_Parameter.Type)
            {
                //ParameterType.AR2
                case ParameterType.Array:

                    // The element position is the number after the last '.' in its name, minus
                    // one; for example, "PARAM.3" goes to slot 2. Each element's read value is
                    // stored as one byte in a buffer of _Parameter.Size bytes.
                    byte[] sourceArr = new byte[_Parameter.Size];

                    foreach (var parameter in (_Parameter as ArrayParameter).Elements)
                    {
                        int paramIndex = Int32.Parse(parameter.Name.Substring(parameter.Name.LastIndexOf('.') + 1)) - 1;
                        arrayParamFrame = new ArrayParameterFrame(_Parameter, index, paramIndex);
                        // For RESERVED_A, the first element's frame reads the whole reserved
                        // parameter from the request data, and the loop ends. Those bytes then
                        // replace the per-element buffer.
                        if (!string.IsNullOrEmpty(CurrentRequest.ParameterName) && CurrentRequest.ParameterName.Equals("RESERVED_A"))
                        {
                            sourceArray = arrayParamFrame.ReadReservedParameter(CurrentRequest.Data);
                            isSuccess = true;
                            break;
                        }
                        // For writes, every element receives the same CurrentRequest.Data and
                        // parameterValue stays null. Convert.ToByte(null) then stores 0 in each
                        // slot.
                        isSuccess = CurrentRequest.IsWriteRequest ? arrayParamFrame.WriteData(CurrentRequest.Data) : arrayParamFrame.ReadData(out parameterValue);
                        if (arrayParamFrame != null && isSuccess)
                        {
                            sourceArr[paramIndex] = Convert.ToByte(parameterValue);
                        }
                        else
                        {
                            // A failing element makes the response Bad and stops the loop.
                            // IsCompleted is also set here, so a caller polling it may see this
                            // Bad response while retries continue.
                            result.Response.Data = null;
                            result.Response.StatusCode = (StatusCode)StatusCode.Bad.Code;
                            result.IsCompleted = true;
                            _FFRequestState = FFRequestState.Retry;
                            break;
                        }
                    }
                    // The response is marked Good only when every element succeeded.
                    if (sourceArr != null && isSuccess)
                    {
                        // DataValue holds only the last element's value. Data holds either the
                        // per-element bytes or the reserved bytes.
                        result.Response.DataValue = parameterValue;
                        result.Response.Data = sourceArray == null ? sourceArr : sourceArray;
                        result.Response.StatusCode = (StatusCode)StatusCode.Good.Code;
                        _ErrorCode = 0;
                        result.IsCompleted = true;
                    }
                    break;
                //ParameterType.DR2
                case ParameterType.Domain:
                    // Read-only: ReadData's result is ignored, and the request's write flag is
                    // never checked.
                    DomainParameterFrame domainParameterFrame = new DomainParameterFrame(_Parameter, index, subIndex);
                    domainParameterFrame.ReadData(out parameterValue);
                    result.Response.DataValue = parameterValue;
                    break;
                //ParameterType.DS2:
                case ParameterType.Event:
                    EventParameterFrame eventParameterFrame = new EventParameterFrame(_Parameter, index, subIndex);
                    eventParameterFrame.ReadData(out parameterValue);
                    result.Response.DataValue = parameterValue;
                    break;
                //ParameterType.PI2:
                case ParameterType.ProfileInformation:
                    PIParameterFrame pIParameterFrame = new PIParameterFrame(_Parameter, index, subIndex);
                    pIParameterFrame.ReadData(out parameterValue);
                    result.Response.DataValue = parameterValue;
                    break;
                case ParameterType.Record:
                    // Record read: each element value goes to the slot given by its name suffix
                    // minus one. The write test inside this loop is always false here.
                    if (!CurrentRequest.IsWriteRequest)
                    {
                        parameterValues = new object[(_Parameter as RecordParameter).Elements.Length];
                        foreach (var parameter in (_Parameter as RecordParameter).Elements)
                        {
                            int paramIndex = Int32.Parse(parameter.Name.Substring(parameter.Name.LastIndexOf('.') + 1)) - 1;
                            recordParameterFrame = new RecordParameterFrame(_Parameter, index, paramIndex);
                            isSuccess = CurrentRequest.IsWriteRequest ? recordParameterFrame.WriteData(CurrentRequest.Data) : recordParameterFrame.ReadData(out parameterValue);
                            if (recordParameterFrame != null && isSuccess)
                            {
                                parameterValues[paramIndex] = parameterValue;
                            }
                            else
                            {
                                result.Response.Data = null;
                                result.Response.StatusCode = (StatusCode)StatusCode.Bad.Code;
                                _FFRequestState = FFRequestState.Retry;
                                break;
                            }
                        }
                        // A successful record read is returned through DataValues, with Data and
                        // DataValue cleared.
                        if (parameterValues != null && isSuccess)
                        {
                            result.Response.Data = null;
                            result.Response.DataValue = null;
                            result.Response.DataValues = parameterValues;                          
                            result.Response.StatusCode = (StatusCode)StatusCode.Good.Code;
                            _ErrorCode = 0;
                            result.IsCompleted = true;
                        }
                    }
                    else
                    {
                        // Record write: a single frame at the frame's subindex writes the request
                        // data. DataValue gets null because no value was read.
                        recordParameterFrame = new RecordParameterFrame(_Parameter, index, subIndex);
                        isSuccess = recordParameterFrame.WriteData(CurrentRequest.Data);
                        if (recordParameterFrame != null && isSuccess)
                        {
                            result.Response.DataValue = parameterValue;
                            result.Response.StatusCode = (StatusCode)StatusCode.Good.Code;
                            _ErrorCode = 0;
                            result.IsCompleted = true;
                        }
                        else
                        {
                            result.Response.Data = null;
                            result.Response.StatusCode = (StatusCode)StatusCode.Bad.Code;
                            _FFRequestState = FFRequestState.Retry;
                        }
                    }
                    break;
                //    ParameterType.S2:
                case ParameterType.SimpleType:
                    // On success, _ErrorCode takes StatusCode.Good's code, which Response then
                    // copies into the response status.
                    simpleParamFrame = new SimpleTypeParameterFrame(_Parameter, index, subIndex);
                    isSuccess = CurrentRequest.IsWriteRequest ? simpleParamFrame.WriteData(CurrentRequest.Data) : simpleParamFrame.ReadData(out parameterValue);
                    if (simpleParamFrame != null && isSuccess)
                    {
                        result.Response.DataValue = parameterValue;
                        _ErrorCode = StatusCode.Good.Code;
                        result.Response.StatusCode = (StatusCode)StatusCode.Good.Code;
                        result.IsCompleted = true;
                    }
                    else
                    {
                        result.Response.Data = null;
                        result.Response.StatusCode = (StatusCode)StatusCode.Bad.Code;
                        _FFRequestState = FFRequestState.Retry;
                    }
                    break;
                // ParameterType.SV:
                //scenario: Parameter STATE is simple variable
                case ParameterType.SimpleVariable:
                    // This frame is built from the parameter alone, so the index and subindex are
                    // not used.
                    simpleVarParameterFrame = new SimpleVarParameterFrame(_Parameter);
                    isSuccess = CurrentRequest.IsWriteRequest ? simpleVarParameterFrame.WriteData(CurrentRequest.Data) : simpleVarParameterFrame.ReadData(out parameterValue);
                    if (simpleVarParameterFrame != null && isSuccess)
                    {
                        result.Response.DataValue = parameterValue;
                        _ErrorCode = StatusCode.Good.Code;
                        result.Response.StatusCode = (StatusCode)StatusCode.Good.Code;
                        result.IsCompleted = true;
                    }
                    else
                    {
                        result.Response.Data = null;
                        result.Response.StatusCode = (StatusCode)StatusCode.Bad.Code;
                        _FFRequestState = FFRequestState.Retry;
                    }
                    break;
                //ParameterType.SA2:
                case ParameterType.Structure:
                    StructureParameterFrame structureParameterFrame = new StructureParameterFrame(_Parameter, index, subIndex);
                    structureParameterFrame.ReadData(out parameterValue);
                    result.Response.DataValue = parameterValue;
                    break;
                //ParameterType.VL2:
                case ParameterType.VariableList:
                    VarListParameterFrame varListParameterFrame = new VarListParameterFrame(_Parameter, index, subIndex);
                    varListParameterFrame.ReadData(out parameterValue);
                    result.Response.DataValue = parameterValue;
                    break;
            }
            // Run treats false as a reason to retry.
            return isSuccess;
        }

        /// <summary>
        /// Resolves _Parameter for the current request and does no I/O itself; the transfer happens
        /// in Receive. It first looks the parameter up by the frame's index. If that fails, it
        /// searches the VFD's blocks by type and start index, then reads the parameter by name.
        /// </summary>
        internal void Send()
        {
            try
            {
                // Without a VFD, the parameter is cleared and the state is left unchanged. Run
                // then goes to Receive, and Receive returning false or the timer expiring leads to
                // Retry each time and finally to the timeout code.
                if (NIVfd == null || CurrentRequest == null)
                {
                    _Parameter = null;
                    Log.Debug("NIFFChannelMaster::Send:VFD is null.");
                    return;
                }
                byte[] requestData = CurrentRequest.Data as byte[];
                _Frame = FFFrame.Unpack(requestData);
                _Parameter = NIVfd.ReadParameterByIndex(_Frame.Index);                
                // When the VFD has no blocks, whatever the index lookup returned is kept, even
                // null.
                if (NIVfd.Blocks == null || NIVfd.Blocks.Count <= 0)
                    return;
                if (_Parameter == null)
                {
                    // Example: if the request Type prints as "Transducer", the block searched for
                    // is "TransducerBlock", and its StartIndex must also equal DirectoryIndex.
                    string blockType = string.Format("{0}{1}", CurrentRequest.Type.ToString(), "Block");
                    Block block = NIVfd.Blocks.ToArray().ToList().Where(B =>
                    {
                        if (B is Block)
                        {
                            if ((B as Block).Type.ToString().Equals(blockType))
                                return (B as Block).StartIndex == CurrentRequest.DirectoryIndex;
                        }
                        return false;
                    }).FirstOrDefault() as Block;
                    // A missing block or an empty parameter name leaves _Parameter null, with the
                    // same retry outcome as a missing VFD.
                    if (block == null || string.IsNullOrEmpty(CurrentRequest.ParameterName))
                    {
                        Log.Error("FFChannelMaster:: Send(): error while loading block. Block is null.");
                        return;
                    }
                    _Parameter = block.ReadParameterByName(CurrentRequest.ParameterName);
                }

            }
            catch (Exception ex)
            {
                // Because the state is no longer Send, Run keeps Retry. The Retry state clears
                // this code again while retries remain.
                _ErrorCode = 0x80050000u;
                _FFRequestState = FFRequestState.Retry;
                Log.ErrorException("FFChannelMaster:: Send(): Error while reading the index", ex);
            }
        }

        protected override void SetIOBufferRequest()
        {
            // Records the request bytes and time under the same lock that SetIOBufferResponse uses
            // for the response fields.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.Data = CurrentRequest.DataBytes;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;

            }
        }

        /// <summary>
        /// Builds the response bytes for a traffic record and enqueues it. Run's Retry state calls
        /// it with false, and Response calls it with the request's outcome.
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid)
        {
            byte[] requestData = CurrentRequest.Data as byte[];
            FFFrame frame = FFFrame.Unpack(requestData);
            // The buffer is the request length minus 8; for example, a 12-byte request gives a
            // 4-byte buffer. Values that are byte arrays are used as they are. Lengths 1, 2 and 4
            // are converted to a byte, a UInt16 or a float; other lengths stay zero-filled.
            byte[] returnValue = new byte[requestData.Length - 8];
            // With no resolved parameter, the method returns before enqueueing, so that attempt
            // has no traffic record.
            if (_Parameter == null)
            {
                Log.Debug("NIFFChannelMaster :: SetIOBufferResponse : failed to load VFD. VFD is null");
                return;
            }
            try
            {
                if (_Parameter is RecordParameter)
                {
                    RecordParameter rParam = _Parameter as RecordParameter;
                    if (rParam.Elements[frame.SubIndex].Value is byte[])
                    {
                        returnValue = rParam.Elements[frame.SubIndex].Value as byte[];
                    }
                    else
                    {
                        switch (returnValue.Length)
                        {
                            case 1:
                                returnValue[0] = Convert.ToByte(rParam.Elements[frame.SubIndex].Value);
                                break;
                            case 2:
                                returnValue = BitConverter.GetBytes(Convert.ToUInt16(rParam.Elements[frame.SubIndex].Value));
                                break;
                            case 4:
                                returnValue = BitConverter.GetBytes(Convert.ToSingle(rParam.Elements[frame.SubIndex].Value));
                                break;
                            default:
                                break;
                        }
                    }
                }
                else if (_Parameter is ArrayParameter)
                {
                    ArrayParameter aParam = _Parameter as ArrayParameter;
                    // Copies the whole array by unboxing each element's Value to byte. Any other
                    // boxed type throws InvalidCastException, which the catch below handles.
                    if (CurrentRequest.ParameterName.Equals("RESERVED_A"))
                    {
                        returnValue = new byte[aParam.Size];
                        for (int iIndex = 0; iIndex < returnValue.Length; iIndex++)
                        {
                            returnValue[iIndex] = (byte)(aParam.Elements[iIndex].Value);
                        }
                    }
                    else
                    {
                        if (aParam.Elements[frame.SubIndex].Value is byte[])
                        {
                            returnValue = aParam.Elements[frame.SubIndex].Value as byte[];
                        }
                        else
                        {
                            switch (returnValue.Length)
                            {
                                case 1:
                                    returnValue[0] = Convert.ToByte(aParam.Elements[frame.SubIndex].Value);
                                    break;
                                case 2:
                                    returnValue = BitConverter.GetBytes(Convert.ToUInt16(aParam.Elements[frame.SubIndex].Value));
                                    break;
                                case 4:
                                    returnValue = BitConverter.GetBytes(Convert.ToSingle(aParam.Elements[frame.SubIndex].Value));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                else if (_Parameter is SimpleVarParameter)
                {
                    SimpleVarParameter sParam = _Parameter as SimpleVarParameter;
                    if (sParam.Element.Value is byte[])
                    {
                        returnValue = sParam.Element.Value as byte[];
                    }
                    else
                    {
                        switch (returnValue.Length)
                        {
                            case 1:
                                returnValue[0] = Convert.ToByte(sParam.Element.Value);
                                break;
                            case 2:
                                returnValue = BitConverter.GetBytes(Convert.ToUInt16(sParam.Element.Value));
                                break;
                            case 4:
                                returnValue = BitConverter.GetBytes(Convert.ToSingle(sParam.Element.Value));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Conversion errors are only logged. The record is still enqueued with whatever
                // returnValue holds at that point.
                Log.ErrorException("Node exception", ex);
            }
            lock (_TrafficeQueueLock)
            {
                // ParameterStatus stores the request's write flag, not a status value.
                _CurrTrafficData.RequestData.ParameterStatus = CurrentRequest.IsWriteRequest;
                _CurrTrafficData.RequestData.RequestParameter = CurrentRequest.ParameterName;
                _CurrTrafficData.ResponseData.Data = returnValue;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
            EnqueueChannelTrafficData();
        }

        protected override void Dispose(bool isDisposable)
        {
            // Only clears and drops the data source list. The NI handles are closed by Disconnect,
            // not here.
            if (isDisposable && _Devices != null)
            {
                _Devices.Clear();
                _Devices = null;
            }
        }

        #endregion
    }
}
