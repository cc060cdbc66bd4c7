/*
 * Queues channel queries in a C5 priority heap and hands callers an AsyncQueryResult for each,
 * while IOBuffer, Request and Response hold one traffic record with timestamps. ExecuteQuery and
 * ExecuteFreeFrameQuery check the data, pre-process it, attach a fresh result and add the query to
 * the heap. GetNextRequest removes queries from the heap, and Startup starts a background thread
 * that runs the empty, overridable Run. The Sync variants poll that result until it completes or a
 * timer from the channel definition expires. Stop, CancelRequests and DisposeRequestQueue end
 * waiting callers by completing their results with BadTimeout. RequestChannel and ReleaseChannel
 * keep a device reference count, and when it falls to zero the channel unregisters and shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using C5;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using NLog;

namespace SOLRELIO.DataAccess
{
    /// <summary>
    /// IOBuffer will contains request and response data with time
    /// </summary>
    public class IOBuffer :DPIBase
    {
        #region Private Fields
        private long _ID;
        private int _Address;
        private Request _RequestData;
        private Response _ResponseData;
        private DateTime _DateTime;
        #endregion
        #region Public
        public long ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        public Request RequestData
        {
            get { return _RequestData; }
            set { _RequestData = value; }
        }

        public Response ResponseData
        {
            get { return _ResponseData; }
            set { _ResponseData = value; }
        }

        public DateTime DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public IOBuffer()
        {
            // Both parts are created up front, so SetIOBufferRequest can assign RequestData.Data
            // and its TimeStamp without checking for null.
            _RequestData = new Request();
            _ResponseData = new Response();
        }

        ///
        /// <see cref=" DPI.Core.DPIBase"/>
        ///  
        protected override void Dispose(bool isDisposable)
        {
            // Only the request and response references are dropped here; the base call then clears
            // UnityContainer and ResourceProvider.
            if (isDisposable)
            {
                _RequestData = null;
                _RequestData = null;
            }
            base.Dispose(isDisposable);
        }

    }
    /// <summary>
    /// Request holds the command data and other properties
    /// </summary>
    public class Request
    {
        #region Private Declarations
        private object _Data;
        /// <summary>
        /// Stays at MinValue until a caller stamps it, as SetIOBufferRequest does with the current
        /// time.
        /// </summary>
        private DateTime _TimeStamp = DateTime.MinValue;
        private bool _IsValid = true;
        private string _RequestParameter = string.Empty;
        private bool _ParameterStatus = false;
        #endregion

        #region Public
        public object Data
        {
            get { return _Data; }
            set { this._Data = value; }
        }

        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        public string RequestParameter 
        {
            get { return _RequestParameter; }
            set { _RequestParameter = value; }
        }

        public bool ParameterStatus 
        {
            get { return _ParameterStatus; }
            set { _ParameterStatus = value; }
        }
        
        #endregion

    }
    /// <summary>
    /// Response contains resulting respons data and other properties
    /// </summary>
    public class Response
    {
        #region Private Declarations
        private object _Data;
        private DateTime _TimeStamp = DateTime.MinValue;
        private bool _IsValid = true;
        #endregion
        #region Public
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }
        #endregion
    }
	/// <summary>
    /// Base logical Channel with basic capabilities on Outbound communication.
    /// </summary>
    public class ChannelBase : DPIBase, IChannel
    {
        #region Private Declarations

        /// <summary>
        /// Three separate locks: _RequestQueueLock guards the heap, _TrafficeQueueLock guards
        /// _CurrTrafficData and the traffic event, and _CurrentRequestLock guards _CurrentRequest,
        /// so queue work and current-request reads never wait on each other.
        /// </summary>
        private Object _RequestQueueLock;
        protected Object _TrafficeQueueLock;
        private Object _CurrentRequestLock;
        /// <summary>
        /// Cleared by Start and set by Stop; this class only writes it, leaving the loop that reads
        /// it to Run overrides.
        /// </summary>
        protected bool _StopMaster;

        /// <summary>
        /// Counts devices added through RequestChannel; ReleaseChannel lowers it and shuts the
        /// channel down at zero, and Dispose does nothing at all while it is above zero.
        /// </summary>
        protected int _ReferenceCount;

        protected System.Threading.Thread _MasterThread;
        protected IOBuffer _CurrTrafficData;
        protected ObservableCollectionEx<IDataSource> _Devices;
        /// <summary>
        /// An IntervalHeap from C5; every entry keeps the handle returned by Add, which is what
        /// lets CancelRequests and Stop delete entries from the middle of the heap.
        /// </summary>
        protected IPriorityQueue<Prio<IChannelQuery>> _RequestQueue;
        
        protected IChannelQuery _CurrentRequest;
        protected bool _IsRunning;
        protected string _Name = string.Empty;
        protected NamedProperties _ConnectionProperties;


        /// <summary>
        /// Gets or sets current query.
        /// </summary>
        protected IChannelQuery CurrentRequest
        {
            // Reads and writes go through _CurrentRequestLock so a query set by one thread is seen
            // whole by Stop or DisposeRequestQueue on another.
            get
            {
                lock (_CurrentRequestLock)
                {
                    return _CurrentRequest;
                }
            }
            set
            {
                lock (_CurrentRequestLock)
                {
                    _CurrentRequest = value;
                }
            }
        }

        #endregion
        #region Public Declarations
        /// <summary>
        /// Name of the calling software.
        /// </summary>
        public SOLRELIO.Common.CallingSource CallingSourceName { get; set; }

        /// <summary>
        /// Is the connection is running or not 
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                _IsRunning = value;
            }
        }

        /// <summary>
        /// Name of the object
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public NamedProperties ConnectionProperties
        {
            get { return _ConnectionProperties; }
            set { _ConnectionProperties = value; }
        }

        #endregion

        #region Constructors

        public ChannelBase()
        {
            _Devices = new ObservableCollectionEx<IDataSource>();
            // The heap and the three lock objects must exist before any queue method runs; every
            // queue method locks on these objects.
            _RequestQueue = new IntervalHeap<Prio<IChannelQuery>>();
            _RequestQueueLock = new Object();
            _TrafficeQueueLock = new Object();
            _CurrentRequestLock = new Object();
        }

        public ChannelBase(NamedProperties connectionProperties)
            : this()
        {
            // Initialize is virtual, so a derived override runs from this constructor before the
            // derived constructor body has run.
            _ConnectionProperties = connectionProperties;

            Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            Initialize(_ConnectionProperties);

        }
        #endregion

        #region Traffic and Queue Operations

        /// <summary>
        /// Adds new request to the queue.
        /// </summary>
        /// <param name="query">Query to be added.</param>
        protected void AddRequest(IChannelQuery query)
        {
            IPriorityQueueHandle<Prio<IChannelQuery>> handle = null;
            // The priority comes from the query's context; the handle starts null and is filled in
            // by Add.
            Prio<IChannelQuery> prioritizedData = new Prio<IChannelQuery>(query, query.Context.Priority);

            lock (_RequestQueueLock)
            {
                // After DisposeRequestQueue has set the heap to null, adding is silently skipped,
                // and the caller's result is never completed.
                if (_RequestQueue != null)
                {
                    if (_RequestQueue.Add(ref handle, prioritizedData))
                    {
                        // Storing the handle inside the entry is what CancelRequests and Stop
                        // later pass to Delete.
                        prioritizedData.Handle = handle;
                    }
                }
            }
        }

        /// <summary>
        /// Gets first query from request queue.
        /// </summary>
        /// <returns>First element of the queue.</returns>
        protected IChannelQuery GetNextRequest()
        {
            IChannelQuery query = null;

            // Monitor locks are reentrant, so DisposeRequestQueue can call this while it already
            // holds _RequestQueueLock.
            lock (_RequestQueueLock)
            {
                // If any channel query is available then remove it from the priority queue
                if (_RequestQueue.Count > 0)
                {
                    // DeleteMin removes the entry the heap orders first, by the comparison Prio
                    // defines.
                    Prio<IChannelQuery> prioritizedQuery = _RequestQueue.DeleteMin();

                    if (prioritizedQuery != null)
                    {
                        query = prioritizedQuery.data;
                    }
                }
                else
                { // If query not available then return null
                    return query;
                }
            }

            return query;
        }

        /// <summary>
        /// Starts channel.
        /// </summary>
        protected virtual void Startup()
        {
            // Each call makes a new thread; IsBackground keeps it from holding the process open at
            // exit, and a fresh GUID gives each thread a distinct name.
            _MasterThread = new System.Threading.Thread(this.Run);
            _MasterThread.IsBackground = true;
            _MasterThread.Name = Guid.NewGuid().ToString();
            _MasterThread.Start();
        }

        /// <summary>
        /// Main loop of the thread.
        /// </summary>
        protected virtual void Run()
        {
        }

        /// <summary>
        /// Sets IO buffer with the current query.
        /// </summary>
        protected virtual void SetIOBufferRequest()
        {
            // _CurrTrafficData is never assigned in this class, so a derived class must create it
            // before calling this method, and CurrentRequest must be set too.
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.Data = this.CurrentRequest.Data;
                _CurrTrafficData.RequestData.TimeStamp = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Sets IO buffer with the response.
        /// </summary>
        /// <param name="isValid">Indicates if response is valid or not.</param>
        protected virtual void SetIOBufferResponse(bool isValid = true)
        {
        }

        /// <summary>
        /// Stamps the traffic record and raises OnTrafficUpdatedEvent while still holding the
        /// traffic lock, so handlers run inside the lock and the record cannot change under them.
        /// </summary>
        protected void EnqueueChannelTrafficData()
        {
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.DateTime = System.DateTime.Now;
                if (OnTrafficUpdatedEvent != null)
                {
                    this.OnTrafficUpdatedEvent(this._ConnectionProperties, this._CurrTrafficData);
                }
            }
        }

        #endregion
        #region IChannel Members

        /// <summary>
        /// Only stores the properties; derived channels override this to set up their transport,
        /// and it also runs from the constructor.
        /// </summary>
        public virtual void Initialize(NamedProperties connectionProperties )
        {
            _ConnectionProperties = connectionProperties;
        }


        /// <summary>
        /// For connection based protocol, to open the connection for communicates it should implement
        /// </summary>
        public virtual StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // The base channel needs no connection, so it reports Good with no diagnostics.
            diagnosticInfo = null;
            return StatusCode.Good;
        }

        /// <summary>
        /// Executes channel query.
        /// </summary>
        /// <param name="query">Query to be executed.</param>
        public virtual IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            // Both guards run first; then an empty byte[] is rejected, while non-byte data skips
            // the length check, so a zero-length array throws but a non-array object passes on.
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.Data, "query.Data");

            // Converts output data to bytes. Should contain something.
            var outData = query.Data as byte[];

            // Data that is not a byte buffer (OPC client data) has no length to check.
            if (outData != null && outData.Length == 0)
            {
                // Should not happen if query is constructed correctly.
                throw new ArgumentException("Output data buffer is empty", "query.Data");
            }

            if (query.Data != null)
            {
                // Pre-processing runs before validation, so IsValidRequest sees the data as the
                // derived class rewrote it.
                this.PreProcessRequest(query);
            }

            // A failed check is logged and raised as an ArgumentException whose message names a
            // checksum, and the query is never queued.
            if (!IsValidRequest(query))
            {
                // Should not happen if query is constructed correctly.
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Invalid request. ");
                throw new ArgumentException("Checksum failed", "query.Data");
            }

            // The result is attached to the query, so CancelRequests, Stop and DisposeRequestQueue
            // can reach it through the queued entry and complete it.
            var asyncResult = new AsyncQueryResult();
            query.AsyncResult = asyncResult;

            // Put the request in queue
            this.AddRequest(query);

            return asyncResult;
        }

        /// <summary>
        /// Same path as ExecuteQuery but without the IsValidRequest step, and it cannot be
        /// overridden.
        /// </summary>
        public IAsyncResult ExecuteFreeFrameQuery(IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.Data, "query.Data");

            // Converts output data to bytes. Should contain something.
            var outData = query.Data as byte[];

            // Data that is not a byte buffer (OPC client data) has no length to check.
            if (outData != null && outData.Length == 0)
            {
                throw new ArgumentException("Output data buffer is empty", "query.Data");
            }

            if (query.Data != null)
            {
                this.PreProcessRequest(query);
            }


            var asyncResult = new AsyncQueryResult();
            query.AsyncResult = asyncResult;

            this.AddRequest(query);

            return asyncResult;
        }
        /// <summary>
        /// Update the request with the addition data
        /// </summary>
        /// <param name="query"></param>
        protected virtual void PreProcessRequest(IChannelQuery query)
        {
            
        }
        
        /// <summary>
        /// Determines if query is valid.
        /// </summary>
        /// <param name="query"></param>
        protected virtual bool IsValidRequest(IChannelQuery query)
        {
            // The base accepts every query; derived channels override this to add their own
            // checks.
            return true;
        }

        /// <summary>
        /// Execute channel query synchronously.
        /// </summary>
        /// <param name="query">Query to be executed.</param>
        public virtual IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            // A null query returns a BadTimeout response instead of throwing, unlike ExecuteQuery.
            if (query == null)
            {
                return new ChannelResponse() { StatusCode = Common.StatusCode.BadTimeout };
            }
            // The cast relies on ExecuteQuery returning an AsyncQueryResult; an override returning
            // any other IAsyncResult would make result null.
            AsyncQueryResult result = this.ExecuteQuery(query) as AsyncQueryResult;
     
            HiPerfTimer channelTimer = new HiPerfTimer();
                       
            // The timeout comes from the channel definition found by the CONNECTIONTYPE property
            // and is parsed with int.Parse, so text such as "5000" gives 5000 and non-numeric text
            // throws FormatException.
            ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(this.ConnectionProperties["CONNECTIONTYPE"]);
            if (channelDefinition != null && !string.IsNullOrEmpty(channelDefinition.TimeoutDelay))
            {
                channelTimer.Start(int.Parse(channelDefinition.TimeoutDelay));
            }
            else
            {
                 //The channel will be expiring after 20 secs, even if there is a failure
                channelTimer.Start(20000);
            }

            // Polls every 20 ms, so the wait can run up to about one sleep past the timer's expiry
            // before the loop sees it.
            while (!result.IsCompleted && !channelTimer.IsExpired)
            {
                Thread.Sleep(20);
            }
            
            // A result that finished is kept even when the timer has expired meanwhile.
            if (!result.IsCompleted)
            {
                // On timeout the same response object is marked BadTimeout and returned, so the
                // caller always gets a response rather than an exception.
                result.Response.StatusCode = Common.StatusCode.BadTimeout;
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Time expired while waiting");
            }
            return result.Response;
        }

        public virtual IChannelResponse ExecuteFreeFrameQuerySync(IChannelQuery query)
        {
            if (query == null)
            {
                return new ChannelResponse() { StatusCode = Common.StatusCode.BadTimeout };
            }
            
            // Same wait as ExecuteQuerySync, built on ExecuteFreeFrameQuery, so no IsValidRequest
            // check takes place.
            AsyncQueryResult result = this.ExecuteFreeFrameQuery(query) as AsyncQueryResult ;

            HiPerfTimer channelTimer = new HiPerfTimer();

            ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(this.ConnectionProperties["CONNECTIONTYPE"]);
            if (channelDefinition != null && !string.IsNullOrEmpty(channelDefinition.TimeoutDelay))
            {
                channelTimer.Start(int.Parse(channelDefinition.TimeoutDelay));
            }
            else
            {
                //The channel will be expiring after 20 secs, even if there is a failure
                channelTimer.Start(20000);
            }

            while (!result.IsCompleted && !channelTimer.IsExpired)
            {
                // Polls at 10 ms instead of 20 ms, so a completed result is noticed sooner.
                Thread.Sleep(10);
            }

            if (!result.IsCompleted)
            {
                result.Response.StatusCode = Common.StatusCode.BadTimeout;
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Time expired while waiting");
            }
            return result.Response;
        }

        /// <summary>
        /// Shutd down the channel.
        /// </summary>
        public virtual void Shutdown()
        {
            
        }

        /// <summary>
        /// Adds new device to the channel.
        /// </summary>
        /// <param name="dataSource">Device to be added.</param>
        public virtual void RequestChannel(IDataSource dataSource)
        {
            // Devices are matched by DeviceID, so adding a second source with an ID already
            // present changes neither the list nor _ReferenceCount.
            if (_Devices != null && _Devices.Where(D => D.DeviceID == dataSource.DeviceID).FirstOrDefault() == null)
            {
                _Devices.Add(dataSource);
                _ReferenceCount++;
            }
        }

        /// <summary>
        /// Removes device from the channel.
        /// </summary>
        /// <param name="dataSource">Device to be removed.</param>
        public virtual void ReleaseChannel(IDataSource dataSource)
        {
            if (_Devices != null && _Devices.Count > 0)
            {
                _Devices.Remove(dataSource);
            }
            // The count drops even when the device was not in the list; with two devices added the
            // count goes 2, then 1, then 0, and at 0 or below the channel is removed from
            // ObjectRegistry under _Name and Shutdown runs.
            _ReferenceCount--;
            if (_ReferenceCount <= 0)
            {
                ObjectRegistry.GetInstance().RemoveComponentInstance(this._Name, typeof(IChannel));
                this.Shutdown();
            }
        }

        /// <summary>
        /// Cancels all requests from software.
        /// </summary>
        /// <param name="sessionID">ID of the session to cancel.</param>
        public void CancelRequests(Guid sessionID)
        {
            lock (_RequestQueueLock)
            {
                // Matches are copied into a list first, so entries can be deleted from the heap
                // without changing the sequence being walked.
                List<Prio<IChannelQuery>> queries = this._RequestQueue.Where(R => R.data.Context.SessionID == sessionID).ToList();
                if (queries != null)
                {
                    foreach (Prio<IChannelQuery> prioritizedData in queries)
                    {
                        if (prioritizedData != null && prioritizedData.data != null)
                        {
                            IChannelQuery query = prioritizedData.data;
                            if (query != null && query.AsyncResult != null)
                            {
                                AsyncQueryResult asyncResult = query.AsyncResult as AsyncQueryResult;
                                if (asyncResult != null)
                                {
                                    // Completing the result with BadTimeout and no data ends any
                                    // ExecuteQuerySync wait on it at its next poll.
                                    asyncResult.IsCompleted = true;
                                    asyncResult.Response.StatusCode = Common.StatusCode.BadTimeout;
                                    asyncResult.Response.Data = null;
                                }
                                // Deletion happens only inside the AsyncResult check, so a
                                // matching entry with no result attached stays in the heap.
                                this._RequestQueue.Delete(prioritizedData.Handle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a channel.
        /// </summary>
        public void Start()
        {
            // The flag is cleared before the thread starts; each call to Start creates another
            // thread through Startup.
            this._StopMaster = false;
            this.Startup();
        }

        /// <summary>
        /// Stops the Channel.
        /// </summary>
        public void Stop()
        {
            try
            {
                // The flag is set before taking the queue lock, so the stop request is visible
                // even while another thread holds the lock.
                _StopMaster = true;
                lock (_RequestQueueLock)
                {

                    if (_RequestQueue != null)
                    {
                        // ToList takes a snapshot, so Delete can change the heap during the loop.
                        foreach (var item in _RequestQueue.ToList())
                        {
                            if (item != null)
                            {
                                this._RequestQueue.Delete(item.Handle);
                                if (item.data != null && item.data.AsyncResult != null)
                                {
                                    AsyncQueryResult asyncResult = item.data.AsyncResult as AsyncQueryResult;
                                    if (asyncResult != null)
                                    {
                                        asyncResult.IsCompleted = true;
                                        asyncResult.Response.StatusCode = Common.StatusCode.BadTimeout;
                                        asyncResult.Response.Data = null;
                                    }
                                }
                            }
                        }
                    }
                }
                //Prevent hanging of the software
                if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                {
                    // The current request has already left the heap, so it is completed
                    // separately, outside the queue lock, to release any caller still waiting on
                    // it.
                    AsyncQueryResult asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                    if (asyncResult != null)
                    {
                        asyncResult.IsCompleted = true;
                        asyncResult.Response.StatusCode = Common.StatusCode.BadTimeout;
                        asyncResult.Response.Data = null;
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown, so Stop never fails toward its caller.
                Log.Error("Exception occurred at ChannelBase::Stop " + exc.Message);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Events for updating log console.
        /// </summary>
        public event OnTrafficUpdateDelegate OnTrafficUpdatedEvent;

        /// <summary>
        /// Declared virtual for derived channels; nothing in this class raises it.
        /// </summary>
        public virtual event OnDeviceUpdateDelegate OnDeviceStatusUpdateEvent;

        public virtual event OnDTMExecuteCommandDelegate OnDTMExecuteCommandEvent;
        #endregion

        #region IDisopsable

        protected override void Dispose(bool isDisposable)
        {
            // While devices still hold references, disposal returns at once and skips the base
            // call too, so UnityContainer and ResourceProvider stay set.
            if (_ReferenceCount > 0)
            {
                return;
            }
            if (isDisposable)
            {
                if (_ConnectionProperties != null)
                {
                    // The properties are disposed here, so a caller must not keep using the
                    // dictionary it passed to the constructor.
                    _ConnectionProperties.Dispose();
                    _ConnectionProperties = null;
                }
                // Clear request que
                DisposeRequestQueue();
            }

            base.Dispose(isDisposable);
        }

        public void DisposeRequestQueue()
        {
            try
            {

                // The current request is completed first, then every queued one, so no caller is
                // left waiting on a result that will never finish.
                if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                {
                    AsyncQueryResult asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                    if (asyncResult != null)
                    {
                        asyncResult.IsCompleted = true;
                        asyncResult.Response.StatusCode = Common.StatusCode.BadTimeout;
                        asyncResult.Response.Data = null;
                        this.CurrentRequest = null;
                    }
                }
                lock (_RequestQueueLock)
                {
                    if (_RequestQueue != null)
                    {
                        // Drains the heap through GetNextRequest, which takes the same lock again;
                        // each query that has a result is completed with BadTimeout.
                        while (_RequestQueue.Count > 0)
                        {
                            IChannelQuery query = GetNextRequest();
                            if (query != null && query.AsyncResult != null)
                            {
                                AsyncQueryResult asyncResult = query.AsyncResult as AsyncQueryResult;
                                asyncResult.IsCompleted = true;
                                asyncResult.Response.StatusCode = Common.StatusCode.BadTimeout;
                                asyncResult.Response.Data = null;
                            }
                        }
                        // Once null, AddRequest and Stop skip the queue; the null check above
                        // keeps a second call from draining again.
                        this._RequestQueue = null;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while draining is logged with the thread ID and method name and then
                // swallowed, so Dispose still reaches the base call.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + exc.Message, exc);
            }
        }
        #endregion

    }
}
