using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.RTSACP;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO;
using System.Reflection;
using SOLRELIO.Definitions;
using SOLRELIO.Configuration;
using System.IO;
using SOLRELIO.Util;
using PRINENOR.Core;

namespace PRINENOR.RTSACP
{
    /// <summary>
    /// Class to contain VA source definition
    /// </summary>
    public class VARTSACPDataSource : RTSACPDataSource
    {
        #region Private Member Variables
        /// <summary>
        /// High frequency object collection
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection _HighFreqCollection = null;

        /// <summary>
        /// Medium frequency object collection
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection _MediumFreqCollection = null;

        /// <summary>
        /// Low frequency object collection
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection _LowFreqCollection = null;


        /// <summary>
        /// One time read object collection
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection _OneTimeReadCollection = null;

        /// <summary>
        /// Polling thread
        /// </summary>
        private Thread _PollingThread = null;

        /// <summary>
        /// Polling section from parameter file
        /// </summary>
        private Section _PollingSection = null;

        /// <summary>
        /// Frequency section from parameter file
        /// </summary>
        private PollingFreqDefinition _FreqSection = null;

        /// <summary>
        /// Monitoring Section from Parameter file
        /// </summary>
        private Section _StatusMonitorVariableSection;

        /// <summary>
        /// High frequency object list
        /// </summary>
        private ItemCollection _HighFreqItemsToRead = null;

        /// <summary>
        /// Medium frequency object list
        /// </summary>
        private ItemCollection _MediumFreqItemsToRead = null;

        /// <summary>
        /// Low frequency object list
        /// </summary>
        private ItemCollection _LowFreqItemsToRead = null;

        /// <summary>
        /// One time read object list
        /// </summary>
        private ItemCollection _OneTimeFreqItemsToRead = null;

        /// <summary>
        /// Start polling thread
        /// </summary>
        private bool _StopPollingThread = false;


      /// <summary>
      /// one time Read Completed
      /// </summary>
        private bool _OneTimeReadCompleted =false;

        /// <summary>
        /// Event raised when item value results are updated
        /// </summary>
        public override event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;
        /// <summary>
        /// Event raised when a status value is updated
        /// </summary>
        public override event OnValueUpdateDelegate ValueUpdatedEvent;

        /// <summary>
        /// Event raised when a tag changes
        /// </summary>
        public override event OnTagChangeDelegate TagChangedEvent;

        /// <summary>
        /// Lock object for the register list
        /// </summary>
        private object _VARTSACPRegisterReadObject = new object();
        /// <summary>
        /// Property to indicate one time read status
        /// </summary>
        private bool OneTimeReadCompleted
        {
            // Both accessors take _OneTimeReadObject, so the polling thread and callers of
            // UpdateOneTimeReadStatus or PausePolling exchange the value under one lock;
            // ReadAndUpdateObjectValues and ReadPollingAlgorithmSequence also read the backing
            // field directly.
            get
            {
                lock (_OneTimeReadObject)
                {
                    return _OneTimeReadCompleted;
                }
            }
            set
            {
                lock (_OneTimeReadObject)
                {
                    _OneTimeReadCompleted = value;
                }
            }
        }

       
        /// <summary>
        /// Lock object for the one time read status
        /// </summary>
        private object _OneTimeReadObject = new object();

        /// <summary>
        /// When true, ReadPollingAlgorithmSequence raises ValueUpdatedEvent with
        /// "IsAutoStopAfterOneCompleRead" and pauses polling after each complete sequence; set
        /// through UpdateAutoStopStatus and cleared by PausePolling.
        /// </summary>
        private bool _IsAutoStopAfterOneCompleRead;

        private object _IsAutoStopReadObject = new object();

        /// <summary>
        /// Lock-wrapped access to the auto-stop flag for callers outside the polling thread;
        /// ReadPollingAlgorithmSequence reads the field itself.
        /// </summary>
        private bool IsAutoStopAfterOneCompleRead
        {
            get
            {
                lock (_IsAutoStopReadObject)
                {
                    return _IsAutoStopAfterOneCompleRead;
                }
            }
            set 
            {
                lock (_IsAutoStopReadObject)
                {
                    _IsAutoStopAfterOneCompleRead = value;
                }
            }
        }


        /// <summary>
        /// While true, PollingAlgorithmThread sleeps in 30 ms steps instead of running a sequence,
        /// and ReadAndUpdateObjectValues stops before its next range; set by PausePolling,
        /// StopPolling, Disconnect and failed range reads, cleared only by StartPolling.
        /// </summary>
        private bool _PausePollingThread;

        private object _PausePollingThreadReadObject = new object();

        private bool PausePollingThread
        {
            get
            {
                lock (_PausePollingThreadReadObject)
                {
                    return _PausePollingThread;
                }
            }
            set
            {
                lock (_PausePollingThreadReadObject)
                {
                    _PausePollingThread = value;
                }
            }
        }

        /// <summary>
        /// Register cache filled by ReadAndUpdateObjectValues and read by GetDataFromMap through
        /// GetRegister; each entry holds one address and its two data bytes. StartPolling replaces
        /// it with a new empty list each time it creates a polling thread, so it is null until the
        /// first start.
        /// </summary>
        List<VARTSACPRegister> _VARTSACPRegisters;

        /// <summary>
        /// Global controller flag
        /// </summary>
       private bool _IsRunning = false;

        /// <summary>
        /// Guards IsRunning; PollingAlgorithmThread clears the backing field directly when it finds
        /// polling paused.
        /// </summary>
        private object _IsRunningReadObject = new object();

        private bool IsRunning
        {
            get
            {
                lock (_IsRunningReadObject)
                {
                    return _IsRunning;
                }
            }
            set
            {
                lock (_IsRunningReadObject)
                {
                    _IsRunning = value;
                }
            }
        }

        private object _CanReadAndUpdateObject = new object();

        /// <summary>
        /// Starts true. PausePolling, StopPolling, Disconnect and a failed range read clear it;
        /// while false, ReadFromCache returns before filling values, ReadAndUpdateFromCache skips
        /// publishing, and ReadPollingAlgorithmSequence ends its sequence. StartPolling sets it
        /// again.
        /// </summary>
        private bool _CanReadAndUpdate = true;

        private bool CanReadAndUpdate
        {
            get
            {
                lock (_CanReadAndUpdateObject)
                {
                    return _CanReadAndUpdate;
                }
            }
            set
            {
                lock (_CanReadAndUpdateObject)
                {
                    _CanReadAndUpdate = value;
                }
            }
        }

        /// <summary>
        /// Set after the first cache pass for group O so the one-time items are published only
        /// once; StartPolling resets it whenever it starts a new polling thread.
        /// </summary>
        private bool _OneTimeReadUpdateCompleted;

        private object _OneTimeReadUpdateObject = new object();

        private bool OneTimeReadUpdateCompleted
        {
            get
            {
                lock (_OneTimeReadUpdateObject)
                {
                    return _OneTimeReadUpdateCompleted;
                }
            }
            set
            {
                lock (_OneTimeReadUpdateObject)
                {
                    _OneTimeReadUpdateCompleted = value;
                }
            }
        }
        #endregion

        #region Init

