namespace SOLRELIO.Network
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using C5;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.RTSACP.XML;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// A unique source of data read from a Communications Channel, File or just Memory.
    /// </summary>
    public partial class DataSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Lock object when getting or setting communication status
        /// </summary>
        private object _CommunicationStatusLock;

        /// <summary>
        /// Status of communication
        /// </summary>
        protected int _CommunicationStatus;

        /// <summary>
        /// Lock object when getting or setting the current request
        /// </summary>
        protected object _CurrentRequestLock;

        /// <summary>
        /// The worker assigns this field without the lock. Stop, CancelRequests and
        /// DisposeRequestQueue read it through the CurrentRequest property.
        /// </summary>
        protected Request _CurrentRequest;

        /// <summary>
        /// Cache of parameter values read from the device
        /// </summary>
        protected CachedParameterCollection _CacheMap;

        protected DataSourceDefinition _DataSourceDefinition;

        /// <summary>
        /// Lock object when getting or setting the Request queue
        /// </summary>
        protected object _RequestQueueLock;

        /// <summary>
        /// Entries are added and removed under _RequestQueueLock. Each entry carries the heap
        /// handle it was added with, so CancelRequests can delete it from the middle of the queue.
        /// </summary>
        protected IPriorityQueue<Prio<Request>> _RequestQueue;

        protected IChannel _Channel;

        protected List<DPITask> _Tasks;

        /// <summary>
        /// Status of communication
        /// </summary>
        public int CommunicationStatus
        {
            get
            {
                lock (this._CommunicationStatusLock)
                {
                    return this._CommunicationStatus;
                }
            }

            set
            {
                lock (this._CommunicationStatusLock)
                {
                    this._CommunicationStatus = value;
                }
            }
        }

        /// <summary>
        /// Currentlyexecuting request
        /// </summary>
        private Request CurrentRequest
        {
            get
            {
                lock (this._CurrentRequestLock)
                {
                    return this._CurrentRequest;
                }
            }

            set
            {
                lock (this._CurrentRequestLock)
                {
                    this._CurrentRequest = value;
                }
            }
        }

        /// <summary>
        /// property bag containing named properties used in connecting to the data source
        /// </summary>
        public NamedProperties ConnectionProperties { get; set; }

        /// <summary>
        /// Reference to the Device Definition, in the Device Registry, that this DataSource is an instance of.
        /// </summary>
        public DeviceDefinition DeviceDefinition { get; set; }

        /// <summary>
        /// Gets or sets the DataSourceDefinition.
        /// </summary>
        /// <value>
        /// The DataSourceDefinition.
        /// </value>
        public DataSourceDefinition DataSourceDefinition { get; set; }

        /// <summary>
        /// FDA object associated with this data source
        /// </summary>
        public IConfiguration DeviceConfiguration { get; set; }

        /// <summary>
        /// Path to device configuration XML e.g. DeviceConfiguration/MC100/MC100_V2.0.XML
        /// </summary>
        public string ConfigurationPath { get; set; }

        /// <summary>
        /// Path to device report template XML e.g. DeviceReports/MC100/MC100_Report.cshtml
        /// </summary>
        public string ReportTemplatePath { get; set; }

        /// <summary>
        /// Device Identity
        /// </summary>
        public DeviceIdentity Identity { get; set; }

        /// <summary>
        /// Delay in ms between successive read operations
        /// </summary>
        public int ReadDelay { get; set; }

        /// <summary>
        /// Delay in ms between successive write operations
        /// </summary>
        public int WriteDelay { get; set; }

        /// <summary>
        /// Delay in ms between successive attempts to retry connecting to Device
        /// </summary>
        public int RetryDelay { get; set; }

        /// <summary>
        /// The worker loop reads this flag on every pass and before every callback. Start sets it
        /// to false; Stop and Dispose set it to true.
        /// </summary>
        public bool IsStopped { get; set; }

        /// <summary>
        /// Event fires when value changes in device
        /// </summary>
        public virtual event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;

        public event OnClientNotificationDelegate ClientNotificationEvent;
        public virtual event OnValueUpdateDelegate ValueUpdatedEvent;
        public virtual event OnTagChangeDelegate TagChangedEvent;
        public event OnClientActiveDelegate ClientActiveEvent;
        public event OnDeviceUpdateDelegate OnDeviceUpdateEvent;
        
        /// <summary>
        /// Queue of requests.
        /// </summary>
        private IPriorityQueue<Prio<Request>> RequestQueue
        {
            // The lock guards only the read of the reference. The queue itself is unguarded, so
            // any caller that adds to it or removes from it must hold _RequestQueueLock around
            // that change.
            get
            {
                lock (this._RequestQueueLock)
                {
                    return this._RequestQueue;
                }
            }

            set
            {
                lock (this._RequestQueueLock)
                {
                    this._RequestQueue = value;
                }
            }
        }

        /// <summary>
        /// DeviceID of client device we are connecting to
        /// </summary>
        public string DeviceID
        {
            get
            {
                // Identity must be set before this is used; with Identity null, both get and set
                // throw a NullReferenceException.
                return Identity.DeviceID;
            }

            set
            {
                Identity.DeviceID = value;
            }
        }

        /// <summary>
        /// Instance of device configuration object as FDADeviceConfiguration
        /// </summary>
        protected FDADeviceConfiguration FDAConfiguration
        {
            get
            {
                // This is null both when DeviceConfiguration is null and when it is some other
                // IConfiguration type.
                return DeviceConfiguration as FDADeviceConfiguration;
            }
        }

        public IChannel Channel
        {
            get
            {
                return this._Channel;
            }

            set
            {
                this._Channel = value;
            }
        }

        /// <summary>
        /// Gets or sets the Tasks, the data source is executing.
        /// </summary>
        /// <value>
        /// The Tasks.
        /// </value>
        public List<DPITask> Tasks
        {
            get
            {
                return this._Tasks;
            }

            set
            {
                this._Tasks = value;
            }
        }

        /// <summary>
        /// Like DeviceID, this reads and writes through Identity, which must not be null.
        /// </summary>
        public int Address
        {
            get
            {
                return Identity.Address;
            }

            set
            {
                Identity.Address = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataSource()
        {
            // The queue is an interval heap, and the worker takes entries with DeleteMin, so the
            // entry that is least by Prio's ordering runs first, not the oldest.
            this._RequestQueue = new IntervalHeap<Prio<Request>>();
            this._RequestQueueLock = new object();
            this._CommunicationStatusLock = new object();
            this._CurrentRequestLock = new object();

            // The worker thread starts here, before RetryDelay, ReadDelay and _Tasks are set, so
            // the queue and all three lock objects above must already exist; the worker reads
            // RequestQueue through its lock straight away.
            this.Start();
            // The defaults are 20 ms for retry and 200 ms for read. WriteDelay is not set here and
            // stays 0.
            this.RetryDelay = 20;
            this.ReadDelay = 200;

            // _Tasks is created only after the worker has started. The worker loop never touches
            // _Tasks.
            this._Tasks = new List<DPITask>();
        }

        /// <summary>
        /// Initializes a new instance of the DataSource class.
        /// </summary>
        /// <param name="connectionProperties">Property bag containing named properties used in connecting to the data source</param>
        public DataSource(NamedProperties connectionProperties)
            : this()
        {
            this.ConnectionProperties = connectionProperties;
            // Only this constructor creates the cache. After the default constructor _CacheMap
            // stays null, GetCacheParameter then returns null, and every cacheable parameter
            // counts as expired.
            this._CacheMap = new CachedParameterCollection();
        }

        /// <summary>
        /// Executes the Request.
        /// </summary>
        /// <param name="readRequest">The read request.</param>
        protected void ExecuteRequest(ReadRequest readRequest)
        {
            // Both collections start null, so if Read throws before assigning them, the catch
            // block below builds them.
            ItemValueResultCollection itemValueResultCollection = null;
            // The diagnostic collection also stays null unless Read assigns it or the catch block
            // creates it.
            DiagnosticInfoCollection diagnosticInfoCollection = null;

            // Good is only a placeholder; it is replaced by Read's result, or by Bad when Read
            // throws.
            StatusCode statusCode = StatusCode.Good;

            try
            {
                // Read is virtual. With only the base versions this returns Bad with empty
                // collections and throws nothing, so the catch below is reached only through an
                // override.
                statusCode = this.Read(readRequest.Context, readRequest.ItemsToRead, out itemValueResultCollection, out diagnosticInfoCollection);
            }
            catch (Exception exp)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name,
                    "Exception occurred while calling read ExecuteRequest function",
                    exp);

                statusCode = StatusCode.Bad;

                // When the device read throws, each named item that has no result yet gets one
                // entry with a fixed failure code and one empty DiagnosticInfo, so the callback
                // sees a result for every requested item. A null item is skipped, and a name that
                // appears twice gets only one entry.
                if (readRequest.ItemsToRead != null)
                {
                    if (itemValueResultCollection == null)
                    {
                        itemValueResultCollection = new ItemValueResultCollection();
                    }

                    if (diagnosticInfoCollection == null)
                    {
                        diagnosticInfoCollection = new DiagnosticInfoCollection();
                    }

                    foreach (Item item in readRequest.ItemsToRead)
                    {
                        if (item != null && !itemValueResultCollection.Contains(item.Name))
                        {
                            itemValueResultCollection.Add(new ItemValueResult(item.Name, 0x80000000u));
                            diagnosticInfoCollection.Add(new DiagnosticInfo());
                        }
                    }
                }
            }

            // Invoke the caller callback
            if (!readRequest.AsyncResult.CancelRequest && !this.IsStopped)
            {
                // A callback that throws is logged and swallowed, so it cannot end the worker loop
                // or stop IsCompleted from being set below.
                try
                {
                    // If Read threw while ItemsToRead was null, both collections are still null at
                    // this point and go into the response as null.
                    ReadResponse response = new ReadResponse(statusCode, itemValueResultCollection, diagnosticInfoCollection);
                    readRequest.Callback(response);
                }
                catch (Exception exp)
                {
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                        "Exception occurred in read request callback ",
                        exp);
                }
            }

            // Completion is flagged only after the callback returns, so a caller polling
            // IsCompleted sees the callback's effects.
            readRequest.AsyncResult.IsCompleted = true;
        }

        /// <summary>
        /// Executes the Request.
        /// </summary>
        /// <param name="writeRequest">The write request.</param>
        protected void ExecuteRequest(WriteRequest writeRequest)
        {
            // The result collection starts null and is filled either by Write or by the catch
            // block below.
            ItemResultCollection itemValueResultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;

            // Good is replaced by Write's result, or by Bad in the catch block.
            StatusCode statusCode = StatusCode.Good;

            try
            {
                // Write is virtual. Any exception from the override is caught below and turned
                // into per-item failure results.
                statusCode = this.Write(writeRequest.Context, writeRequest.ItemsToWrite, out itemValueResultCollection, out diagnosticInfoCollection);
            }
            catch (Exception exp)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name,
                    "Exception occurred while calling write ExecuteRequest function",
                    exp);

                statusCode = StatusCode.Bad;

                // Mirrors the read path: on an exception, each named value gets one failure result
                // with a fixed code and one empty DiagnosticInfo. Nulls and repeated names are
                // skipped.
                if (writeRequest.ItemsToWrite != null)
                {
                    if (itemValueResultCollection == null)
                    {
                        itemValueResultCollection = new ItemResultCollection();
                    }

                    if (diagnosticInfoCollection == null)
                    {
                        diagnosticInfoCollection = new DiagnosticInfoCollection();
                    }

                    foreach (ItemValue itemValue in writeRequest.ItemsToWrite)
                    {
                        if (itemValue != null && !itemValueResultCollection.Contains(itemValue.Name))
                        {
                            itemValueResultCollection.Add(new ItemResult(new Item(itemValue.Name), 0x80000000u));
                            diagnosticInfoCollection.Add(new DiagnosticInfo());
                        }
                    }
                }
            }

            // Invoke the caller callback
            if (!writeRequest.AsyncResult.CancelRequest && !this.IsStopped)
            {
                try
                {
                    // As on the read path, a throwing callback is logged and does not prevent the
                    // completion flag below.
                    WriteResponse response = new WriteResponse(statusCode, itemValueResultCollection, diagnosticInfoCollection);
                    writeRequest.Callback(response);
                }
                catch (Exception exp)
                {
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                        "Exception occurred in write request callback",
                        exp);
                }
            }

            // As on the read path, the request is marked complete only after the callback has
            // returned.
            writeRequest.AsyncResult.IsCompleted = true;
        }

        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic information collection.</param>
        /// <returns></returns>
        public virtual StatusCode Write( OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection )
        {
            // The initial Good is always overwritten by the status from the ref overload.
            StatusCode overAllStatus = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();

            // itemsToWrite must not be null, because Count is read before anything else. The
            // arrays are sized one slot per item, and the ref overload fills them.
            ItemResult[] itemValueResultArray = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[itemsToWrite.Count];

            overAllStatus = this.Write( context, itemsToWrite, ref itemValueResultArray, ref diagnosticInfoArray );

            // Null slots are dropped, so the returned collections can be shorter than itemsToWrite
            // and need not line up with it by index.
            foreach (ItemResult itemValueResult in itemValueResultArray)
            {
                if (itemValueResult != null)
                {
                    resultCollection.Add( itemValueResult );
                }
            }

            foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
            {
                if (diagnosticResult != null)
                {
                    diagnosticInfoCollection.Add( diagnosticResult );
                }
            }

            return overAllStatus;
        }

        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic information collection.</param>
        /// <param name="addressToWrite">The address to write.</param>
        /// <returns></returns>
        public virtual StatusCode Write( OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection, int addressToWrite )
        {
            // As above, the initial Good is always replaced by the result of the addressed ref
            // overload.
            StatusCode overAllStatus = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();

            // Same as the overload above, but the address is passed on to the ref overload.
            // itemsToWrite must not be null.
            ItemResult[] itemValueResultArray = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[itemsToWrite.Count];

            overAllStatus = this.Write( context, itemsToWrite, ref itemValueResultArray, ref diagnosticInfoArray, addressToWrite );

            foreach (ItemResult itemValueResult in itemValueResultArray)
            {
                if (itemValueResult != null)
                {
                    resultCollection.Add( itemValueResult );
                }
            }

            foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
            {
                if (diagnosticResult != null)
                {
                    diagnosticInfoCollection.Add( diagnosticResult );
                }
            }

            return overAllStatus;
        }

        /// <summary>
        /// Loads FDA configuration data.
        /// </summary>
        protected void LoadFDAConfiguration()
        {
            // With no identity there is nothing to look up; DeviceDefinition and
            // DeviceConfiguration are then left as they were.
            if (Identity == null)
            {
                return;
            }

            // These two type codes are looked up by type code and device code; every other device
            // is looked up by its full identity.
            if (Identity.DeviceTypeCode.Equals( 0x7e ) || Identity.DeviceTypeCode.Equals( 0x7f ))
            {
                DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition( Identity.DeviceTypeCode, Identity.DeviceCode );
            }
            else
            {
                DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition( Identity );
            }

            // A fresh configuration object is always assigned, but it is loaded only when a
            // definition was found; otherwise it stays empty.
            DeviceConfiguration = new FDADeviceConfiguration();
            if (DeviceDefinition != null)
            {
                // ClientDeviceDefinition is not null-checked, so a definition without one throws
                // here and the rest of the loading is skipped.
                DeviceConfiguration.Load( DeviceDefinition.ClientDeviceDefinition.ConfigurationPath );

                // Register mapping applies only to the RTS model, only when the definition has a
                // mapping entry, and only when the connection supplies USER_LEVEL.
                if (Identity != null && Identity.DeviceModel.Equals( "RTS" ) && DeviceDefinition.DeviceRegistryMappingDefinition != null && ConnectionProperties != null &&
                    ConnectionProperties.ContainsKey( "USER_LEVEL" ))
                {
                    // The paths are joined by plain string concatenation, so the mapping's
                    // ConfigurationPath must start with a directory separator. For example,
                    // "C:\App" + "\Maps" gives "C:\App\Maps".
                    string FullPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) + DeviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath;
                    // Unless the Modbus branch below renames it, the mapping's own file name is
                    // used unchanged.
                    string RegisterMappingFileName = DeviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingFileName;
                    // For Modbus RTS connections with PORT and DEVICETAG, the mapping file is kept
                    // per connection. For example, PORT "COM3", DEVICETAG "TT101" and file
                    // "Map.xml" give "COM3_TT101_Map.xml".
                    if (Identity.DeviceModel.Equals( "RTS" ) && Identity.ProtocolType.Equals( "Modbus" ) && ConnectionProperties.ContainsKey( "PORT" ) &&
                        ConnectionProperties.ContainsKey( "DEVICETAG" ))
                    {
                        RegisterMappingFileName = ConnectionProperties["PORT"] + "_" + ConnectionProperties["DEVICETAG"] + "_" + DeviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingFileName;
                    }

                    XML_Operation xml_op = new XML_Operation();
                    // The mapping may come back null. That is allowed and is checked before the
                    // attributes are changed.
                    RegisterMapping registerMapping = xml_op.LoadDataFromXML( FullPath, RegisterMappingFileName, DeviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingSchemaFileName );
                    // USER_LEVEL must parse as an integer, or int.Parse throws a FormatException
                    // out of this method. The level is set before FindAllFDAElements and the
                    // attribute changes run, so those steps see it.
                    ModifyFDAxml.CurrentUserLevel = int.Parse( ConnectionProperties["USER_LEVEL"] );

                    Log.Info( MethodBase.GetCurrentMethod().DeclaringType.Name + ". Your preferred user level is: '" + ModifyFDAxml.CurrentUserLevel.ToString() + "'" );
                    // The cast always succeeds here, because DeviceConfiguration was just assigned
                    // a new FDADeviceConfiguration above.
                    ModifyFDAxml.FindAllFDAElements( DeviceConfiguration as FDADeviceConfiguration );

                    // Attributes are changed only when the mapping loaded and has at least one
                    // parameter; an empty mapping leaves the configuration as loaded.
                    if (registerMapping != null && registerMapping.Parameters != null && registerMapping.Parameters.Length > 0)
                    {
                        // This runs after FindAllFDAElements and after CurrentUserLevel is set,
                        // because both prepare the state it uses.
                        ModifyFDAxml.ModifyFDAVariableAttribute( registerMapping.Parameters );
                    }
                }
            }
        }

        /// <summary>
        /// Get the status of communication
        /// </summary>
        /// <returns>returns the status of communication</returns>
        public virtual int GetCommunicationStatus()
        {
            // This reads the field directly, without taking _CommunicationStatusLock, unlike the
            // CommunicationStatus property.
            return this._CommunicationStatus;
        }

        /// <summary>
        /// Set the status of communication
        /// </summary>
        /// <param name="status">The status of the communication.</param>
        public virtual void SetCommunicationStatus( int status )
        {
            // The compare and the set each take the lock separately, so the pair is not atomic.
            if (CommunicationStatus != status)
            {
                CommunicationStatus = status;
            }
        }

        /// <summary>
        /// Initializes the data source to communicate with the device described by the DeviceDefinition object.
        /// </summary>
        /// <param name="definition">Device definition</param>
        public virtual void Initialize( DeviceDefinition definition )
        {
            // Only stores the definition; no configuration is loaded here.
            this.DeviceDefinition = definition;
        }

        /// <summary>
        /// Initialize connection.
        /// </summary>
        /// <returns>diagnostic message specifying wheter the connection initialization succedded,if not then specifies the cause</returns>
        public virtual DiagnosticInfo Initialize()
        {
            // The base version does no connection work and returns null; derived sources supply
            // the diagnostic.
            return null;
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        public virtual void InitializeData()
        {
        }

        /// <summary>
        /// Set connection properties
        /// </summary>
        /// <param name="properties">connection properties</param>
        public virtual void SetConnectionParameters( NamedProperties properties )
        {
            // Only the bag is stored here. LoadFDAConfiguration reads USER_LEVEL, PORT and
            // DEVICETAG from it whenever it runs.
            this.ConnectionProperties = properties;
        }

        /// <summary>
        /// Start communications.
        /// </summary>
        public void Start()
        {
            Log.Info( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Starting SOLRELIO.Network.AsyncReadWrite thread" );

            // Each call creates and starts a new worker thread. The GUID in the name keeps the
            // thread names of several sources or restarts distinct.
            this.IsStopped = false;

            // Start the thread that will service read write request
            Thread thread = new Thread( this.AsyncReadWrite );
            thread.Name = "ReadWriteThread:" + System.Guid.NewGuid().ToString();
            // As a background thread, the worker does not keep the process alive when the
            // application exits, even if Stop is never called.
            thread.IsBackground = true;
            thread.Start();

            Log.Info( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Started SOLRELIO.Network.AsyncReadWrite thread" );

            // The channel is started after the worker, and only if one is already assigned. During
            // construction it is still null here.
            if (this._Channel != null)
            {
                // Starting the channel after the worker means requests queued on this source can
                // already be picked up once the channel starts.
                this._Channel.Start();
            }
        }

        /// <summary>
        /// Stop communications
        /// </summary>
        public void Stop()
        {
            // Setting the flag first ends the worker loop and suppresses callbacks for any request
            // that finishes after this point.
            this.IsStopped = true;

            // The running request is only flagged; the device call in progress is not interrupted.
            if (this.CurrentRequest != null)
            {
                // Both flags are set on the running request, but the device call it is in keeps
                // going until it returns.
                DeviceReadWriteAsyncResult iAsyncResult = CurrentRequest.AsyncResult;
                if (iAsyncResult != null)
                {
                    iAsyncResult.IsCompleted = true;
                    iAsyncResult.CancelRequest = true;
                }
            }

            // RequestQueue becomes null only in Dispose. Returning here after Dispose also skips
            // the channel stop below.
            if (null == this.RequestQueue)
            {
                return;
            }

            // Queued requests are removed and flagged as completed and cancelled, with no
            // callback, so callers waiting on them are released.
            while (this.RequestQueue.Count > 0)
            {
                Prio<Request> req = null;
                lock (this._RequestQueueLock)
                {
                    if (this.RequestQueue.Count > 0)
                    {
                        // DeleteMin takes the entry that is least by Prio's ordering, the same
                        // entry the worker would take next.
                        req = this.RequestQueue.DeleteMin();
                    }
                }

                // Entries with no request are discarded without any further action.
                if (req != null && req.data != null)
                {
                    DeviceReadWriteAsyncResult iAsyncResult = req.data.AsyncResult;
                    if (iAsyncResult != null)
                    {
                        iAsyncResult.IsCompleted = true;
                        iAsyncResult.CancelRequest = true;
                    }
                }
            }

            // The channel is stopped last, after no more requests can be taken.
            if (this._Channel != null)
            {
                // The channel is stopped only if one is assigned. A data source without a channel
                // stops just its own worker.
                this._Channel.Stop();
            }
        }

        /// <summary>
        /// Waits for a read or write request and executes the request by calling the appropriate 
        /// device dependent function to perform the read or write.
        /// </summary>
        private void AsyncReadWrite()
        {
            Log.Info( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Start in AsyncReadWrite()" );

            // Polling loop: it sleeps 5 ms after each pass, whether or not a request was found, so
            // one pass handles at most one request. It ends only when IsStopped becomes true, from
            // Stop or Dispose.
            while (!this.IsStopped)
            {
                try
                {
                    // This first test is done without the lock to keep idle passes cheap. It is
                    // repeated inside the lock because another thread may empty or drop the queue
                    // between the two tests.
                    if (this.RequestQueue != null && this.RequestQueue.Count > 0)
                    {
                        Prio<Request> request = null;
                        lock (this._RequestQueueLock)
                        {
                            if (this.RequestQueue != null && this.RequestQueue.Count > 0)
                            {
                                request = this.RequestQueue.DeleteMin();
                            }
                        }

                        // The continue runs the finally block too, so a skipped entry still costs
                        // one 5 ms sleep before the next pass.
                        if (request == null || request.data == null)
                        {
                            continue;
                        }

                        // The field is set directly rather than through CurrentRequest, so this
                        // write does not take _CurrentRequestLock.
                        this._CurrentRequest = request.data;

                        // request.data was already checked for null, so only a missing AsyncResult
                        // can make this true. Such a request is dropped without anything being
                        // marked complete.
                        if (this._CurrentRequest == null || this._CurrentRequest.AsyncResult == null)
                        {
                            continue;
                        }

                        // A cancelled request is marked complete without running and without a
                        // callback, so a caller that cancelled gets no response at all.
                        if (_CurrentRequest.AsyncResult.CancelRequest)
                        {
                            Log.Debug( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Request cancelled by caller" );

                            this._CurrentRequest.AsyncResult.IsCompleted = true;
                            continue;
                        }
                        else if ((this._CurrentRequest is ReadRequest) && !this.IsStopped)
                        {
                            // IsStopped is checked again here because Stop can run between the
                            // dequeue and this point. A request skipped this way gets no callback
                            // and is only marked complete below.
                            this.ExecuteRequest( this._CurrentRequest as ReadRequest );
                        }
                        else if ((this._CurrentRequest is WriteRequest) && !this.IsStopped)
                        {
                            this.ExecuteRequest( this._CurrentRequest as WriteRequest );
                        }

                        // ExecuteRequest has already set IsCompleted; this repeats it for a
                        // request that matched neither ReadRequest nor WriteRequest, or that was
                        // skipped because IsStopped became true after dequeue.
                        if (this._CurrentRequest != null && this._CurrentRequest.AsyncResult != null)
                        {
                            CurrentRequest.AsyncResult.IsCompleted = true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                        "Error while processing async read/write data ",
                        exp);

                    // On an exception the request is still marked complete, so a caller waiting on
                    // IsCompleted does not wait forever. The loop then carries on with the next
                    // request.
                    if (this._CurrentRequest != null && this._CurrentRequest.AsyncResult != null)
                    {
                        this._CurrentRequest.AsyncResult.IsCompleted = true;
                    }
                }
                finally
                {
                    // Because each pass takes at most one request and then sleeps at least 5 ms,
                    // the worker handles no more than 1000 / 5 = 200 requests a second, before
                    // counting the time each device call takes.
                    Thread.Sleep( 5 );
                }
            }

            Log.Info( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "End in AsyncReadWrite()" );
        }
                
        /// <summary>
        /// Returns the items whose value can be served from the cache: defined in the variable
        /// section, cacheable, and not expired. Together with GetNonCachedParameters this splits
        /// the input, with each non-null item in exactly one of the two results; null items are in
        /// neither.
        /// </summary>
        protected ItemCollection GetCachedParameters( ItemCollection itemsToRead )
        {
            ItemCollection cachedItems = new ItemCollection();

            if (itemsToRead == null)
            {
                return cachedItems;
            }

            foreach (Item item in itemsToRead)
            {
                if (item == null)
                {
                    continue;
                }

                // GetVariableDefinition throws through Guard when an item has a null or empty
                // name.
                VariableDefinition variableDefinition = this.GetVariableDefinition( item.Name );

                if (variableDefinition == null)
                {
                    continue;
                }

                // Check if the variable is cacheable
                if (!variableDefinition.IsCacheable)
                {
                    continue;
                }

                // The variable is cacheable. Check if the cached copy is expired
                bool isExpired = this.IsCachedParameterExpired( item.Name );

                if (isExpired)
                {
                    continue;
                }
                else
                {
                    // This item is cached copy. It does not need refetching from I/O.
                    cachedItems.Add( item );
                }
            }

            return cachedItems;
        }

        /// <summary>
        /// Resolves a name against the "variableSection" of the FDA configuration. It returns null
        /// when there is no FDA configuration, no such section, no element with that name, or an
        /// element of another type.
        /// </summary>
        protected VariableDefinition GetVariableDefinition( string name )
        {
            // Check argument
            Guard.StringNotNullOrEmpty( name, "name" );

            // Without an FDA configuration, every name resolves to null, so every item is treated
            // as not cached.
            if (this.FDAConfiguration == null)
            {
                Log.Error( "DeviceBase :: GetVariableDefinition : Failed to get variable definition, FDADeviceConfiguration is null" );
                return null;
            }

            Section section = this.FDAConfiguration.GetSection( "variableSection" );
            if (section == null)
            {
                return null;
            }

            IConfigurationElement configElement = section.GetElement( name );

            // Elements of any other type in the section are treated as undefined.
            if (configElement == null || (!(configElement is VariableDefinition)))
            {
                return null;
            }

            return configElement as VariableDefinition;
        }

        /// <summary>
        /// Helper function that returns True when the cached copy of a parameter 
        /// is expired and the parameter needs refetching from I/O
        /// otherwise returns false
        /// </summary>
        /// <param name="parameterName">Parameter name</param>
        /// <returns>True</returns>
        private bool IsCachedParameterExpired( string parameterName )
        {
            // A parameter with no cache entry counts as expired, so it is always read from the
            // device.
            bool expired = true;
            ICachedParameter cachedParameter = this.GetCacheParameter( parameterName );

            if (cachedParameter != null)
            {
                expired = cachedParameter.IsExpired;
            }

            return expired;
        }

        /// <summary>
        /// Returns the cache entry for a name, or null when there is no cache or no entry for that
        /// name.
        /// </summary>
        private ICachedParameter GetCacheParameter( string parameterName )
        {
            ICachedParameter retVal = null;

            if (this._CacheMap == null)
            {
                return retVal;
            }

            if (!this._CacheMap.Contains( parameterName ))
            {
                return retVal;
            }

            // Contains is tested first, so the indexer is used only for a name that is present.
            retVal = this._CacheMap[parameterName];

            return retVal;
        }

        /// <summary>
        /// Helper function that returns cached value for a specified parameter
        /// </summary>
        /// <param name="parameterName">Parameter Name</param>
        /// <returns>Cached Value</returns>
        protected object GetCachedParameterData( string parameterName )
        {
            // Returns null both when the parameter is not cached and when the cached value is
            // itself null.
            object retVal = null;

            ICachedParameter cachedParameter = this.GetCacheParameter( parameterName );

            if (cachedParameter != null)
            {
                retVal = cachedParameter.Value;
            }

            return retVal;
        }

        /// <summary>
        /// The complement of GetCachedParameters: items with no definition, with a non-cacheable
        /// definition, or with an expired or absent cache entry go to the device.
        /// </summary>
        protected ItemCollection GetNonCachedParameters( ItemCollection itemsToRead )
        {
            ItemCollection nonCachedItems = new ItemCollection();

            if (itemsToRead == null)
            {
                return nonCachedItems;
            }

            foreach (Item item in itemsToRead)
            {
                if (item == null)
                {
                    continue;
                }

                VariableDefinition variableDefinition = this.GetVariableDefinition( item.Name );

                if (variableDefinition == null)
                {
                    nonCachedItems.Add( item );
                    continue;
                }

                // Check if the variable is cacheable
                if (!variableDefinition.IsCacheable)
                {
                    nonCachedItems.Add( item );
                    continue;
                }

                // The variable is cacheable. Check if the cached copy is expired
                bool isExpired = this.IsCachedParameterExpired( item.Name );

                // A cacheable item with a live cache entry is not added here; GetCachedParameters
                // returns it instead, so the two results never overlap.
                if (isExpired)
                {
                    nonCachedItems.Add( item );
                    continue;
                }
            }

            return nonCachedItems;
        }

        /// <summary>
        /// Helper function that sets cached parameter value for a specified parameter
        /// </summary>
        /// <param name="parameterName">Paratmer name</param>
        /// <param name="value">value</param>
        protected void SetCachedParameterData( string parameterName, object value )
        {
            // An entry is created only for a defined, cacheable variable. Other names are ignored,
            // so they never appear in the cache.
            ICachedParameter cachedParameter = this.GetCacheParameter( parameterName );

            // An existing entry is updated even if its variable has since stopped being cacheable;
            // the definition is checked only when a new entry is created.
            if (cachedParameter == null)
            {
                VariableDefinition variableDefinition = this.GetVariableDefinition( parameterName );

                if (variableDefinition == null || (!variableDefinition.IsCacheable))
                {
                    return;
                }

                // Only the NamedProperties constructor creates _CacheMap; without it nothing is
                // stored.
                if (this._CacheMap == null)
                {
                    return;
                }

                // The new entry is built from the variable definition, and its value is set by the
                // Update call below.
                cachedParameter = new CachedParameter( variableDefinition );
                this._CacheMap.Add( cachedParameter );
            }

            // Update runs for both new and existing entries, so a new entry always holds the value
            // just given.
            cachedParameter.Update( value );
        }
        
        /// <summary>
        /// Gets List of parameters to upload from Client device
        /// Sorts the Parameters chronologically using ChangeID from FDA
        /// Helpful for FD100 to Optimize Upload Time and Data
        /// </summary>
        /// <returns>List of parameters to download in defined order</returns>
        public List<List<string>> GetUploadItemsInChronologicalOrder()
        {
            // Returns an empty list rather than null on every failure path, so callers can iterate
            // the result without a check.
            List<List<string>> uploadChronoItems = new List<List<string>>();            
            if (DeviceConfiguration == null)
            {
                Log.Error("DataSource::GetDownloadItemsInChronologicalOrder. Unable to get upload parameters. FDAConfiguartion object is null");
                return uploadChronoItems;
            }
            // Get List of variables to DownLoad/Upload from Device
            ItemCollection uploadVariables = (DeviceConfiguration as FDADeviceConfiguration).GetUploadItemCollection();

            if (uploadVariables == null)
            {
                Log.Error("DataSource::GetUploadItemsInChronologicalOrder:No upload parameters are defined");
                return uploadChronoItems;
            }
            // Arrange parameters by Access Type(Read or Write)
            Dictionary<string, List<string>> groupChronoUploadItems = this.GroupVariablesByCommand(uploadVariables, CommandType.Read);

            // The group order is the dictionary's enumeration order.
            if (groupChronoUploadItems != null && groupChronoUploadItems.Values != null && groupChronoUploadItems.Values.Count > 0)
            {
                // Each inner list is one group, taken from the dictionary's values. With the base
                // GroupVariablesByCommand the dictionary is always empty, so this branch is never
                // taken.
                uploadChronoItems = groupChronoUploadItems.Values.ToList();
            }
            else
            {
                // The list returned on this path is still the empty one created at the start; no
                // ungrouped items are added to it.
                Log.Info("DataSource::GetUploadItemsInChronologicalOrder: Failed to group the Items to upload. Returning items without grouping.");
            }

            return uploadChronoItems;
        }

        /// <summary>
        /// Gets List of parameters to Download from Client device
        /// Sorts the Parameters chronologically using Chaneg ID from FDA
        /// Helpful for FD100 to Optimize Upload Time and Data
        /// </summary>
        /// <returns>List of parameters to download in defined order</returns>
        public List<List<string>> GetDownloadItemsInChronologicalOrder()
        {
            List<List<string>> downloadChronoItems = new List<List<string>>();
            if (DeviceConfiguration == null)
            {
                Log.Error("DataSource::GetDownloadItemsInChronologicalOrder. Unable to get upload parameters. FDAConfiguartion object is null");
                return downloadChronoItems;
            }
            // Get List of variables to DownLoad/Upload from Device
            ItemCollection downloadVariables = (DeviceConfiguration as FDADeviceConfiguration).GetDownloadItemCollection();

            // Unlike the upload path, an empty download collection also returns early.
            if (downloadVariables == null || downloadVariables.Count <= 0)
            {
                Log.Error("DataSource::GetDownloadItemsInChronologicalOrder:No upload parameters are defined");
                return downloadChronoItems;
            }
            // Arrange parameters by Access Type(Read is used for Download in current FDA) 
            Dictionary<string, List<string>> groupChronoDownloadItems = this.GroupVariablesByCommand(downloadVariables, CommandType.Write);

            if (groupChronoDownloadItems != null && groupChronoDownloadItems.Values != null && groupChronoDownloadItems.Values.Count > 0)
            {
                // Each inner list is one write group. As with upload, the base grouping returns an
                // empty dictionary and leads to the else branch.
                downloadChronoItems = groupChronoDownloadItems.Values.ToList();
            }
            else
            {
                Log.Info("DataSource::GetDownloadItemsInChronologicalOrder: Failed to group the Items to download. Returning items without grouping.");
            }

            return downloadChronoItems;
        }

        /// <summary>
        /// Groups the Variables by command type (Read/Write) and orders the parameters in the same way as in FDA
        /// </summary> 
        /// <param name="itemCollection">collection of items to upload</param>
        /// <param name="cmdType">Command Type Read/Write</param>
        /// <returns>returns List of Parameters Grouped by ChangeID values</returns>
        public virtual Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection itemCollection, CommandType cmdType)
        {
            // The base version groups nothing; derived sources supply the ordering by ChangeID.
            return new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Execute the task specified by the filter
        /// </summary>
        /// <param name="query">Query object</param>
        /// <returns>The completion status</returns>
        public virtual IAsyncResult ExecuteCommand(ChannelQuery query)
        {
            // The base version runs nothing and returns null instead of an IAsyncResult, so
            // callers of the base must allow for null.
            return null;
        }

        /// <summary>
        /// This function closed the piped DataSource.  The child device should call this on the parent source when device closes.
        /// </summary>
        public virtual void Disconnect()
        {
            // Stop runs first, so queued requests are released and the worker ends before the
            // channel lets go of this source.
            this.Stop();

            // The log line needs Identity, but the channel release below does not.
            if (Identity != null)
            {
                Log.Info( "Disconnecting data source for DeviceID " + Identity.DeviceID );
            }

            // Stop has already stopped the channel at this point, so ReleaseChannel is called on a
            // stopped channel.
            if (_Channel != null)
            {
                _Channel.ReleaseChannel( this );
            }
        }

        #region Read functions

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemsToRead">ItemCollection of items to read.</param>
        /// <param name="itemValueResultCollection">ItemValueResultCollection containing results from read request.</param>
        /// <param name="diagnosticInfoCollection">Diagnostics info.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, ObjectItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The collections are always non-null on return, even when the array overload returns
            // null arrays, as the base one does.
            StatusCode overallStatus = StatusCode.Bad;

            ItemValueResult[] itemValueResultArray = null;
            DiagnosticInfo[] diagnosticInfoArray = null;

            // The array overload is virtual, and its result arrays may be null or contain null
            // slots; both are handled below.
            overallStatus = this.Read(context, itemsToRead, out itemValueResultArray, out diagnosticInfoArray);

            // The collection is created whatever status came back, so a Bad status still arrives
            // with a non-null, possibly empty collection.
            itemValueResultCollection = new ItemValueResultCollection();
            if (itemValueResultArray != null)
            {
                foreach (ItemValueResult itemValueResult in itemValueResultArray)
                {
                    if (itemValueResult != null)
                    {
                        itemValueResultCollection.Add(itemValueResult);
                    }
                }
            }

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            if (diagnosticInfoArray != null)
            {
                foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
                {
                    if (diagnosticResult != null)
                    {
                        diagnosticInfoCollection.Add(diagnosticResult);
                    }
                }
            }

            return overallStatus;
        }

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemsToRead">ItemCollection of items to read.</param>
        /// <param name="itemValueResultCollection">ItemValueResultCollection containing results from read request.</param>
        /// <param name="diagnosticInfoCollection">Diagnostics info.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection itemValueResultCollection, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The same as the ObjectItemCollection wrapper: null slots are dropped, and the out
            // collections are never null.
            StatusCode overallStatus = StatusCode.Bad;

            ItemValueResult[] itemValueResultArray = null;
            DiagnosticInfo[] diagnosticInfoArray = null;

            // With only the base array overload, this returns Bad and two empty collections.
            overallStatus = this.Read(context, itemsToRead, out itemValueResultArray, out diagnosticInfoArray);

            itemValueResultCollection = new ItemValueResultCollection();
            if (itemValueResultArray != null)
            {
                foreach (ItemValueResult itemValueResult in itemValueResultArray)
                {
                    if (itemValueResult != null)
                    {
                        itemValueResultCollection.Add(itemValueResult);
                    }
                }
            }

            diagnosticInfoCollection = new SOLRELIO.Common.DiagnosticInfoCollection();
            if (diagnosticInfoArray != null)
            {
                foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
                {
                    if (diagnosticResult != null)
                    {
                        diagnosticInfoCollection.Add(diagnosticResult);
                    }
                }
            }

            return overallStatus;
        }

        /// <summary>
        /// Reads asynchronously.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemsToRead">Item collection of items to read.</param>
        /// <param name="deviceReadcallback">Delegate to use as a callback.</param>
        /// <returns>IAsyncResult indicating the read operation was submitted.</returns>
        public virtual IAsyncResult ReadAsync( OperationContext context, ItemCollection itemsToRead,  DeviceReadCallback deviceReadcallback )
        {
            DeviceReadWriteAsyncResult result = new DeviceReadWriteAsyncResult();
            ReadRequest request = new ReadRequest();
            request.Context = context;
            request.ItemsToRead = itemsToRead;
            request.Callback = deviceReadcallback;
            request.AsyncResult = result;

            // An empty or null item list completes synchronously, is never queued, and never calls
            // the callback.
            if (itemsToRead == null || itemsToRead.Count() == 0)
            {
                // A request that completed synchronously was never queued, so it has no heap
                // handle, and CancelRequests never finds it.
                result.IsCompleted = true;
                result.CompletedSynchronously = true;
                return result;
            }

            // The heap fills in the handle through the ref argument of Add.
            IPriorityQueueHandle<Prio<Request>> handle = null;

            // context must not be null, because its Priority sets the place in the queue.
            Prio<Request> req = new Prio<Request>( request, request.Context.Priority );

            // The heap handle is kept on the entry so CancelRequests can delete that entry from
            // the queue later.
            lock (this._RequestQueueLock)
            {
                // req.Handle is stored only when Add reports success. CancelRequests passes this
                // handle to Delete.
                if (this.RequestQueue.Add( ref handle, req ))
                {
                    req.Handle = handle;
                }
            }

            // The returned object is the one the worker marks complete. The caller can poll
            // IsCompleted on it or pass it to CancelRequest.
            return result;
        }
                
        /// <summary>
        /// Reads the specified item to read.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToRead">The item to read.</param>
        /// <param name="values">The result value.</param>
        /// <param name="diagnosticInfos">The diagnostic info.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Read( OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos )
        {
            // The base version reads nothing and returns Bad with null arrays; device sources
            // override it.
            values = null;
            diagnosticInfos = null;
            return StatusCode.Bad;
        }

        /// <summary>
        /// Reads the specified object item to read.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="objectItemsToRead">The object item to read.</param>
        /// <param name="values">The result values.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Read( OperationContext context, ObjectItemCollection objectItemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos )
        {
            values = null;
            diagnosticInfos = null;
            return StatusCode.Bad;
        }


        #region Synchronous Read Specialized Overloads

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemToRead">Item to read.</param>
        /// <param name="resultValue">Item value result to store read value.</param>
        /// <param name="diagnosticInfo">Diagnostic info.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, Item itemToRead,
            out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode overallStatus = StatusCode.Bad;
            resultValue = null;
            diagnosticInfo = null;

            ItemValueResultCollection resultValueCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            // itemToRead is wrapped in a one-item collection, even when it is null.
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);

            overallStatus = this.Read(context, itemsToRead, out resultValueCollection, out diagnosticInfoCollection);

            if (resultValueCollection != null && resultValueCollection.Count >= 1)
            {
                // Only the first result is kept, even if the device returned more than one.
                resultValue = resultValueCollection.FirstOrDefault();
            }

            if (diagnosticInfoCollection != null && diagnosticInfoCollection.Count >= 1)
            {
                diagnosticInfo = diagnosticInfoCollection.FirstOrDefault();
            }

            // diagnosticInfo is never null on return; when the device gave none, it is built from
            // the overall status.
            if (diagnosticInfo == null)
            {
                // The diagnostic built here carries the overall status, so callers can always read
                // a status from it.
                diagnosticInfo = new DiagnosticInfo(overallStatus);
            }

            return overallStatus;
        }
       
        /// <summary>
        /// Reads asynchronously.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemToRead">Item to read.</param>
        /// <param name="deviceReadcallback">Delegate to use as a callback.</param>
        /// <returns>IAsyncResult indicating the read operation was submitted.</returns>
        public virtual IAsyncResult ReadAsync(OperationContext context, Item itemToRead, DeviceReadCallback deviceReadcallback)
        {
            // The single item goes through the collection overload, so queuing, ordering,
            // cancellation and the callback work the same as for a list of one.
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);
            return ReadAsync(context, itemsToRead, deviceReadcallback);
        }

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemToRead">Item to read.</param>
        /// <param name="resultValue">Item value result to store read value.</param>
        /// <param name="diagnosticInfo">Diagnostic info.</param>
        /// <param name="addressToRead">To parse Register Address from ExecuteCommand.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, Item itemToRead,
            out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo, int addressToRead)
        {
            StatusCode overallStatus = StatusCode.Bad;
            resultValue = null;
            diagnosticInfo = null;

            ItemValueResultCollection resultValueCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);

            // The same as the single-item read, but it routes through the addressed overload.
            overallStatus = this.Read(context, itemsToRead, out resultValueCollection, out diagnosticInfoCollection, addressToRead);

            if (resultValueCollection != null && resultValueCollection.Count >= 1)
            {
                resultValue = resultValueCollection.FirstOrDefault();
            }

            if (diagnosticInfoCollection != null && diagnosticInfoCollection.Count >= 1)
            {
                diagnosticInfo = diagnosticInfoCollection.FirstOrDefault();
            }

            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo(overallStatus);
            }

            return overallStatus;
        }

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client OperationContext.</param>
        /// <param name="itemsToRead">ItemCollection of items to read.</param>
        /// <param name="values">Item value result to store read value.</param>
        /// <param name="diagnosticInfos">Diagnostic info.</param>
        /// <param name="addressToRead">To parse Register Address from ExecuteCommand.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResult[] values, out SOLRELIO.Common.DiagnosticInfo[] diagnosticInfos, int addressToRead)
        {
            // The base addressed read returns Bad and null arrays.
            values = null;
            diagnosticInfos = null;
            return StatusCode.Bad;
        }

        /// <summary>
        /// Reads values.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemsToRead">ItemCollection of items to read.</param>
        /// <param name="itemValueResultCollection">ItemValueResultCollection containing results from read request.</param>
        /// <param name="diagnosticInfoCollection">Diagnostics info.</param>
        /// <param name="addressToRead">To parse Register Address from ExecuteCommand.</param>
        /// <returns>True if the operation was completed, False otherwise.</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection, int addressToRead)
        {
            StatusCode overallStatus = StatusCode.Bad;

            ItemValueResult[] itemValueResultArray = null;
            DiagnosticInfo[] diagnosticInfoArray = null;

            // The addressed array overload returns Bad and null arrays in the base version, which
            // gives empty collections here.
            overallStatus = this.Read(context, itemsToRead, out itemValueResultArray, out diagnosticInfoArray, addressToRead);

            itemValueResultCollection = new ItemValueResultCollection();
            if (itemValueResultArray != null)
            {
                foreach (ItemValueResult itemValueResult in itemValueResultArray)
                {
                    if (itemValueResult != null)
                    {
                        itemValueResultCollection.Add(itemValueResult);
                    }
                }
            }

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            if (diagnosticInfoArray != null)
            {
                foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
                {
                    if (diagnosticResult != null)
                    {
                        diagnosticInfoCollection.Add(diagnosticResult);
                    }
                }
            }

            return overallStatus;
        }

        /// <summary>
        /// Writes the specified itemValue to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToRead">The items to write.</param>
        /// <param name="itemValueResultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic information collection.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write(OperationContext context, ObjectItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The initial Bad is always replaced by the array overload's result.
            var overallStatus = StatusCode.Bad;

            ItemValueResult[] itemValueResultArray = null;
            DiagnosticInfo[] diagnosticInfoArray = null;

            // The same wrapping as the read overloads: null array slots are dropped, and the out
            // collections are never null.
            overallStatus = this.Write(context, itemsToRead, out itemValueResultArray, out diagnosticInfoArray);

            itemValueResultCollection = new ItemValueResultCollection();
            if (itemValueResultArray != null)
            {
                foreach (ItemValueResult itemValueResult in itemValueResultArray)
                {
                    if (itemValueResult != null)
                    {
                        itemValueResultCollection.Add(itemValueResult);
                    }
                }
            }

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            if (diagnosticInfoArray != null)
            {
                foreach (DiagnosticInfo diagnosticResult in diagnosticInfoArray)
                {
                    if (diagnosticResult != null)
                    {
                        diagnosticInfoCollection.Add(diagnosticResult);
                    }
                }
            }

            return overallStatus;
        }

        /// <summary>
        /// Writes the specified object item to write.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="objectItemsToRead">The object item to write.</param>
        /// <param name="values">The result values.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write(OperationContext context, ObjectItemCollection objectItemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            // The base version writes nothing and returns Bad.
            values = null;
            diagnosticInfos = null;
            return StatusCode.Bad;
        }

        #endregion

        #region Synchronous Write Specialized Overloads

        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="RequestMsgId">The items to write.</param>
        /// <param name="ProgramType">The result collection.</param>
        /// <param name="itemResult">The diagnostic information collection.</param>
        /// <param name="diagnosticInfo">The diagnostic information collection.</param>
        public virtual StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // A one-slot array goes by ref, so the implementation may fill it or replace it. Only
            // its first element is returned.
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[1];
            // diagnosticInfo starts null and is filled either from the array or from the overall
            // status below.
            diagnosticInfo = null;
            StatusCode overAllStatus = this.WriteFC100(context, RequestMsgId, ProgramType, ref itemResult, ref diagnosticInfoArray);

            // Count() is the LINQ extension here and equals the array's Length. The null test is
            // needed because the ref call may replace the array.
            if (diagnosticInfoArray != null && diagnosticInfoArray.Count() >= 1)
            {
                diagnosticInfo = diagnosticInfoArray.FirstOrDefault();
            }

            // As with reads, the diagnostic is never null on return.
            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = overAllStatus };
            }
            return overAllStatus;
        }

        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="RequestMsgId">The items to write.</param>
        /// <param name="loadBlock">The result collection.</param>
        /// <param name="itemResult">The diagnostic information collection.</param>
        /// <param name="diagnosticInfo">The diagnostic information collection.</param>
        public virtual StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock,int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // One slot is enough because only the first diagnostic is returned.
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[1];
            diagnosticInfo = null;
            // The same one-slot pattern as WriteFC100; itemResult is passed through by ref
            // unchanged by this wrapper.
            StatusCode overAllStatus = this.WriteFC100Upgrade(context, RequestMsgId, loadBlock,nextAddress,dummyOperation,IsApplicationupgrade, ref itemResult, ref diagnosticInfoArray);

            if (diagnosticInfoArray != null && diagnosticInfoArray.Count() >= 1)
            {
                diagnosticInfo = diagnosticInfoArray.FirstOrDefault();
            }

            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = overAllStatus };
            }
            return overAllStatus;
        }
        
        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemToWrite">The items to write.</param>
        /// <param name="itemResult">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // The single value is wrapped in a collection, and one-slot result arrays go by ref.
            // Only the first slot of each is returned.
            ItemResult[] itemValueResultArray = new ItemResult[1];
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[1];
            itemResult = null;
            diagnosticInfo = null;
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add( itemToWrite );
            // Because the arrays go by ref, the implementation may replace them or set them to
            // null, so both are tested again below.
            StatusCode overAllStatus = this.Write( context, itemsToWrite, ref itemValueResultArray, ref diagnosticInfoArray );

            // Only the first result is returned, even if the implementation filled a longer array.
            if (itemValueResultArray != null && itemValueResultArray.Count() >= 1)
            {
                itemResult = itemValueResultArray.FirstOrDefault();
            }

            if (diagnosticInfoArray != null && diagnosticInfoArray.Count() >= 1)
            {
                diagnosticInfo = diagnosticInfoArray.FirstOrDefault();
            }

            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = overAllStatus };
            }
            return overAllStatus;
        }
                
        /// <summary>
        /// Writes the specified itemValues to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="itemResult">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <param name="addressToWrite">The address to write.</param>
        /// <returns></returns>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo, int addressToWrite)
        {
            ItemResult[] itemValueResultArray = new ItemResult[1];
            DiagnosticInfo[] diagnosticInfoArray = new DiagnosticInfo[1];
            itemResult = null;
            diagnosticInfo = null;
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add( itemToWrite );
            // The addressed form of the single-item write. The diagnostic is never null on return.
            StatusCode overAllStatus = this.Write( context, itemsToWrite, ref itemValueResultArray, ref diagnosticInfoArray, addressToWrite );

            // Only the first slot is returned, as in the unaddressed single-item write.
            if (itemValueResultArray != null && itemValueResultArray.Count() >= 1)
            {
                itemResult = itemValueResultArray.FirstOrDefault();
            }

            if (diagnosticInfoArray != null && diagnosticInfoArray.Count() >= 1)
            {
                diagnosticInfo = diagnosticInfoArray.FirstOrDefault();
            }

            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = overAllStatus };
            }
            return overAllStatus;
        }

        #endregion

        #region Asynchronous Write Functions

        /// <summary>
        /// Write Values asynchronously.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemsToWrite">Item collection of the items to write.</param>
        /// <param name="deviceReadcallback">Delegate to use as a callback</param>
        /// <returns>IAsyncResult indicating the read operation was submitted.</returns>
        public IAsyncResult WriteAsync( OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceReadcallback )
        {
            DeviceReadWriteAsyncResult deviceAsyncResult = new DeviceReadWriteAsyncResult();
            WriteRequest writeRequest = new WriteRequest();
            writeRequest.Context = context;
            writeRequest.ItemsToWrite = itemsToWrite;
            writeRequest.Callback = deviceReadcallback;
            writeRequest.AsyncResult = deviceAsyncResult;

            // An empty or null list completes synchronously and never calls the callback, like
            // ReadAsync.
            if (itemsToWrite == null || itemsToWrite.Count() == 0)
            {
                // As with reads, nothing is queued, so no callback ever runs for an empty write.
                deviceAsyncResult.IsCompleted = true;
                deviceAsyncResult.CompletedSynchronously = true;
                return deviceAsyncResult;
            }

            // context must not be null, because its Priority orders the request in the queue.
            IPriorityQueueHandle<Prio<Request>> handle = null;
            Prio<Request> req = new Prio<Request>( writeRequest, writeRequest.Context.Priority );

            lock (this._RequestQueueLock)
            {
                // The handle is stored the same way as in ReadAsync, so CancelRequests can delete
                // queued writes too.
                if (this.RequestQueue.Add( ref handle, req ))
                {
                    req.Handle = handle;
                }
            }

            return deviceAsyncResult;
        }

        /// <summary>
        /// Writes asynchronously.
        /// </summary>
        /// <param name="context">Client connection context.</param>
        /// <param name="itemToWrite">Item to write.</param>
        /// <param name="deviceReadcallback">Delegate to use as a callback.</param>
        /// <returns>IAsyncResult indicating the write operation was submitted.</returns>
        public IAsyncResult WriteAsync(OperationContext context, ItemValue itemToWrite, DeviceWriteCallback deviceReadcallback)
        {
            // As with ReadAsync, the single value is queued through the collection overload.
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(itemToWrite);
            return WriteAsync(context, itemsToWrite, deviceReadcallback);
        }

        #endregion

        #endregion

        /// <summary>
        /// Cancel the specified request.
        /// Current request cancellation is not supported for COM device.  So only asyncResult marked for cancellation here.
        /// </summary>
        /// <param name="result">Async result returned after read write request is made.</param>
        public void CancelRequest( IAsyncResult result )
        {
            // Only sets the flag. A queued request is then skipped by the worker, and a running
            // one finishes on the device without a callback.
            DeviceReadWriteAsyncResult deviceAsyncResult = result as DeviceReadWriteAsyncResult;

            // A result of any other IAsyncResult type is ignored without an error.
            if (deviceAsyncResult != null)
            {
                deviceAsyncResult.CancelRequest = true;
            }
        }

        /// <summary>
        /// Cancels requests.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        public virtual void CancelRequests( Guid sessionID )
        {
            // The matches are copied to a list first, because deleting from the heap while
            // enumerating it would change the collection under the query.
            lock (this._RequestQueueLock)
            {
                List<Prio<Request>> requests = this.RequestQueue.Where( R => R.data != null && R.data.Context != null && R.data.Context.SessionID == sessionID ).ToList();

                if (requests != null)
                {
                    foreach (Prio<Request> request in requests)
                    {
                        if (request == null)
                        {
                            continue;
                        }

                        // Cancelled queued requests are flagged complete and removed, with no
                        // callback.
                        request.data.AsyncResult.CancelRequest = true;
                        request.data.AsyncResult.IsCompleted = true;
                        // The handle is the one stored when the entry was queued, so this removes
                        // that exact entry and leaves others with equal priority in place.
                        this.RequestQueue.Delete( request.Handle );
                    }
                }
            }

            // The running request is only flagged, and only when it belongs to this session.
            Request currentRequest = this.CurrentRequest;
            // CurrentRequest is read once into a local, so the session check and the cancel flag
            // apply to the same request even if the worker moves on in between.
            if (currentRequest != null && currentRequest.Context != null && currentRequest.Context.SessionID == sessionID)
            {
                currentRequest.AsyncResult.CancelRequest = true;
            }


            // The channel receives the same session cancellation for work it holds itself.
            if (this.Channel != null)
            {
                // The channel is told about the session even when no queued or running request
                // matched.
                this.Channel.CancelRequests( sessionID );
            }
        }

        /// <summary>
        /// Gets the register value.
        /// </summary>
        /// <param name="dataValueArray">The data value array.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>Value</returns>
        public virtual object GetRegisterValue( byte[] dataValueArray, string dataType )
        {
            // The base version decodes nothing and returns null for any input.
            return null;
        }

        /// <summary>
        /// The base task entry points run nothing and return null.
        /// </summary>
        public virtual DiagnosticInfo ExecuteTask( string taskName )
        {
            return null;
        }

        public virtual DiagnosticInfo ExecuteTask( string taskName, string exportFile )
        {
            return null;
        }

        public virtual DiagnosticInfo ExecuteTask( string taskName, bool IsExtractDeviceInfo )
        {
            return null;
        }

        public virtual object GetData( string taskID )
        {
            return null;
        }

        public virtual object GetData( string taskID, int startingIndex, int Length )
        {
            return null;
        }

        public virtual int GetDataLength( string taskID )
        {
            // The base version reports a length of 0 for any task ID.
            return 0;
        }

        /// <summary>
        /// Gets the status of Datasource task.
        /// </summary>
        /// <param name="taskID">Task ID.</param>
        /// <returns>Task status.</returns>
        public virtual SOLRELIOTaskStatus GetTaskStatus( string taskID )
        {
            // The base version has no tasks, so every task ID reports NotExist.
            return SOLRELIOTaskStatus.NotExist;
        }

        /// <summary>
        /// Gets the DPITask.
        /// </summary>
        /// <param name="taskID">Task ID.</param>
        /// <returns>DPITask.</returns>
        public virtual DPITask GetTask( string taskID )
        {
            return null;
        }

        /// <summary>
        /// Stops execution of Device task.
        /// </summary>
        /// <param name="taskID">Task id.</param>
        /// <returns>True/False.</returns>
        public virtual bool StopTask( string taskID )
        {
            // The base version reports success without stopping anything.
            return true;
        }

        /// <summary>
        /// Closes the Device task.
        /// </summary>
        /// <param name="taskID">Task ID.</param>
        /// <returns>True/False.</returns>
        public virtual bool CloseTask( string taskID )
        {
            // The base version reports success without closing anything.
            return true;
        }

        public virtual void UpdateAutoStopStatus( bool isAutoStopAfterOneCompleteRead )
        {
        }

        public virtual void UpdateOneTimeReadStatus( bool isOneTimeReadCompleted )
        {
        }

        public virtual bool StartPolling( string widgetName )
        {
            return true;
        }

        public virtual void StopPolling()
        {
        }

        public virtual void PausePolling()
        {
        }

        public virtual void UpdateWidgetInfo( string userName, WidgetType widgetType, string widgetName )
        {
        }

        public virtual bool? IsDeviceAvilable( string userName, bool? isDTM )
        {
            // The result type allows null, but the base version returns false.
            return false;
        }

        public virtual void WriteRDMMapToDevice()
        {
        }

        public virtual void GetRDMSlaveMapStatus( ref bool IsMapUpdated )
        {
        }

        #region IDisposable Members

        /// <summary>
        /// The standard dispose pattern; the finalizer is suppressed because all cleanup runs here.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Dispose(false) does nothing; all cleanup happens only on the Dispose(true) path.
        /// </summary>
        protected virtual void Dispose( bool isDisposable )
        {
            if (isDisposable)
            {
                // Setting the flag ends the worker loop, and draining the queue disposes every
                // pending request without a callback.
                this.IsStopped = true;
                // DisposeRequestQueue also disposes the current request, so this runs after
                // IsStopped is set, which keeps the worker from starting another request.
                this.DisposeRequestQueue();

                // FDAConfiguration is DeviceConfiguration seen through a cast, so when it is an
                // FDADeviceConfiguration the same object is disposed twice. Its Dispose must allow
                // that.
                if (this.FDAConfiguration != null)
                {
                    this.FDAConfiguration.Dispose();
                }

                if (this.DeviceConfiguration != null)
                {
                    this.DeviceConfiguration.Dispose();
                    // The reference is cleared after Dispose, so a second Dispose of this source
                    // skips this block.
                    this.DeviceConfiguration = null;
                }

                if (this._Tasks != null)
                {
                    this._Tasks.Clear();
                    // The list is cleared before the reference is dropped, which also empties it
                    // for any other holder of the same list.
                    this._Tasks = null;
                }

                // The device definition belongs to the shared DeviceRegistry, which later data sources
                // of the same device read again, so only the reference is dropped here. Under DTM
                // it is still referenced.
                if (!CurrentApplicationType.ISDTM)
                {
                    if (this.DeviceDefinition != null)
                    {
                        this.DeviceDefinition = null;
                    }
                }
                if (this.DataSourceDefinition != null)
                {
                    // DataSourceDefinition is disposed and then cleared, so it is disposed only
                    // once per source.
                    this.DataSourceDefinition.Dispose();
                    this.DataSourceDefinition = null;
                }

                // Under DORTATRO the channel stays alive and the queue object is kept, only drained
                // again. Otherwise the channel is disposed and the queue dropped.
                if (!CurrentApplicationType.ISSNAPON)
                {
                    if (this._Channel != null)
                    {
                        this._Channel.Dispose();
                        this._Channel = null;
                    }

                    // The worker checks RequestQueue for null both outside and inside the lock
                    // before using it, so a pass that runs after this assignment finds nothing to
                    // do instead of failing.
                    this.RequestQueue = null;
                }
                else
                {
                    // On this path the queue object is kept, so it is drained a second time rather
                    // than dropped.
                    this.DisposeRequestQueue();
                }
            }
        }

        /// <summary>
        /// Pending requests are disposed without being flagged complete or cancelled, and without a
        /// callback. Callers waiting on them are not released here.
        /// </summary>
        public void DisposeRequestQueue()
        {
            // The current request is disposed here even though it is not marked complete, and it
            // is cleared through the locked property.
            if (this.CurrentRequest != null)
            {
                this.CurrentRequest.Dispose();
                // Clearing it afterwards means Stop and CancelRequests no longer see the disposed
                // request.
                this.CurrentRequest = null;
            }

            if (this.RequestQueue != null)
            {
                while (this.RequestQueue.Count > 0)
                {
                    // DeleteMin removes each entry, so the loop ends when the queue is empty.
                    Prio<Request> request = this.RequestQueue.DeleteMin();

                    if (request != null && request.data != null)
                    {
                        request.data.Dispose();
                        request = null;
                    }
                }
            }
        }

        #endregion
    }
}