        /// <summary>
        /// Constructor
        /// </summary>
        public VARTSACPDataSource()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionProperties">Connection properties</param>
        public VARTSACPDataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <returns>Operation status</returns>
        public override DiagnosticInfo Initialize()
        {
            // Register ranges are loaded only when base initialization succeeds; GetRegisterRange
            // fills only groups that are still null, so repeated Initialize calls keep the ranges
            // already loaded.
            DiagnosticInfo diagInfo = base.Initialize();

            if (diagInfo != null && StatusCode.IsGood(diagInfo.StatusCode))
            {
                GetRegisterRange();
            }

            // For Serial :rtsacp
            if (Channel != null)
            {

                // The connection type decides whether encryption starts here: a serial channel
                // without PORT and an offline channel both return the base result at once, with no
                // encryption and no user level set.
                if (Channel.ConnectionProperties != null &&
                    Channel.ConnectionProperties.ContainsKey("CONNECTIONTYPE"))
                {

                    // For Serial protocol the connection starts only when needed "Encryption required register" and "Read/Write request"
                    if (Channel.ConnectionProperties["CONNECTIONTYPE"].Equals("solrelio.rtsacp.serial.rtsacp"))
                    {
                        // Without PORT the serial channel leaves encryption and user level setup
                        // for later and returns the base status unchanged.
                        if (!Channel.ConnectionProperties.ContainsKey("PORT"))
                            return diagInfo;
                    }
                    else if (Channel.ConnectionProperties["CONNECTIONTYPE"].Equals("solrelio.rtsacp.serial.offline"))
                    {
                        // For offline no encryption is started
                        EncryptionStarted = false;

                        return diagInfo;
                    }
                }

                // Initialize Encryption Phase 
                if (diagInfo != null && StatusCode.IsGood(diagInfo.StatusCode) &&
                    Channel.ConnectionProperties.ContainsKey("USER_LEVEL"))
                {
                    // Encryption starts only when base initialization succeeded and USER_LEVEL is
                    // present; the user level is set only after encryption succeeds, and each
                    // failure returns its own diagnostic without trying the next step.
                    diagInfo = StartEncryption();

                    if (diagInfo == null || StatusCode.IsError(diagInfo.StatusCode))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed To Initiate Encryption."));
                        return diagInfo;
                    }

                    // Get Current User Level Phase
                    diagInfo = SetCurrentUserLevel();

                    if (diagInfo == null || StatusCode.IsError(diagInfo.StatusCode))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed To Set current user level."));
                        return diagInfo;
                    }
                }
            }

            // Reached with the base result when Channel is null, when USER_LEVEL is absent or when
            // the base failed; otherwise with the SetCurrentUserLevel result.
            return diagInfo;
        }

        #endregion

        #region Read

        /// <summary>
        /// The Read operation reads the values and quality of all or a subset of the items in an Item Collection.
        /// </summary>
        /// <inheritdoc/>
        /// <param name="context">Operation context</param>
        /// <param name="itemsToRead">Items to read</param>
        /// <param name="values">Contains the results of the read</param>
        /// <param name="diagnosticInfos">Contains the list of diagnostic error returned for each item</param>
        /// <returns>Operation status</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
                                    out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {

            // Starts Bad, so a failure before any device or cache read returns Bad. failedCode
            // keeps the first non-good command status, so a later good command cannot hide it.
            StatusCode statusCode = StatusCode.Bad; // Initialize status code
            uint? failedCode = null;

            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");

            // Both arrays follow the caller's item order and are filled by each item's index in
            // itemsToRead; a slot stays null when no command mapping places its item or when an
            // error ends the loop early.
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];

            // Prepare the commands
            Dictionary<string, ItemCollection> readCommandItemsMap = GetReadCommandItemsMap(itemsToRead);

            // Prepare the items
            RTSACPItemCollection rtsACPItemCollData = GetRTSACPItemsFromReadCommands(readCommandItemsMap);

            RTSACPItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection diagInfoCollectionData = null;

            try
            {
                // Source.Device sends a single request frame for all items to the device; any
                // other source, such as the Source.Cache used by ReadAndUpdateFromCache, builds
                // the values from the register cache.
                if (context.Source == Source.Device)
                {
                    statusCode = this.Read(context, rtsACPItemCollData, out resultCollection, out diagInfoCollectionData);
                }
                else
                {
                    statusCode = this.ReadFromCache(context, rtsACPItemCollData, out resultCollection, out diagInfoCollectionData);
                }
                

                // A failing raw read returns at once, leaving every entry in values and
                // diagnosticInfos null.
                if (StatusCode.IsError(statusCode))
                {
                    return statusCode;
                }

                // Each command receives this call's raw results and diagnostics through
                // SetReadResult and then reads only its own items, turning raw bytes into item
                // values.
                if (readCommandItemsMap != null)
                {
                    // For each requested command
                    foreach (var readCommandMap in readCommandItemsMap)
                    {
                        ItemValueResultCollection commandResultCollection = null;
                        DiagnosticInfoCollection commandDiagnosticInfoCollection = null;

                        // Get the corresponding readCommand
                        IReadCommand readCommand = this.GetReadCommand(readCommandMap.Key);

                        // Call the Read Command with the specific items
                        readCommand.SetReadResult(resultCollection, diagInfoCollectionData);

                        // Read the value
                        statusCode = readCommand.Read(context, readCommandMap.Value, out commandResultCollection
                                                    , out commandDiagnosticInfoCollection);
                        // torque percentage is reported as absolute value
                        ItemValue item = commandResultCollection.ToList().Where(itemToRead => itemToRead.Name.Equals("VA_TorquePercentage")).FirstOrDefault();
                        // Only the first result named VA_TorquePercentage is changed, for example
                        // a raw -42.5 is reported as 42.5; a value Convert.ToSingle cannot convert
                        // throws, and the outer catch logs it and returns the status reached so
                        // far.
                        if (item != null)
                        {
                            float torqueValue = System.Convert.ToSingle(item.Value);
                            torqueValue = Math.Abs(torqueValue);
                            commandResultCollection.Where(z => z.Name.Equals("VA_TorquePercentage")).
                                FirstOrDefault().Value = torqueValue;
                        }
                       
                        
                        try
                        {
                            // Two positions are needed: itemsToReadIndex places the value in the
                            // caller's order, while commandResultIndex picks it from the command's
                            // results, which follow the order of readCommandMap.Value.
                            foreach (Item itemToRead in readCommandMap.Value)
                            {
                                int itemsToReadIndex = itemsToRead.IndexOf(itemToRead);
                                int commandResultIndex = readCommandMap.Value.IndexOf(itemToRead);

                                // A null value on an otherwise good status sets a fixed failure
                                // code; the status must still be Good for this or the next check
                                // to apply, so only the first downgrade in a command counts.
                                if (commandResultCollection[commandResultIndex].Value == null &&
                                    statusCode.Code == StatusCode.Good.Code)
                                {
                                    statusCode.Code = 0x80890000u;
                                }

                                // A non-null value with its own non-good status passes that status
                                // up, again only while statusCode is still Good.
                                if (commandResultCollection[commandResultIndex].Value != null &&
                                    commandResultCollection[commandResultIndex].StatusCode != StatusCode.Good.Code &&
                                    statusCode.Code == StatusCode.Good.Code)
                                {
                                    statusCode.Code = commandResultCollection[commandResultIndex].StatusCode.Code;
                                }

                                values.SetValue(commandResultCollection[commandResultIndex], itemsToReadIndex);
                                diagnosticInfos.SetValue(commandDiagnosticInfoCollection[commandResultIndex], itemsToReadIndex);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while placing one command's results is logged and the
                            // outer loop goes on to the next command, so values already placed
                            // remain.
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to load Item in keyvaluePair", ex);
                        }
                        // Keeps the first non-good command status; for example commands returning
                        // Good, Bad, Good make the method return Bad.
                        if (!failedCode.HasValue && !StatusCode.IsGood(statusCode))
                        {
                            failedCode = statusCode.Code;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:"+ex.Message, ex);
            }

            // The first recorded command failure wins; otherwise the last status reached, which is
            // also what the outer catch leaves in place.
            return failedCode.HasValue ? new StatusCode(failedCode.Value) : statusCode;

        }

        /// <summary>
        /// Reads the RTSACP items from the device.
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="itemCollection">Item collection</param>
        /// <param name="resultCollection">RTSACP item value result collection</param>
        /// <param name="diagInfoCollection">Diagnostic info collection</param>
        /// <returns>Operation status</returns>
        public override StatusCode Read(OperationContext context, RTSACPItemCollection itemCollection,
                                        out RTSACPItemValueResultCollection resultCollection,
                                        out DiagnosticInfoCollection diagInfoCollection)
        {
            // Sends one request frame for the whole collection and slices the response data into
            // per-item byte arrays in collection order.
            StatusCode statusCode = StatusCode.Good;

            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new RTSACPItemValueResultCollection();

            // One result and one diagnostic are created per item up front so values can be looked
            // up by tag name later; items that get no data keep a null value.
            foreach (RTSACPItem item in itemCollection)
            {
                resultCollection.Add(new RTSACPItemValueResult(item.Tag));
                diagInfoCollection.Add(new DiagnosticInfo());
            }

            List<RTSACPItemCollection> rtsACPItemCollections = new List<RTSACPItemCollection>();
            RTSACPItemCollection rtsACPItemCollection = null;

            // create a separate bundle for each logic item
            foreach (RTSACPItem item in itemCollection)
            {
                rtsACPItemCollection = new RTSACPItemCollection();
                rtsACPItemCollections.Add(rtsACPItemCollection);

                rtsACPItemCollection.Add(item);
            }

            DiagnosticInfo info = null;
            RTSACPFrame resFrame = null;
            RTSACPFrame reqFrame = null;

            try
            {

                // The frame covers all items and carries the current EncryptionStarted state; the
                // item collection is passed to base.Read as well.
                reqFrame = _ReadFrameBuilder.BuildFrame(itemCollection, EncryptionStarted);

                statusCode = base.Read(context, reqFrame, out resFrame, out info, itemCollection);

                if (StatusCode.IsError(statusCode))
                {
                    return statusCode;
                }

                // A missing or empty payload leaves every value null while the good status is
                // still returned.
                if (StatusCode.IsGood(statusCode) && resFrame != null &&
                    resFrame.Data != null && resFrame.Data.Count() > 0)
                {
                    // dataStreamIndex is the running byte offset into resFrame.Data; for example
                    // tags of lengths 2, 4 and 2 take bytes 0–1, 2–5 and 6–7.
                    int dataStreamIndex = 0;
                    MemoryStream memstream = null;

                    // extract the memory segment from the buffer and set the value of the itemvalue result
                    foreach (RTSACPItem itemResult in itemCollection)
                    {
                        try
                        {
                           // Items are sliced one after another in collection order, so each
                           // item's Tag.Length must match its share of the response. If a slice
                           // fails, the item gets no value.
                           memstream = null;
                           // MemoryStream throws ArgumentException when offset plus length passes
                           // the end of Data; memstream then stays null, dataStreamIndex does not
                           // advance, and the next item is sliced from the same offset.
                           memstream = new MemoryStream(resFrame.Data
                                                           , dataStreamIndex
                                                           , itemResult.Tag.Length);

                            // update the next address to be extracted
                            dataStreamIndex += itemResult.Tag.Length;
                        }
                        catch (Exception exx)
                        {
                            Log.ErrorException("Item Tag : " + itemResult.Tag.ToString(), exx);
                        }

                        // ToArray returns a copy, so the stored value does not share the response
                        // buffer.
                        resultCollection[resultCollection.IndexOf(itemResult.Tag.Name)].Value
                            = (memstream == null ? null : memstream.ToArray());
                    }
                }
            }
            catch (ConfigurationException exx)
            {
                // Only ConfigurationException is caught here; other exceptions reach the caller,
                // where the public Read logs them.
                Log.ErrorException("Failed to Read Data: ", exx);
            }

            return statusCode;
        }


        #endregion

        #region Write

        /// <summary>
        /// The Write service is used by a Client to write to one or more data item values rgstrd in the Addrg space.
        /// </summary>
        /// <inheritdoc/>
        /// <param name="context">Operation context</param>
        /// <param name="itemsToWrite">Items to write</param>
        /// <param name="itemResults">Operation status</param>
        /// <param name="diagnosticInfoCollection">Diagnostic information</param>
        /// <returns>Operation status</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite,
                                         ref ItemResult[] itemResults, ref DiagnosticInfo[] diagnosticInfoCollection)
        {

            ItemValueCollection itemsToWriteNew;
            StatusCode status = StatusCode.Bad;

            // Both arrays match itemsToWrite by position; slots for items that no write path
            // handles stay null.
            itemResults = new ItemResult[itemsToWrite.Count];
            diagnosticInfoCollection = new DiagnosticInfo[itemsToWrite.Count];

            // Prepare the commands
            Dictionary<string, ItemValueCollection> writeCommandItemsMap = GetWriteCommandItemsMap(itemsToWrite);

            RTSACPItemValueCollection rtsACPItemValueCollection = null;
            
            RTSACPItemResultCollection rtsACPItemResultCollection = null;

            // An empty map means nothing is written and Bad is returned; GetWriteCommandItemsMap
            // leaves out items whose definition lookup throws, so a request of only such items
            // ends here.
            if (writeCommandItemsMap == null || writeCommandItemsMap.Count <= 0)
                return status;
            // Prepare the items
            if (writeCommandItemsMap.Any(key => key.Key == "WriteCommand"))
            {
                // The whole map is passed, so parameters of every key for which GetWriteCommand
                // returns a command are included, not only those of "WriteCommand".
                rtsACPItemValueCollection = GetRTSACPItemsFromWriteCommands(writeCommandItemsMap);

                DiagnosticInfoCollection diagInfoCollectionData = null;

                status = Write(context, rtsACPItemValueCollection, out rtsACPItemResultCollection
                                    , out diagInfoCollectionData);

                // Only the exact Bad code returns here; other failing codes go on to result
                // mapping.
                if (status.Code.Equals(StatusCode.Bad.Code))
                {
                    return status;
                }

                // Each requested item whose name matches a protocol result tag gets that result's
                // status and response data; items with no matching tag keep a null slot at this
                // point.
                foreach (ItemValue itemToWrite in itemsToWrite)
                {
                    if (rtsACPItemResultCollection.Any(tags => tags.Tag.Name == itemToWrite.Name))
                    {
                        int diagnosticIndex = rtsACPItemResultCollection.IndexOf(itemToWrite.Name);
                        RTSACPItemResult currentItemResult = rtsACPItemResultCollection[rtsACPItemResultCollection.IndexOf(itemToWrite.Name)];


                        ItemResult itemResult = new ItemResult() { Name = itemToWrite.Name, StatusCode = currentItemResult.StatusCode, 
                                                                    Result = currentItemResult.ResponseFrame != null ? currentItemResult.ResponseFrame.Data:null };
                        
                        itemResults.SetValue(itemResult, itemsToWrite.IndexOf(itemToWrite));

                            diagnosticInfoCollection[itemsToWrite.IndexOf(itemToWrite)] =
                                      diagInfoCollectionData[diagnosticIndex];
                    }
                }

            }
            #region Other writes
            // Runs when keys other than "WriteCommand" exist: with "WriteCommand" present the map
            // needs more than one key, otherwise any key counts. For example {WriteCommand, X} and
            // {X} pass, {WriteCommand} alone does not.
            if ((writeCommandItemsMap.Any(key => key.Key == "WriteCommand")?writeCommandItemsMap.Count() > 1 : writeCommandItemsMap.Keys.Count > 0))
            {
                // When the protocol path produced parameters, only items whose names are not among
                // its parameter tags go to base.Write, and their results are copied back to their
                // positions in the caller's arrays.
                if (rtsACPItemValueCollection != null && rtsACPItemValueCollection.Count > 0)
                {
                    itemsToWriteNew = new ItemValueCollection();
                    itemsToWrite.ToList().ForEach(itemToWrite =>
                    {
                        if (!rtsACPItemValueCollection.Any(tags => tags.Tag.Name == itemToWrite.Name))
                        {
                            itemsToWriteNew.Add(itemToWrite);
                        }
                    });
                    ItemResult[] itemResultCollectionNew = new ItemResult[itemsToWriteNew.Count()];
                    DiagnosticInfo[] diagnosticInfoCollectionNew = new DiagnosticInfo[itemsToWriteNew.Count()];
                    status = base.Write(context, itemsToWriteNew, ref itemResultCollectionNew, ref diagnosticInfoCollectionNew);

                    if (status == StatusCode.Bad.Code)
                    {
                        return status;
                    }
                    // Positions are found by name, so when names repeat the first request item
                    // with that name receives the result.
                    for (int i = 0; i < itemsToWriteNew.Count(); i++)
                    {
                        int index = itemsToWrite.IndexOf(itemsToWrite.Where(item => item.Name == itemsToWriteNew[i].Name).FirstOrDefault());
                        itemResults[index] = itemResultCollectionNew[i];
                        diagnosticInfoCollection[index] = diagnosticInfoCollectionNew[i];
                    }
                }
                else
                {
                    // The protocol path produced no parameters, so the whole request and the
                    // caller's arrays are passed by ref to base.Write.
                    status = base.Write(context, itemsToWrite, ref itemResults, ref diagnosticInfoCollection);
                }
            }
            #endregion Others

            // Returns the status of whichever write ran last.
            return status;
        }


        /// <summary>
        /// Write value
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="rtsACPItemValueCollection">RTSACP item value collection</param>
        /// <param name="rtsACPItemResultCollection">RTSACP item result collection</param>
        /// <param name="diagnosticInfoCollection">Diagnostic info collection</param>
        /// <returns>Operation status</returns>
        public StatusCode Write(OperationContext context, RTSACPItemValueCollection rtsACPItemValueCollection,
                                         out RTSACPItemResultCollection rtsACPItemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            // Stays Bad for an empty collection; otherwise ends as the status of the last item's
            // write.
            StatusCode statusCode = StatusCode.Bad;

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            rtsACPItemResultCollection = new RTSACPItemResultCollection();

            // Every result and diagnostic starts as BadNotWritable and is overwritten only when
            // its write returns good with response data, so failed or skipped items report
            // BadNotWritable.
            foreach (RTSACPItemValue item in rtsACPItemValueCollection)
            {
                rtsACPItemResultCollection.Add(new RTSACPItemResult(item.Tag) { StatusCode = FDAStatusCodes.BadNotWritable });
                diagnosticInfoCollection.Add(new DiagnosticInfo() { StatusCode = new StatusCode(FDAStatusCodes.BadNotWritable) });
            }

            // One single-item bundle per value gives every item its own request frame.
            List<RTSACPItemValueCollection> rtsACPItemValueCollections = new List<RTSACPItemValueCollection>();
            RTSACPItemValueCollection rtsACPItemValue = null;

            // create a separate bundle for each logic item
            foreach (RTSACPItemValue itemValue in rtsACPItemValueCollection)
            {
                rtsACPItemValue = new RTSACPItemValueCollection();
                rtsACPItemValueCollections.Add(rtsACPItemValue);

                rtsACPItemValue.Add(itemValue);
            }

            // Bundles are written in collection order; a ConfigurationException in one is logged
            // and the next bundle still runs.
            foreach (RTSACPItemValueCollection RTSACPItemValues in rtsACPItemValueCollections)
            {
                DiagnosticInfo info = null;
                RTSACPFrame resFrame = null;
                RTSACPFrame reqFrame = null;

                try
                {
                    foreach (RTSACPItemValue itemValueResult in RTSACPItemValues)
                    {
                        // The frame is built from this item's own bundle. The
                        // returned status is the last write's status.
                        reqFrame = _WriteFrameBuilder.BuildFrame(RTSACPItemValues);

                        statusCode = base.Write(context, reqFrame, out resFrame, out info);

                        // A good status with null response Data is not recorded, so that item
                        // keeps BadNotWritable.
                        if (StatusCode.IsGood(statusCode) && resFrame != null &&
                            resFrame.Data != null)
                        {
                            // Results are found by tag name; -1 means no result holds that name
                            // and nothing is recorded.
                            int resIndex = rtsACPItemResultCollection.IndexOf(itemValueResult.Tag.Name);

                            if (resIndex > -1)
                            {
                                rtsACPItemResultCollection[resIndex].ResponseFrame = resFrame;
                                rtsACPItemResultCollection[resIndex].StatusCode = statusCode.Code;

                                diagnosticInfoCollection[resIndex].StatusCode = statusCode;
                            }
                        }

                    }
                }
                catch (ConfigurationException exx)
                {
                    Log.ErrorException(string.Empty, exx);
                }
            }

            return statusCode;
        }

        #endregion

        #region Update AutoStop Status
        /// <summary>
        /// Sets "Auto Stop after one successfull poll" to True/False based on the input.
        /// </summary>
        /// <param name="isAutoStopAfterOneCompleteRead">Input</param>
        public override void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead)
        {
            // Takes effect at the end of the next complete polling sequence, where
            // ReadPollingAlgorithmSequence checks the flag.
            IsAutoStopAfterOneCompleRead = isAutoStopAfterOneCompleteRead;
        }

        /// <summary>
        /// Passing false makes the next sequence read group O from the device and raise
        /// "IsOneTimeReadCompleted" again; OneTimeReadUpdateCompleted is left as it is, so the
        /// one-time items are not published from cache again.
        /// </summary>
        public override void UpdateOneTimeReadStatus(bool isOneTimeReadCompleted)
        {
            OneTimeReadCompleted = isOneTimeReadCompleted;
        }

        #endregion UpdateAutoStopStatus

        #region Polling

       public override void PausePolling()
        {
            // Setting _StopPollingThread ends the thread's loop after its current turn, so the
            // next StartPolling joins it and starts a fresh thread with an empty register cache.
            _StopPollingThread = PausePollingThread = true;
            // Clearing the one-time flag makes group O read from the device again, and auto-stop
            // must be requested again with UpdateAutoStopStatus.
            OneTimeReadCompleted = IsAutoStopAfterOneCompleRead = CanReadAndUpdate= false;
        }

        /// <summary>
        /// Unlike PausePolling this leaves the thread alive and idle; the next StartPolling clears
        /// the flags and the same thread resumes with its existing register cache.
        /// </summary>
        public override void StopPolling()
        {
            CanReadAndUpdate = false;
            PausePollingThread = true;
        }

        /// <summary>
        /// Starts the polling thread
        /// </summary>
        public override bool StartPolling(string widgetName)
        {
            // Builds the per-letter monitored item lists from monitorVariableSection; lists
            // already built are kept as they are.
            ListMonitoringItems();

            // Set status
            bool statusCode = true;

            try
            {
                // A thread already told to end is waited for, so a new one can start.
                if (_PollingThread != null && _StopPollingThread && _PollingThread != Thread.CurrentThread)
                {
                    // Join blocks until the old loop sees _StopPollingThread; the current-thread
                    // check keeps a thread from waiting on itself, which would never return.
                    _PollingThread.Join();
                }

                // A new thread starts only when none is alive, so calling StartPolling while a
                // thread is running or paused only resumes it.
                if (_PollingThread == null || !_PollingThread.IsAlive)
                {
                    // Reset before the thread starts so the new thread publishes group O from
                    // cache again and fills an empty register cache.
                    OneTimeReadUpdateCompleted = _StopPollingThread = false;
                    _VARTSACPRegisters = new List<VARTSACPRegister>();
                    _PollingThread = new Thread(new ThreadStart(PollingAlgorithmThread));
                    // A background thread does not keep the process alive on shutdown.
                    _PollingThread.IsBackground = true;
                    _PollingThread.Start();
                }

                // Set after every start so a paused thread resumes; CanReadAndUpdate must be true
                // or the sequence stops at its first group.
                CanReadAndUpdate = true;
                PausePollingThread = false;
            }
            catch (Exception ex)
            {
                // Returns false only when joining or starting the thread throws; the flag changes
                // before the throw stay in effect.
                statusCode = false;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" +ex.Message, ex);
            }

            return statusCode;
        }


        #endregion Polling

        #region Disconnect
        /// <summary>
        /// Disconnect the rtsACP device
        /// </summary>
        public override void Disconnect()
        {
            // Flags are set before base.Disconnect so the polling loop stops issuing reads; the
            // thread is not waited for and exits its loop at its next check of _StopPollingThread.
            _StopPollingThread = PausePollingThread = true;
            CanReadAndUpdate = false;
            base.Disconnect();
        }

        #endregion Disconnect

        #region Private Methods

        /// <summary>
        /// Gets the write command items mapping.
        /// </summary>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <returns>Write command and items mapping</returns>
        private Dictionary<string, ItemValueCollection> GetWriteCommandItemsMap(ItemValueCollection itemsToWrite)
        {
            // Groups request items by the WriteCommand name of their data item definition, keeping
            // request order within each group.
            Dictionary<string, ItemValueCollection> writeCommandItemsMap = new Dictionary<string, ItemValueCollection>();

            if (itemsToWrite != null)
            {
                foreach (ItemValue itemToWrite in itemsToWrite)
                {
                    RTSACPCommandDefinition dataItem = null;

                    try
                    {
                        // A lookup that throws, or a null WriteCommand, which Dictionary rejects
                        // as a key, is logged below and the item is left out of every group, so
                        // Write gives it no result.
                        dataItem = _RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);

                        ItemValueCollection itemsToWriteCollection = null;
                        writeCommandItemsMap.TryGetValue(dataItem.WriteCommand, out itemsToWriteCollection);

                        if (itemsToWriteCollection == null)
                        {
                            itemsToWriteCollection = new ItemValueCollection();
                            itemsToWriteCollection.Add(itemToWrite);

                            writeCommandItemsMap.Add(dataItem.WriteCommand, itemsToWriteCollection);
                        }
                        else
                        {
                            // Skips an item already present in its group.
                            if (!itemsToWriteCollection.Contains(itemToWrite))
                                itemsToWriteCollection.Add(itemToWrite);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Empty, ex);
                    }
                }
            }

            return writeCommandItemsMap;
        }

        /// <summary>
        /// Gets the RTSACP item values from write commands.
        /// </summary>
        /// <param name="readCommandItemCollectionMap">Write command item collection map</param>
        /// <returns>RTSACPItemValueCollection</returns>
        private RTSACPItemValueCollection GetRTSACPItemsFromWriteCommands(Dictionary<string, ItemValueCollection> readCommandItemCollectionMap)
        {
            // Expands each command's items into protocol parameters through
            // IWriteCommand.GetParameters and merges them, dropping a parameter whose Tag equals
            // one already added, so two commands touching one tag yield one write.
            RTSACPItemValueCollection rtsACPItemCollection = new RTSACPItemValueCollection();

            try
            {
                if (readCommandItemCollectionMap != null)
                {
                    // process each command
                    foreach (KeyValuePair<string, ItemValueCollection> readCommandMap in readCommandItemCollectionMap)
                    {
                        // get the write command
                        IWriteCommand readCommand = this.GetWriteCommand(readCommandMap.Key);

                        if (readCommand != null)
                        {
                            // identify the parameters to each write command
                            foreach (RTSACPItemValue readCommandParameter in readCommand.GetParameters(readCommandMap.Value))
                            {
                                if (rtsACPItemCollection.Find(p => p.Tag == readCommandParameter.Tag) == null)
                                    rtsACPItemCollection.Add(readCommandParameter);
                            }
                        }
                        else
                        {
                            // A key with no write command is logged and its items produce no
                            // parameters.
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("rtsACPDataSource::GetrtsACPItemCollection: ReadCommand is not found for {0} ", readCommandMap.Key));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }


            return rtsACPItemCollection;
        }

        /// <summary>
        /// The Read operation reads the configured value and of all or a subset of items in an Item Collection.
        /// </summary>
        /// <inheritdoc/>
        /// <param name="context">Operation context</param>
        /// <param name="itemCollection">Item collection</param>
        /// <param name="resultCollection">RTSACP item value result collection</param>
        /// <param name="diagInfoCollection">Diagnostic info collection</param>
        /// <returns>Operation status</returns>
        private StatusCode ReadFromCache(OperationContext context, RTSACPItemCollection itemCollection,
                                        out RTSACPItemValueResultCollection resultCollection,
                                        out DiagnosticInfoCollection diagInfoCollection)
        {
            // Follows the device Read but fills values from the register cache, with one frame per
            // item; each item's bytes are taken from offset Tag.Index in its own frame's data
            // instead of a running offset.
            StatusCode statusCode = StatusCode.Good;

            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new RTSACPItemValueResultCollection();

            foreach (RTSACPItem item in itemCollection)
            {
                resultCollection.Add(new RTSACPItemValueResult(item.Tag));
                diagInfoCollection.Add(new DiagnosticInfo());
            }

            // One-item bundles give each item its own frame, so an item whose registers are not
            // cached gets a null value while the others are still filled.
            List<RTSACPItemCollection> rtsACPItemCollections = new List<RTSACPItemCollection>();
            RTSACPItemCollection rtsACPItemCollection = null;

            // create a separate bundle for each logic item
            foreach (RTSACPItem item in itemCollection)
            {
                rtsACPItemCollection = new RTSACPItemCollection();
                rtsACPItemCollections.Add(rtsACPItemCollection);

                rtsACPItemCollection.Add(item);
            }

            // Read each bundle individually
            foreach (RTSACPItemCollection RTSACPItemCollection in rtsACPItemCollections)
            {
                
                DiagnosticInfo info = null;
                RTSACPFrame resFrame = null;
                RTSACPFrame reqFrame = null;

                try
                {

                    reqFrame = _ReadFrameBuilder.BuildFrame(RTSACPItemCollection, EncryptionStarted);
                    // Checked after each frame is built: once polling is paused or stopped the
                    // method returns Good at once, leaving later items null.
                    if (!CanReadAndUpdate)
                        return StatusCode.Good;
                    statusCode = this.ReadFromCache(context, reqFrame, out resFrame, out info);

                    if (StatusCode.IsError(statusCode))
                    {
                        // An error status ends the loop, leaving the remaining items null.
                        break;
                    }

                    if (StatusCode.IsGood(statusCode) && resFrame != null &&
                        resFrame.Data != null)
                    {
                        // extract the memory segment from the buffer and set the value of the itemvalue result
                        foreach (RTSACPItem itemResult in RTSACPItemCollection)
                        {
                            int dataStreamIndex = itemResult.Tag.Index;

                            MemoryStream memstream = null;

                            try
                            {
                                // An offset or length beyond the frame data throws, leaving
                                // memstream null, so that item gets a null value.
                                memstream = new MemoryStream(resFrame.Data
                                                                , dataStreamIndex
                                                                , itemResult.Tag.Length);

                                // update the next address to be extracted
                                dataStreamIndex += itemResult.Tag.Length;
                            }
                            catch (Exception exx)
                            {
                                Log.ErrorException("Item Tag : " + itemResult.Tag.ToString(), exx);
                            }

                            resultCollection[resultCollection.IndexOf(itemResult.Tag.Name)].Value
                                = (memstream == null ? null : memstream.ToArray());
                        }
                    }
                }
                catch (ConfigurationException exx)
                {
                    Log.ErrorException("Failed to Read Data:", exx);
                }
            }

            return statusCode;
        }

        /// <summary>
        /// Read value
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="reqFrame">Frame request</param>
        /// <param name="resFrame">Frame response</param>
        /// <param name="info">Diagnostic info</param>
        /// <returns>Operation status</returns>
        private StatusCode ReadFromCache(OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo info)
        {
            // Builds a response frame as if the device had answered, copying addressing fields
            // from the request and taking the data from the register cache.
            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            info = null;

            // Read from the cached register map
            try
            {
                resFrame = new RTSACPFrame();

                resFrame.Address = reqFrame.Address;
                resFrame.SlaveAddress = reqFrame.SlaveAddress;
                resFrame.Function = reqFrame.Function;
                resFrame.Quantity = reqFrame.Quantity;

                // Bit 0x80 set in Function marks an error frame; the request's error code is
                // copied and no data is filled.
                if ((resFrame.Function & 0x80) == 0x80)
                {
                    resFrame.ErrorCode = reqFrame.ErrorCode;
                    resFrame.IsErrorFrame = true;
                }
                else
                {
                    // Two bytes per register, for example Quantity 5 gives DataCount 10; Quantity
                    // must stay below 128 for the count to fit in a byte.
                    resFrame.DataCount = (byte)(reqFrame.Quantity * sizeof(short));
                    resFrame.Data = GetDataFromMap(resFrame, out statusCode);
                }

                if (resFrame.Data != null)
                {
                    resFrame.DataLength = resFrame.Data.Length;
                }

                // A cache miss while polling is active reports communication status 1; a hit, or
                // any result once polling was cancelled, reports 0.
                if (StatusCode.IsError(statusCode) && CanReadAndUpdate)// skip fail count increment if user cancelled polling
                {
                    this.SetCommunicationStatus(1);
                }
                else
                {
                    this.SetCommunicationStatus(0);
                }
            }
            catch
            {
                statusCode = StatusCode.Bad;
            }

            return StatusCode.Good;
        }

        /// <summary>
        /// Read frequency collection based on frequency section
        /// </summary>
        /// <param name="sectionName">Section name</param>
        /// <returns>Observable configurable elements collection</returns>
        private ReadOnlyObservableConfigurationElementCollection GetReadFreqCollection(string sectionName)
        {
            // _FreqSection holds the last section looked up, so after GetRegisterRange it is
            // OneTimeFreqSection's entry; a missing section, one of another type or one without
            // children returns null, and that letter is then skipped in the polling sequence.
            _FreqSection = _PollingSection.GetElement(sectionName) as PollingFreqDefinition;

            if (_FreqSection != null && _FreqSection.Children != null && _FreqSection.Children.Count > 0)
            {
                return _FreqSection.GetChildren();
            }

            return null;
        }

        /// <summary>
        /// Get object collection
        /// </summary>
        /// <param name="frequencyName">Frequency name</param>
        /// <returns>Observable configurable elements collection</returns>
        private ReadOnlyObservableConfigurationElementCollection GetObjectCollection(string frequencyName)
        {
            // Maps a sequence letter to its register range group; an empty or unknown letter gives
            // null, which ReadPollingAlgorithmSequence skips.
            if (string.IsNullOrEmpty(frequencyName))
            {
                return null;
            }

            switch (frequencyName)
            {
                case "H":
                    {
                        return _HighFreqCollection;
                    }
                case "M":
                    {
                        return _MediumFreqCollection;
                    }
                case "L":
                    {
                        return _LowFreqCollection;
                    }
                case "O":
                    {
                        return _OneTimeReadCollection;
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Method to build read frame
        /// </summary>
        /// <param name="address">Address</param>
        /// <param name="noOfRegister">Number of register</param>
        /// <returns>Rtsacp's RTSACPFrame</returns>
        private RTSACPFrame BuildFrame(int address, int noOfRegister)
        {
            // Builds a function 1 request with a big-endian start address and register count; for
            // example address 0x0120 and 16 registers give Data bytes 0x01, 0x20, 0x00, 0x10.
            RTSACPFrame reqFrame = new RTSACPFrame();

            reqFrame.Function = (byte)1;
            reqFrame.Quantity = (short)noOfRegister;
            reqFrame.IsEncryptionOn = true;
            reqFrame.Data = new byte[4];
            reqFrame.Data[0] = (byte)(address >> 8);
            reqFrame.Data[1] = (byte)(address & 0xFF);
            reqFrame.Data[2] = (byte)(reqFrame.Quantity >> 8);
            reqFrame.Data[3] = (byte)(reqFrame.Quantity & 0xFF);

            return reqFrame;
        }

        /// <summary>
        /// Method to return VA register:Header + Data
        /// </summary>
        /// <param name="address">Register address</param>
        /// <returns>VARTSACPRegister</returns>
        private VARTSACPRegister GetRegister(short address)
        {
            // Linear search under the register lock; returns null when the address is not cached
            // yet. The entry returned is the live cache object, so its Data can change after the
            // lock is released.
            VARTSACPRegister foundRegister = null;

            lock (_VARTSACPRegisterReadObject)
            {
                foundRegister = _VARTSACPRegisters.Where(R => R.Address == address).FirstOrDefault();
            }

            return foundRegister;
        }

        /// <summary>
        /// Method to write/update value
        /// </summary>
        /// <param name="subscriptionName">Subscription name</param>
        /// <param name="collection">Observable configurable elements collection</param>
        /// <returns>Operation status</returns>
        private StatusCode ReadAndUpdateObjectValues(string subscriptionName, ReadOnlyObservableConfigurationElementCollection collection)
        {
            // Reads each configured range of one frequency group from the device and stores every
            // two-byte register in the cache; returns the last range's status, and a failing range
            // pauses polling.
            StatusCode statusCode = StatusCode.Good;

            try
            {
                //skip if OneTimeRead already completed
                if (subscriptionName.Equals("O") && _OneTimeReadCompleted)
                    return statusCode;


                // Stop, pause or an earlier error ends the loop before the next range is
                // requested, so a pause takes effect between ranges.
                foreach (IConfigurationElement element in collection)//Frequency Group H,M,L
                {
                    PollingRangeDefinition pollingRange = (PollingRangeDefinition)element;

                    //Break If user cancel the polling (or) read failed
                    if ((_StopPollingThread || PausePollingThread || StatusCode.IsError(statusCode)))
                    {
                        break;
                    }

                    if (StatusCode.IsError(statusCode))
                    {
                        return statusCode;
                    }

                    // read the data
                    RTSACPFrame resFrame = null;
                    DiagnosticInfo info = null;
                    // The count includes both ends: StartAddress 100 and EndAddress 109 request 10
                    // registers.
                    RTSACPFrame readFrame = BuildFrame(pollingRange.StartAddress, (pollingRange.EndAddress - pollingRange.StartAddress + 1));

                    //read the block of data between stratAddress and EndAddress
                    statusCode = base.Read(new OperationContext(), readFrame, out resFrame, out info);

                    // Waits 50 ms after every range request, whether it succeeded or not.
                    System.Threading.Thread.Sleep(50);

                    if (StatusCode.IsGood(statusCode) && resFrame != null && resFrame.Data != null)
                    {
                        // regIndex moves two bytes per address; with StartAddress 100, address 100
                        // takes bytes 0–1 and address 101 bytes 2–3.
                        int regIndex = 0;

                        // read the number of registers indicated by the read frame
                        for (int address = pollingRange.StartAddress; address <= pollingRange.EndAddress; address++, regIndex += 2)//increment by 2 since data is 2byte (short) by default
                        {

                            // get the particular register from the register list
                            VARTSACPRegister register = GetRegister((short)address);

                            //make sure that result data is not empty, to avoud index out of bound / nullrefrence exception
                            //Adding New register

                            if (register == null && resFrame.Data != null && resFrame.Data.Length > regIndex)
                            {
                                // The first time an address is seen, a new entry with its own
                                // two-byte buffer is added.
                                register = new VARTSACPRegister();
                                register.Address = (short)address;
                                register.Data = new byte[2];
                                Array.Copy(resFrame.Data, regIndex, register.Data, 0, 2);//assuming that data arrive with address 00 00 01 xx xx 00

                                lock (_VARTSACPRegisterReadObject)
                                {
                                    _VARTSACPRegisters.Add(register);
                                }

                                continue;
                            }

                            //Update the Exisiting register
                            if (resFrame.Data != null && resFrame.Data.Length > regIndex)
                            {
                                // Existing entries are updated in place, so holders of the entry
                                // from GetRegister see the new bytes; addresses past the end of a
                                // short response keep their previous cached bytes.
                                Array.Copy(resFrame.Data, regIndex, register.Data, 0, 2);//assuming that data arrive with address 00 00 01 xx xx 00

                                lock (_VARTSACPRegisterReadObject)
                                {
                                    _VARTSACPRegisters.Where(R => R.Address == register.Address).FirstOrDefault().Data = register.Data;
                                }
                            }
                        }
                    }
                    else if (StatusCode.IsError(statusCode))
                    {
                        // A failed range pauses polling, disables reading and ends the loop;
                        // ReadPollingAlgorithmSequence then sees the error and stops, and only
                        // StartPolling resumes.
                        Log.Debug(string.Format("Failed to read data for register range {0} - {1}", pollingRange.StartAddress, pollingRange.EndAddress));

                        lock (_VARTSACPRegisterReadObject)
                        {
                            PausePollingThread = true;
                            CanReadAndUpdate = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return statusCode;
        }

        /// <summary>
        /// COnstructs item collection to be monitored
        /// </summary>
        private void ListMonitoringItems()
        {
            // Loads the monitor section once and builds one item list per publishing letter from
            // each subscription's child names; lists already built are never rebuilt.
            if (_StatusMonitorVariableSection == null)
            {
                _StatusMonitorVariableSection = RTSACPConfiguration.GetSection("monitorVariableSection");
            }

            if (_StatusMonitorVariableSection != null && _StatusMonitorVariableSection.Children != null && _StatusMonitorVariableSection.Children.Count > 0)
            {
                _StatusMonitorVariableSection.Children.ToList().ForEach(SD =>
                {
                    // Each child is expected to be a SubscriptionDefinition; any other type leaves
                    // subscription null and the next line throws.
                    SubscriptionDefinition subscription = SD as SubscriptionDefinition;

                    // A second subscription with a letter already loaded is ignored because its
                    // list is no longer null.
                    if (subscription.PublishingName.Equals("H") && _HighFreqItemsToRead == null)
                    {
                        _HighFreqItemsToRead = new ItemCollection();
                        subscription.Children.ToList().ForEach(SI =>
                        {
                            _HighFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                    else if (subscription.PublishingName.Equals("M") && _MediumFreqItemsToRead == null)
                    {
                        _MediumFreqItemsToRead = new ItemCollection();
                        subscription.Children.ToList().ForEach(SI =>
                        {
                            _MediumFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                    else if (subscription.PublishingName.Equals("L") && _LowFreqItemsToRead == null)
                    {
                        _LowFreqItemsToRead = new ItemCollection();
                        subscription.Children.ToList().ForEach(SI =>
                        {
                            _LowFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                    else if (subscription.PublishingName.Equals("O") && _OneTimeFreqItemsToRead == null)
                    {
                        _OneTimeFreqItemsToRead = new ItemCollection();
                        subscription.Children.ToList().ForEach(SI =>
                        {
                            _OneTimeFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }

                });
            }
        }

        /// <summary>
        /// Polling algorithm thread implementation
        /// </summary>
        private void PollingAlgorithmThread()
        {
            // An exception ends the thread after logging; the next StartPolling then finds it not
            // alive and starts a new one.
            try
            {

                // Loops until _StopPollingThread is set; while paused it sleeps 30 ms per turn
                // instead of reading, and GC.Collect runs after every turn, paused or not.
                while (!_StopPollingThread)
                {
                    if (!_PausePollingThread)
                    {
                        ReadPollingAlgorithmSequence();
                    }
                    else
                    {
                        _IsRunning = false;
                        Thread.Sleep(30);
                    }
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error in PollingAlgorithmThread method",ex);
            }
        }

        /// <summary>
        /// Gets the requested register data from the cached register map
        /// </summary>
        /// <param name="resFrame">Response frame</param>
        /// <param name="statusCode">Status code</param>
        /// <returns>Data from map</returns>
        private byte[] GetDataFromMap(RTSACPFrame resFrame, out StatusCode statusCode)
        {
            // Copies consecutive cached registers starting at resFrame.Address into a
            // DataCount-byte buffer; for example Address 200 with DataCount 6 copies registers
            // 200, 201 and 202 into bytes 0–5.
            statusCode = StatusCode.Bad;

            byte[] data = new byte[resFrame.DataCount];

            short startAddressFromReadFrame = resFrame.Address;

            int index = 0;

            try
            {
                for (int resCount = 0; resCount < resFrame.DataCount; )
                {
                    VARTSACPRegister register = GetRegister(startAddressFromReadFrame);

                    if (register != null && register.Data != null)
                    {
                        Array.Copy(register.Data, 0, data, index, 2);//assume that data is ushort
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Value is not available for register " + startAddressFromReadFrame);
                        // One missing register returns null for the whole frame with status Bad;
                        // with DataCount 0 the loop never runs and an empty array is returned with
                        // status still Bad.
                        return null;
                    }

                    startAddressFromReadFrame += 1;
                    resCount += 2;
                    index += 2;
                    statusCode = StatusCode.Good;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return data;
        }

        /// <summary>
        /// Loads the register ranges of each polling frequency
        /// </summary>
        private void GetRegisterRange()
        {
            // Loads pollingSection once and fills only groups still null, so a group whose section
            // was missing is looked up again on the next Initialize.
            if (_PollingSection == null)
            {
                _PollingSection = RTSACPConfiguration.GetSection("pollingSection");
            }

            if (_PollingSection != null && _PollingSection.Children != null && _PollingSection.Children.Count > 0)
            {
                // H
                if (_HighFreqCollection == null)
                {
                    _HighFreqCollection = GetReadFreqCollection("HighFreqSection");
                }

                // M
                if (_MediumFreqCollection == null)
                {
                    _MediumFreqCollection = GetReadFreqCollection("MediumFreqSection");
                }

                // L
                if (_LowFreqCollection == null)
                {
                    _LowFreqCollection = GetReadFreqCollection("LowFreqSection");
                }

                // O
                if (_OneTimeReadCollection == null)
                {
                    _OneTimeReadCollection = GetReadFreqCollection("OneTimeFreqSection");
                }
            }
        }

        /// <summary>
        /// Runs one polling sequence over all frequency groups
        /// </summary>
        private void ReadPollingAlgorithmSequence()
        {
            try
            {
                // Fixed order: each sequence visits H four times, M twice, and L and O once each;
                // O comes first but is read from the device only until OneTimeReadCompleted is
                // set.
                string[] freqList = "O,H,H,M,H,H,M,L".Split(',');//Default

                if (freqList != null && freqList.Length > 0)
                {
                    foreach (string freq in freqList)
                    {
                        ReadOnlyObservableConfigurationElementCollection freqCollection = GetObjectCollection(freq);
                        
                        // Letters with no configured ranges are skipped entirely, including their
                        // cache publish.
                        if (freqCollection != null)
                        {
                            // A device error or cleared CanReadAndUpdate ends the sequence before
                            // the completion events, so an interrupted first sequence leaves
                            // OneTimeReadCompleted false and group O is read again after the next
                            // start.
                            if (StatusCode.IsError(this.ReadAndUpdateObjectValues(freq, freqCollection))||!CanReadAndUpdate)
                            {
                                CanReadAndUpdate = false;
                                PausePollingThread = true;

                                return;
                            }
                            else
                            {
                                // Publishes the group's items from cache right after its ranges
                                // were refreshed, then waits 100 ms before the next group.
                                ReadAndUpdateFromCache(freq);
                                Thread.Sleep(100);
                            }
                        }
                    }

                    //Raise the Event when auto stop is true
                    if (_IsAutoStopAfterOneCompleRead) //Raise the Event after complete read
                    {
                        // Raised after every complete sequence while the flag is on, then polling
                        // pauses; the flag stays set until UpdateAutoStopStatus or PausePolling
                        // changes it.
                        if (ValueUpdatedEvent != null)
                            ValueUpdatedEvent("IsAutoStopAfterOneCompleRead", null);

                        PausePollingThread = true;
                    }

                    // Raised after the first complete sequence, and again only after
                    // UpdateOneTimeReadStatus(false) or PausePolling clears the flag.
                    if (!_OneTimeReadCompleted )//Raise The Event after complete read
                    {
                        OneTimeReadCompleted = true;

                        if (ValueUpdatedEvent!=null)
                            ValueUpdatedEvent("IsOneTimeReadCompleted",null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        private void ReadAndUpdateFromCache(string subscriptionName)
        {
            // Reads the group's monitored items through the public Read with Source.Cache, so
            // values come from the register cache, and raises ItemValueResultUpdatedEvent only
            // when the overall status is good.
            ItemCollection itemToRead = GetItemCollection(subscriptionName);

            // Skipped when reading is disabled, when the letter has no monitored items, or for O
            // once its items were published.
            if (!CanReadAndUpdate || itemToRead == null || (_OneTimeReadUpdateCompleted && subscriptionName.Equals("O")) )
                return;

            ItemValueResult[] itemValueResultCollection;
            DiagnosticInfo[] diagInfoCollection;
            OperationContext OpContxt = new OperationContext();
            OpContxt.Source = Source.Cache;
            if (StatusCode.IsGood(Read(OpContxt, itemToRead, out itemValueResultCollection, out diagInfoCollection)))
            {
                if (ItemValueResultUpdatedEvent != null)
                {
                    ItemValueResultUpdatedEvent(itemValueResultCollection);
                }
            }

            // Marked even when the read failed, so the one-time items are tried from cache only
            // once per polling thread start.
            if (!_OneTimeReadUpdateCompleted && subscriptionName.Equals("O"))
                OneTimeReadUpdateCompleted = true;

        }

        /// <summary>
        /// Same letter mapping as GetObjectCollection, returning the monitored item lists instead
        /// of the register ranges.
        /// </summary>
        private ItemCollection GetItemCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName))
            {
                return null;
            }

            switch (frequencyName)
            {
                case "H":
                    {
                        return _HighFreqItemsToRead;
                    }
                case "M":
                    {
                        return _MediumFreqItemsToRead;
                    }
                case "L":
                    {
                        return _LowFreqItemsToRead;
                    }
                case "O":
                    {
                        return _OneTimeFreqItemsToRead;
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        #endregion Private Methods

        #region Dispose
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="isDisposable">true to release both managed and unmanaged resources; false to release only unmanaged resources</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The polling thread is ended first, before the collections it reads are disposed.
                if (_PollingThread != null)
                {
                    if (_PollingThread.IsAlive)
                    {
                        _PollingThread.Abort();
                    }

                    _PollingThread = null;
                }

                if (_HighFreqCollection != null)
                {
                    _HighFreqCollection.Dispose();
                    _HighFreqCollection = null;
                }

                if (_MediumFreqCollection != null)
                {
                    _MediumFreqCollection.Dispose();
                    _MediumFreqCollection = null;
                }

                if (_LowFreqCollection != null)
                {
                    _LowFreqCollection.Dispose();
                    _LowFreqCollection = null;
                }

                //One time Reads
                if (_OneTimeReadCollection != null)
                {
                    _OneTimeReadCollection.Dispose();
                    _OneTimeReadCollection = null;
                }


                // Sections are disposed after the collections taken from them.
                if (_FreqSection != null)
                {
                    _FreqSection.Dispose();
                    _FreqSection = null;
                }

                if (_PollingSection != null)
                {
                    _PollingSection.Dispose();
                    _PollingSection = null;
                }

                if (_HighFreqItemsToRead != null)
                {
                    _HighFreqItemsToRead.Dispose();
                    _HighFreqItemsToRead = null;
                }

                if (_MediumFreqItemsToRead != null)
                {
                    _MediumFreqItemsToRead.Dispose();
                    _MediumFreqItemsToRead = null;
                }

                if (_LowFreqItemsToRead != null)
                {
                    _LowFreqItemsToRead.Dispose();
                    _LowFreqItemsToRead = null;
                }
            }

            // The base class is disposed last, after this class's own resources.
            base.Dispose(isDisposable);
        }
        #endregion Dispose
    }
}
