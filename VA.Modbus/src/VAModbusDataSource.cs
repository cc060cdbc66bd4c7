/*
 * Extends the Modbus data source with a background poller that reads configured register ranges
 * from the device into an in-memory register cache and then republishes subscribed item values
 * from that cache. It also provides the write, read and firmware-download paths. Initialize loads
 * the high, medium, low and one-time range collections. StartPolling builds the matching item
 * lists and starts a thread that repeats the fixed sequence O,H,H,M,H,H,M,L: each step refreshes
 * the cache with ReadAndUpdateRegisterValues, then pushes values out through Read with a cache
 * source and ItemValueResultUpdatedEvent. Read resolves items into read commands and Modbus items,
 * takes raw bytes from the device or from frames rebuilt out of the cache, and applies per-model
 * adjustments. The register list is shared between the poller and readers under one lock, and the
 * stop, pause, one-time and auto-stop flags are shared between the thread and the public control
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Util;
using System.Diagnostics;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using PRINENOR.Core;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Public Class VAModbusDataSource : ModbusDataSource
    /// </summary>
    public partial class VAModbusDataSource : ModbusDataSource
    {
        #region Data Members
        private object _ReadObject = new object();
        /// <summary>
        /// Guards _VAModbusRegisters. GetRegister, the add and update steps in
        /// ReadAndUpdateRegisterValues, and the failure branch that pauses polling all take this
        /// lock, because the polling thread writes the list while cache reads on other threads look
        /// registers up.
        /// </summary>
        private object _VAModbusRegisterReadObject = new object();
        /// <summary>
        /// Each of these lock objects guards exactly one flag through its matching property below.
        /// Reads and writes of a single flag are serialized between the polling thread and callers,
        /// but two flags are never updated together atomically.
        /// </summary>
        private object _OneTimeReadObject = new object();
        private object _IsAutoStopReadObject = new object();
        private object _PausePollingThreadReadObject = new object();
        private object _IsRunningReadObject = new object();
        private object _CanReadAndUpdateObject = new object();

        /// <summary>
        /// Starts true. When false, ReadFromCache returns before touching the cache, and
        /// ReadPollingAlgorithmSequence treats it as a failed pass and pauses. StartPolling sets it
        /// back to true, while Disconnect, PausePolling, StopPolling and read failures clear it.
        /// </summary>
        private bool _CanReadAndUpdate = true;

        /// <summary>
        /// Range lists from the polling section, one per subscription letter (H, M, L, O).
        /// GetRegisterRange fills them once, and GetRegisterCollection hands them out by letter. A
        /// list stays null when its section is absent, and the poller then skips that letter.
        /// </summary>
        ReadOnlyObservableConfigurationElementCollection _HighFreqCollection;
        ReadOnlyObservableConfigurationElementCollection _MediumFreqCollection;
        ReadOnlyObservableConfigurationElementCollection _LowFreqCollection;
        ReadOnlyObservableConfigurationElementCollection _OneTimeReadCollection;
        /// <summary>
        /// The background poller. StartPolling only replaces it when it is null or has already
        /// exited, and Dispose aborts it if it is still alive.
        /// </summary>
        Thread _PollingThread;
        /// <summary>
        /// _PollingSection caches the "pollingSection" lookup. _FreqSection is overwritten by every
        /// GetReadFreqCollection call, so afterwards it holds the last section looked up.
        /// </summary>
        SOLRELIO.Configuration.Section _PollingSection;
        PollingFreqDefinition _FreqSection;
        /// <summary>
        /// Cached "monitorVariableSection" whose subscription children name the items published for
        /// each letter.
        /// </summary>
        SOLRELIO.Configuration.Section _StatusMonitorVariableSection;
        /// <summary>
        /// Item lists per subscription letter. ListMonitoringItems builds each one at most once,
        /// and ReadAndUpdateFromCache reads it through GetItemCollection to decide which items to
        /// publish after each cache refresh.
        /// </summary>
        ItemCollection _HighFreqItemsToRead;
        ItemCollection _MediumFreqItemsToRead;
        ItemCollection _LowFreqItemsToRead;
        ItemCollection _OneTimeFreqItemsToRead;
        /// <summary>
        /// Loop condition of PollingAlgorithmThread. It is a plain field with no lock, set by
        /// StartPolling, Disconnect and PausePolling.
        /// </summary>
        bool _StopPollingThread;
        /// <summary>
        /// Register cache with one entry per 16-bit address, holding two data bytes each.
        /// StartPolling replaces it with an empty list only when it starts a new thread, so
        /// restarting a live poller keeps the cached values.
        /// </summary>
        List<VAModbusRegister> _VAModbusRegisters;

        /// <summary>
        /// Once true, ReadAndUpdateRegisterValues skips the "O" ranges.
        /// ReadPollingAlgorithmSequence sets it after the first complete pass, and
        /// UpdateOneTimeReadStatus or PausePolling can clear it so the one-time ranges are read
        /// again.
        /// </summary>
        private bool OneTimeReadCompleted
        {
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
        /// ReadPollingAlgorithmSequence reads this backing field directly rather than through the
        /// locked property.
        /// </summary>
        private bool _OneTimeReadCompleted;

        /// <summary>
        /// When true, the next complete polling pass raises ValueUpdatedEvent with
        /// "IsAutoStopAfterOneCompleRead" and then pauses the thread. UpdateAutoStopStatus sets it,
        /// and PausePolling clears it.
        /// </summary>
        private bool IsAutoStopAfterOneCompleRead
        {
            get 
            {
                lock(_IsAutoStopReadObject)
                {
                    return _IsAutoStopAfterOneCompleRead;
                }
            }
            set 
            {
                lock(_IsAutoStopReadObject)
                {
                    _IsAutoStopAfterOneCompleRead = value;
                }

            }
        }
        /// <summary>
        /// ReadPollingAlgorithmSequence also reads this backing field directly.
        /// </summary>
        private bool _IsAutoStopAfterOneCompleRead;

        /// <summary>
        /// While true, the polling thread idles in 30 ms steps instead of running the sequence, and
        /// the range loop in ReadAndUpdateRegisterValues stops at its next range.
        /// </summary>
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
        private bool _PausePollingThread;

        /// <summary>
        /// The polling thread writes the backing field to false directly while it idles in the
        /// paused state.
        /// </summary>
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
        private bool _IsRunning;

        /// <summary>
        /// Locked wrapper around _CanReadAndUpdate. Its rules are given on that field.
        /// </summary>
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
        /// Guards OneTimeReadUpdateCompleted.
        /// </summary>
        private object _OneTimeReadUpdateObject = new object();

        /// <summary>
        /// Set after the first cache publish of the "O" items. StartPolling clears it whenever it
        /// starts a new polling thread.
        /// </summary>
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
        private bool _OneTimeReadUpdateCompleted;

        #endregion Data Members

        #region Constructors

        #region VAModbusDataSource
        /// <summary>
        /// Constructor of VAModbusDataSource
        /// </summary>
        public VAModbusDataSource()
        {           
        }
        #endregion
        #region VAModbusDataSource(NamedProperties connectionProperties)
        /// <summary>
        /// VAModbusDataSource(NamedProperties connectionProperties) : base(connectionProperties)
        /// </summary>
        public VAModbusDataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
           
        }
        #endregion

        #endregion Constructors

        #region Methods

        #region Initialize

        /// <summary>
        /// Loads the polling range collections only when the base initialization reports a good
        /// status. On a null or non-good result nothing is loaded and that result is passed
        /// straight back, so the poller later finds no ranges.
        /// </summary>
        public override DiagnosticInfo Initialize()
        {
            DiagnosticInfo diagnosticInfo = base.Initialize();
            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
            {
                GetRegisterRange();
            }
            return diagnosticInfo;
        }
        #endregion

        #region WriteFC100
        /// <summary>
        /// Adapter for the array-based signature. It delegates to the overload with an out
        /// DiagnosticInfoCollection and discards the collection it produces, so the caller's
        /// diagnosticInfoCollection array is left as passed in.
        /// </summary>
        public override StatusCode WriteFC100(OperationContext context, int requestMsgId, int programType, ref FWDResponseResult itemResults, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            DiagnosticInfoCollection diagnosticInfoMsg = null;
            return WriteFC100(context, requestMsgId, programType, ref itemResults, out diagnosticInfoMsg);
        }

        #endregion

        #region WriteFC100Upgrade
        /// <summary>
        /// Adapter with the same shape as the one above, but for a load-block transfer. The
        /// diagnostics from the delegated call are dropped.
        /// </summary>
        public override StatusCode WriteFC100Upgrade(OperationContext context, int requestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult itemResults, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            DiagnosticInfoCollection diagnosticInfoMsg = null;
            return WriteFC100Upgrade(context, requestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade, ref itemResults, out diagnosticInfoMsg);
        }
        #endregion

        #region WriteFC100(OperationContext,int,int,ref int[],out DiagnosticInfoCollection)
        public override StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult ItemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            DiagnosticInfo diagnosticInfo = null;
            ModbusFrame requestModbusFrame = null;
            ModbusFrame responseModbusFrame = null;
            StatusCode statusCode = StatusCode.Bad;
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            #region Build and send write frame
            // The slave address is narrowed through short before being widened back to int for the
            // frame builder.
            requestModbusFrame = _WriteFrameBuilder.BuildFrameForCCMFWD((int)(short)this.Address, RequestMsgId, ProgramType);
            // The base call sends the request frame and returns the response frame together with
            // its own status.
            statusCode = base.WriteFC100(context, requestModbusFrame, out responseModbusFrame, out diagnosticInfo);
            #endregion
            #region Frame Repsonse Processing           

            // The header fields below are copied for every message ID, but only when the exchange
            // succeeded with a response. Otherwise ItemResultCollection keeps whatever it held
            // before the call.
            if (responseModbusFrame != null && StatusCode.IsGood(statusCode))
            {
                ItemResultCollection.UNLOCK_KEY_1 = responseModbusFrame.UNLOCK_KEY_1;
                ItemResultCollection.UNLOCK_KEY_2 = responseModbusFrame.UNLOCK_KEY_2;
                ItemResultCollection.UNLOCK_KEY_3 = responseModbusFrame.UNLOCK_KEY_3;
                ItemResultCollection.UNLOCK_KEY_4 = responseModbusFrame.UNLOCK_KEY_4;
                ItemResultCollection.MessageID = responseModbusFrame.MessageID;
                ItemResultCollection.SlaveAddress = (int)responseModbusFrame.SlaveAddress;
                ItemResultCollection.FunctionCode = (int)responseModbusFrame.FunctionCode;
                ItemResultCollection.ComputedCRC = responseModbusFrame.ComputedCRC;
                ItemResultCollection.FrameCRC = responseModbusFrame.frameCRC;

                // For message ID 0x2 the response additionally carries mode status, the bootloader
                // and application sizes, the part ID and the build date and time of both images.
                if (responseModbusFrame.MessageID == 0x2)
                {
                    ItemResultCollection.ModeStatus = responseModbusFrame.ModeStatus;
                    ItemResultCollection.BootloaderSize = responseModbusFrame.BootloaderSize;
                    ItemResultCollection.ApplicationSize = responseModbusFrame.ApplicationSize;
                    ItemResultCollection.PartID = responseModbusFrame.PartID;
                    ItemResultCollection.ApplicationBuildDate = responseModbusFrame.ApplicationBuildDate;
                    ItemResultCollection.BootloaderBuildDate = responseModbusFrame.BootloaderBuildDate;
                    ItemResultCollection.ApplicationBuildTime = responseModbusFrame.ApplicationBuildTime;
                    ItemResultCollection.BootloaderBuildTime = responseModbusFrame.BootloaderBuildTime;
                }

                // For message ID 0x0D the response carries header and computed CRCs for both the
                // bootloader and the application, so the caller can compare each pair.
                if (responseModbusFrame.MessageID == 0x0D)
                {
                    ItemResultCollection.BootloaderHeaderCRC = responseModbusFrame.BootloaderHeaderCRC;
                    ItemResultCollection.BootloaderComputedCRC = responseModbusFrame.BootloaderComputedCRC;
                    ItemResultCollection.ApplicationHeaderCRC = responseModbusFrame.ApplicationHeaderCRC;
                    ItemResultCollection.ApplicationComputedCRC = responseModbusFrame.ApplicationComputedCRC;
                }
            }
            #endregion
            return statusCode;
        }
        #endregion

        #region PWG 5118010
        /// <summary>
        /// PWG 5118010
        /// </summary>
        public override StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool isApplicationupgrade, ref FWDResponseResult ItemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            DiagnosticInfo diagnosticInfo = null;
            ModbusFrame requestModbusFrame = null;
            ModbusFrame responseModbusFrame = null;
            StatusCode statusCode = StatusCode.Bad;
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            #region Build and send write frame
            // The load-block frame carries the data bytes, the next target address, the
            // dummy-operation flag and the application-versus-bootloader flag exactly as passed
            // in.
            requestModbusFrame = _WriteFrameBuilder.BuildFrameForCCMFWDLoadBlock((int)(short)this.Address, RequestMsgId, loadBlock, nextAddress, dummyOperation, isApplicationupgrade);
            statusCode = base.WriteFC100(context, requestModbusFrame, out responseModbusFrame, out diagnosticInfo);
            #endregion

            #region Frame Repsonse Processing

            // Unlike WriteFC100, this path also requires the caller's result object to be
            // non-null. The header fields are copied for any good response.
            if (responseModbusFrame != null && ItemResultCollection != null && StatusCode.IsGood(statusCode))
            {
                ItemResultCollection.UNLOCK_KEY_1 = responseModbusFrame.UNLOCK_KEY_1;
                ItemResultCollection.UNLOCK_KEY_2 = responseModbusFrame.UNLOCK_KEY_2;
                ItemResultCollection.UNLOCK_KEY_3 = responseModbusFrame.UNLOCK_KEY_3;
                ItemResultCollection.UNLOCK_KEY_4 = responseModbusFrame.UNLOCK_KEY_4;
                ItemResultCollection.MessageID = responseModbusFrame.MessageID;

                // Only message ID 0x06 carries the final, previous and next load-block addresses,
                // the block status and the CRC pair. Other responses leave those fields of the
                // result unchanged.
                if (responseModbusFrame.MessageID == 0x06)
                {
                    ItemResultCollection.FinalAddress = responseModbusFrame.FinalAddress;
                    ItemResultCollection.PreviousAddress = responseModbusFrame.PreviousAddress;
                    ItemResultCollection.NextAddress = responseModbusFrame.NextLoadBlockAddress;
                    ItemResultCollection.LoadBlockStatus = responseModbusFrame.LoadBlockStatus;
                    ItemResultCollection.ComputedCRC = responseModbusFrame.ComputedCRC;
                    ItemResultCollection.FrameCRC = responseModbusFrame.frameCRC;
                }
            }
            #endregion
            return statusCode;
        }
        #endregion

        #region public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] itemResults, ref DiagnosticInfo[] diagnosticInfoCollection)
        /// <summary>
        /// Items whose configured WriteCommand is "WriteCommand" are expanded into Modbus register
        /// items and written through the ModbusItemValueCollection overload. Every other item goes
        /// through base.Write. Results and diagnostics are placed at each item's own position in
        /// itemsToWrite.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] itemResults, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            // Both arrays are sized to the input. A slot is left null when no path produces a
            // result for that item, for example when its definition lookup failed in
            // GetWriteCommandItemsMap.
            itemResults = new ItemResult[itemsToWrite.Count];
            diagnosticInfoCollection = new DiagnosticInfo[itemsToWrite.Count];

            Dictionary<string, ItemValueCollection> writeCommandItemCollectionMap = GetWriteCommandItemsMap(itemsToWrite);
            ModbusItemValueCollection modbusItemValueCollection = null;
            ModbusItemResultCollection modbusItemResultCollection = null;
            // An empty map means every definition lookup failed or there were no items at all. The
            // method then returns Bad with all result slots null.
            if (writeCommandItemCollectionMap == null || writeCommandItemCollectionMap.Count <= 0)
                return statusCode;

            if (writeCommandItemCollectionMap.Keys.Any(key => key == "WriteCommand"))
            {
                {
                    modbusItemValueCollection = GetModbusItemsFromWriteCommands(writeCommandItemCollectionMap);
                    DiagnosticInfoCollection modbusDiagnosticInfoCollection = null;
                    statusCode = Write(context, modbusItemValueCollection, out modbusItemResultCollection, out modbusDiagnosticInfoCollection);

                    // A Bad status from the batched write ends the method before any other items
                    // are written.
                    if (statusCode.Equals(StatusCode.Bad.Code)) return statusCode;
                    foreach (ItemValue itemToWrite in itemsToWrite)
                    {
                        // Results are matched to inputs by tag name. Index is the position in the
                        // Modbus result list, and the diagnostic at that same position is copied
                        // into the slot of the input item.
                        if (modbusItemResultCollection.Any(tags => tags.Tag.Name == itemToWrite.Name))
                        {
                            int Index = modbusItemResultCollection.IndexOf(itemToWrite.Name);
                            ModbusItemResult modbusItemResult = modbusItemResultCollection[modbusItemResultCollection.IndexOf(itemToWrite.Name)];
                            ItemResult itemResult = new ItemResult()
                            {
                                Name = itemToWrite.Name,
                                StatusCode = (StatusCode)modbusItemResult.StatusCode
                            };
                            itemResults.SetValue(itemResult, itemsToWrite.IndexOf(itemToWrite));
                            diagnosticInfoCollection[itemsToWrite.IndexOf(itemToWrite)] = modbusDiagnosticInfoCollection[Index];
                        }
                    }
                }
            }
            // Decides whether anything remains for base.Write. When a "WriteCommand" group exists,
            // at least one other key is needed; otherwise any key will do. For example, keys
            // {WriteCommand, X} give 2 > 1 and write, while keys {WriteCommand} alone skip this
            // block.
            if (writeCommandItemCollectionMap.Keys.Any(key => key == "WriteCommand") ? writeCommandItemCollectionMap.Keys.Count() > 1 : writeCommandItemCollectionMap.Keys.Count > 0)
            {
                // After a batched write, only the items not answered by name in the Modbus results
                // are sent to base.Write. If no Modbus items were produced, the whole input goes
                // to base.Write instead, which receives the caller's arrays by ref.
                if (modbusItemValueCollection != null && modbusItemValueCollection.Count > 0)
                {
                    ItemValueCollection itemsToWriteNew = new ItemValueCollection();
                    itemsToWrite.ToList().ForEach((ItemValue itemToWrite) =>
                    {
                        if (!modbusItemResultCollection.Any(tags => tags.Tag.Name == itemToWrite.Name))
                        {
                            itemsToWriteNew.Add(itemToWrite);
                        }
                    });
                    ItemResult[] itemResult_New = new ItemResult[itemsToWriteNew.Count()];
                    DiagnosticInfo[] diagnosticInfoCollection_New = new DiagnosticInfo[itemsToWriteNew.Count()];
                    statusCode = base.Write(context, itemsToWriteNew, ref itemResult_New, ref diagnosticInfoCollection_New);

                    // A Bad result here returns before the partial results are copied, so the
                    // base-write slots stay as they were.
                    if (statusCode == StatusCode.Bad.Code) return statusCode;

                    for (int counter = 0; counter < itemsToWriteNew.Count(); counter++)
                    {
                        // The target slot is the first input item with the same name, so items
                        // with duplicate names all map to the position of the first one.
                        int index = itemsToWrite.IndexOf(
                                                 itemsToWrite.Where(item => item.Name == itemsToWriteNew[counter].Name).FirstOrDefault());
                        itemResults[index] = itemResult_New[counter];
                        diagnosticInfoCollection[index] = diagnosticInfoCollection_New[counter];
                    }

                }
                else
                    statusCode = base.Write(context, itemsToWrite, ref itemResults, ref diagnosticInfoCollection);
            }

            // Takes the value text of the first item named "VA_Tag", or an empty string if there
            // is none. TagChangedEvent is raised only when the overall status is good and that
            // text is non-empty.
            string vaTag = itemsToWrite != null && itemsToWrite.Any(item => item.Name.Equals("VA_Tag")) ? itemsToWrite.Where(item => item.Name.Equals("VA_Tag")).First().Value.ToString() : string.Empty;
            if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(vaTag))
            {
                if (TagChangedEvent != null)
                {
                    TagChangedEvent(ConnectionProperties, "VA_Tag", vaTag);
                }
            }

            return statusCode;
        }
        #endregion

        #region public override StatusCode Write(OperationContext context, ModbusItemValueCollection modbusItemValueCollection, out ModbusItemResultCollection modbusItemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        /// <summary>
        /// Every input item starts as BadNotWritable in both output lists, at the same position as
        /// in the input. Items are then grouped by location type, sorted by address and split into
        /// runs of consecutive addresses, and each run is sent as one write frame.
        /// </summary>
        public override StatusCode Write(OperationContext context, ModbusItemValueCollection modbusItemValueCollection, out ModbusItemResultCollection modbusItemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)

        {
            StatusCode statusCode = StatusCode.Bad;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            modbusItemResultCollection = new ModbusItemResultCollection();
            Dictionary<LocationType, List<ModbusItemValue>> locationDictionary = new Dictionary<LocationType, List<ModbusItemValue>>();

            foreach (ModbusItemValue modbusItem in modbusItemValueCollection)
            {
                modbusItemResultCollection.Add(new ModbusItemResult(modbusItem.Tag) { StatusCode = FDAStatusCodes.BadNotWritable });
                diagnosticInfoCollection.Add(new DiagnosticInfo() { StatusCode = new StatusCode(FDAStatusCodes.BadNotWritable) });

                try
                {
                    // Building a group key can fail if a tag throws. The item is then logged and
                    // left out of every run, but it keeps its BadNotWritable result.
                    if (!locationDictionary.ContainsKey(modbusItem.Tag.LocationType)) locationDictionary.Add(modbusItem.Tag.LocationType, new List<ModbusItemValue>());

                    locationDictionary[modbusItem.Tag.LocationType].Add(modbusItem);
                }
                catch (Exception ex)
                {
                    Log.ErrorException(string.Empty, ex);
                }
            }
            //clubbing items with same location type (Holding Register etc.,) and consecutive address to have single request command
            foreach (KeyValuePair<LocationType, List<ModbusItemValue>> locationCollection in locationDictionary)
            {
                List<ModbusItemValueCollection> itemCollectionListForLocation = new List<ModbusItemValueCollection>();
                ModbusItemValueCollection itemCollection = null;
                // Starts at -123 so the first sorted item opens a new run, unless its address
                // happens to equal that value.
                int lastAddress = -123;
                foreach (ModbusItemValue modbusItem in locationCollection.Value.OrderBy<ModbusItemValue, int>((ModbusItemValue item) => { return item.Tag.Address; }).ToList<ModbusItemValue>())
                {
                    // A new run starts when an address differs from the next address the previous
                    // item reaches. For example, holding registers at 10 (Length 4 bytes) and 12
                    // (Length 2) share a run because 10 + 4/2 = 12, while an item at 15 opens a
                    // new one. A second item at the same address also opens a new run.
                    if (lastAddress != modbusItem.Tag.Address)
                    {
                        itemCollection = new ModbusItemValueCollection();
                        itemCollectionListForLocation.Add(itemCollection);
                    }
                    itemCollection.Add(modbusItem);
                    //for input bit and output bit is the length always one
                    if (locationCollection.Key == LocationType.InputBit || locationCollection.Key == LocationType.Coil)
                    {
                        lastAddress = modbusItem.Tag.Address + 1;
                    }
                    else
                    {
                        //Length is always inBytes and we have 2 bytes per register
                        lastAddress = modbusItem.Tag.Address + modbusItem.Tag.Length / 2;
                    }
                }
                foreach (ModbusItemValueCollection modbusItemCollection in itemCollectionListForLocation)
                {
                    DiagnosticInfo diagnosticInfo = null;
                    ModbusFrame requestModbusFrame = null;
                    ModbusFrame responseModbusFrame = null;
                    try
                    {
                        // One frame is built per run and sent through the frame-level Write. Only
                        // a ConfigurationException is caught per run, and any other exception
                        // leaves the method.
                        requestModbusFrame = _WriteFrameBuilder.BuildFrame(this.Address, modbusItemCollection);
                        statusCode = Write(context, requestModbusFrame, out responseModbusFrame, out diagnosticInfo);

                        // Each item in a run is marked with the run's status only when that status
                        // is good and the response carries data. Otherwise the items keep
                        // BadNotWritable.
                        if (StatusCode.IsGood(statusCode) && responseModbusFrame != null && (responseModbusFrame.Data != null))
                        {
                            foreach (ModbusItemValue modbusItem in modbusItemCollection)
                            {
                                // Results are looked up by tag name, so items that share a name
                                // all update the first entry with that name.
                                int liveCollectionIndex = modbusItemResultCollection.IndexOf(modbusItem.Tag.Name);
                                if (liveCollectionIndex > -1)
                                {
                                    modbusItemResultCollection[liveCollectionIndex].StatusCode = (statusCode.Code);
                                    diagnosticInfoCollection[liveCollectionIndex].StatusCode = (statusCode);
                                }
                            }
                        }
                    }
                    catch (SOLRELIO.Definitions.ConfigurationException ex)
                    {
                        Log.ErrorException(string.Empty, ex);
                    }
                }


            }
            // Returns the status of the last run sent, or Bad if there were no items. An earlier
            // run's failure shows only in its items' results.
            return statusCode;
        }
        #endregion

        /// <summary>
        /// Consumes itemsToWrite in pairs by position, low byte first and high byte second, and
        /// writes each pair as one 16-bit register value. The items must come in pairs, because the
        /// second of each pair is read at Index + 1.
        /// </summary>
        public StatusCode CreateContinuousDataListAndWrite(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            results = new ItemResult[itemsToWrite.Count];
            diagnosticInfoCollection = new DiagnosticInfo[itemsToWrite.Count];
            Dictionary<string, ItemValueCollection> writeCommandItemCollectionMap = GetWriteCommandItemsMap(itemsToWrite);

            ModbusItemValueCollection modbusItemValueCollection = GetModbusItemsFromWriteCommands(writeCommandItemCollectionMap);
            ModbusItemResultCollection modbusItemResultCollection = null;
            DiagnosticInfoCollection modbusDiagnosticInfoCollection = null;

            List<ModbusItemValue> items = new List<ModbusItemValue>();

            for (int Index = 0; Index < itemsToWrite.Count; )
            {
                int lowByte = Convert.ToInt32(itemsToWrite[Index].Value);
                int highByte = Convert.ToInt32(itemsToWrite[Index + 1].Value);

                // This concatenates two hex strings: the second value gives the high byte and the
                // first the low byte. For example, lowByte = 0x34 and highByte = 0x12 give 0x1234.
                // Values above 0xFF widen their part instead of being masked.
                int concatInt16Value = Convert.ToInt32(highByte.ToString("X2") + lowByte.ToString("X2"), 16);

                // The first item of each pair names a composite integer definition. The target
                // register is the one named by that definition's first bit item.
                CompositeIntegerCommandDefinition definition = _ModbusConfiguration.GetDataItemDefinition(itemsToWrite[Index].Name) as CompositeIntegerCommandDefinition;
                ModbusItemValue item = new ModbusItemValue(_ModbusConfiguration.GetDataItemDefinition(definition.BitItemDefinitions[0].Register));
                items.Add(item);
                // The value is assigned after Add. The list holds the same object, so the
                // assignment still reaches the write.
                item.Value = concatInt16Value;

                Index += 2;
            }

            ModbusItemValueCollection modbusItemValueCollectionUpdated = new ModbusItemValueCollection();
            if (items != null)
            {
                foreach (ModbusItemValue item in items)
                {
                    modbusItemValueCollectionUpdated.Add(item);
                }
            }

            // The status returned by this write is not inspected. Per-item outcomes come from the
            // result collections, and the method itself returns Good.
            Write(context, modbusItemValueCollectionUpdated, out modbusItemResultCollection, out modbusDiagnosticInfoCollection);

            // One Modbus result answers both items of a pair, because Write adds its results in
            // input order. For example, four inputs produce two registers: results 0 and 1 come
            // from Modbus result 0, and results 2 and 3 from Modbus result 1.
            for (int Index = 0, atIndex = 0; Index < itemsToWrite.Count;)
            {
                ModbusItemResult modbusItemSetPortResult = modbusItemResultCollection[atIndex];
                DiagnosticInfo modbusSetPortResult = modbusDiagnosticInfoCollection[atIndex];

                ItemResult itemResult = new ItemResult()
                {
                    Name = itemsToWrite[Index].Name,
                    StatusCode = (StatusCode)modbusItemSetPortResult.StatusCode
                };
                results.SetValue(itemResult, Index);
                diagnosticInfoCollection[Index] = modbusSetPortResult;

                Index++;

                ItemResult itemResult1 = new ItemResult()
                {
                    Name = itemsToWrite[Index].Name,
                    StatusCode = (StatusCode)modbusItemSetPortResult.StatusCode
                };
                results.SetValue(itemResult1, Index);
                diagnosticInfoCollection[Index] = modbusSetPortResult;

                Index++;

                atIndex++;
            }

            return StatusCode.Good;
        }

        /// <summary>
        /// Passes the firmware-download block unchanged to the base class.
        /// </summary>
        public override StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return base.WriteFWDownloadItems(context, slaveAddress, startReg, numOfReg, regData, out diagnosticInfoCollection);
        }
        #region private Dictionary<string, ItemValueCollection> GetWriteCommandItemsMap(ItemValueCollection itemsToWrite)
        /// <summary>
        /// Groups items by the WriteCommand string of their configured definition. An item already
        /// present in its group is not added again. Any failure while resolving an item, such as an
        /// unknown name or a null WriteCommand key, is logged and that item is left out of the map.
        /// A null input gives an empty map.
        /// </summary>
        private Dictionary<string, ItemValueCollection> GetWriteCommandItemsMap(ItemValueCollection itemsToWrite)
        {
            Dictionary<string, ItemValueCollection> writeCommandItemCollectionMap = new Dictionary<string, ItemValueCollection>();

            if (itemsToWrite != null)
            {
                foreach (ItemValue item in itemsToWrite)
                {
                    ModbusCommandDefinition modbusCommandDefinition = null;
                    try
                    {
                        modbusCommandDefinition = _ModbusConfiguration.GetDataItemDefinition(item.Name);
                        ItemValueCollection itemCollection = null;
                        writeCommandItemCollectionMap.TryGetValue(modbusCommandDefinition.WriteCommand, out itemCollection);

                        if (itemCollection == null)
                        {
                            itemCollection = new ItemValueCollection();
                            itemCollection.Add(item);
                            writeCommandItemCollectionMap.Add(modbusCommandDefinition.WriteCommand, itemCollection);
                        }
                        else if (!itemCollection.Contains(item))
                        {
                            itemCollection.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Empty, ex);
                    }
                }
            }
            return writeCommandItemCollectionMap;
        }
        #endregion

        #region private ModbusItemValueCollection GetModbusItemsFromWriteCommands(Dictionary<string, ItemValueCollection> readCommandItemCollectionMap)
        /// <summary>
        /// Only the "WriteCommand" group is expanded; every other key is skipped. The command's
        /// GetParameters turns the items into Modbus items, and a parameter whose Tag already
        /// appears is not added twice. An exception is logged, and whatever was collected so far is
        /// returned.
        /// </summary>
        private ModbusItemValueCollection GetModbusItemsFromWriteCommands(Dictionary<string, ItemValueCollection> readCommandItemCollectionMap)
        {
            ModbusItemValueCollection modbusItemCollection = new ModbusItemValueCollection();

            try
            {

                if (readCommandItemCollectionMap != null)
                {
                    foreach (KeyValuePair<string, ItemValueCollection> pair in readCommandItemCollectionMap)
                    {
                        if (pair.Key != "WriteCommand")
                            continue;

                        IWriteCommand readCommand = GetWriteCommand(pair.Key);

                        if (readCommand != null)
                        {
                            foreach (ModbusItemValue readCommandParameter in readCommand.GetParameters(pair.Value))
                            {
                                if (modbusItemCollection.Find((ModbusItemValue p) => p.Tag == readCommandParameter.Tag) == null)
                                {
                                    modbusItemCollection.Add(readCommandParameter);
                                }
                            }
                        }
                        else
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("ModbusDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ", pair.Key));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return modbusItemCollection;
        }
        #endregion

        #region public static int SignOfInt16(ushort input)
        /// <summary>
        /// Returns the top bit of a 16-bit value: 1 for 0x8000 to 0xFFFF, otherwise 0. For example,
        /// 0xFFF6 gives 1 and 0x0064 gives 0.
        /// </summary>
        public static int SignOfInt16(ushort input)
        {
            return input >> 15;
        }
        #endregion

        #region public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        /// <summary>
        /// Resolves items into read commands, gathers their underlying Modbus items, reads those
        /// from the device or the cache, then lets each read command decode its own items. Decoded
        /// results are placed at each item's position in itemsToRead, with per-model adjustments
        /// applied before any copying.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode statusCode = StatusCode.Bad;

            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");

            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];

            Dictionary<string, ItemCollection> readCommandItemCollectionMap = GetReadCommandItemsMap(itemsToRead);

            ModbusItemCollection modbusItemCollection = GetModbusItemsFromReadCommands(readCommandItemCollectionMap);
            ModbusItemValueResultCollection modbusItemValueResultCollection = null;
            DiagnosticInfoCollection modbusDiagnosticInfoCollection = null;

            try
            {
                // Only Source.Device goes to the wire. Any other source, including the poller's
                // Source.Cache, is served from the register cache.
                if (context.Source == Source.Device)
                {
                    statusCode = Read(context, modbusItemCollection, out modbusItemValueResultCollection, out modbusDiagnosticInfoCollection);
                }
                else
                {
                    statusCode = ReadFromCache(context, modbusItemCollection, out modbusItemValueResultCollection, out modbusDiagnosticInfoCollection);
                }

                // On an error status the raw read's code is returned and every values slot stays
                // null.
                if (StatusCode.IsError(statusCode)) return statusCode;

                if (readCommandItemCollectionMap != null)
                {
                    foreach (KeyValuePair<string, ItemCollection> pair in readCommandItemCollectionMap)
                    {
                        ItemValueResultCollection itemValueResultCollection = null;
                        DiagnosticInfoCollection diagnosticInfoCollection = null;

                        IReadCommand readCommand = GetReadCommand(pair.Key);

                        // The read command receives the raw Modbus results first. Its Read then
                        // converts them for its own items.
                        readCommand.SetReadResult(modbusItemValueResultCollection, modbusDiagnosticInfoCollection);
                        statusCode = readCommand.Read(context, pair.Value, out itemValueResultCollection, out diagnosticInfoCollection);

                        // For these models the torque percentage is turned from a signed 16-bit
                        // value into its magnitude and capped at 100. For example, raw 0xFFF6
                        // (-10) becomes 10 and raw 150 becomes 100. A conversion failure here is
                        // caught by the outer handler and ends the whole read.
                        if (base.Identity.DeviceModel == "XTE3000" || base.Identity.DeviceModel == "ICON3000")
                        {
                            ItemValue itemVATorquePercentage = itemValueResultCollection.ToList().Where(itemToRead => itemToRead != null && !string.IsNullOrEmpty(itemToRead.Name) &&
                                itemToRead.Name.Equals("VA_TorquePercentage")).FirstOrDefault();
                            if (itemVATorquePercentage != null)
                            {
                                ushort CommandValue = Convert.ToUInt16(itemVATorquePercentage.Value);
                                if (SignOfInt16(CommandValue) == 1)
                                {
                                    // ~ promotes to int, so ~0xFFF6 + 1 is -65526, and the ushort
                                    // cast brings that back to 10.
                                    CommandValue = (ushort)(~CommandValue + 1);
                                }

                                if (CommandValue > 100) { CommandValue = 100; }
                                itemVATorquePercentage.Value = CommandValue;
                            }
                            // Only for software revision 36867 over the Modbus protocol is the
                            // position percentage rescaled.
                            if (base.Identity.SoftwareRevision.Equals(36867) || base.Identity.SoftwareRevision.Equals(36867))
                            {
                                if (base.Identity.ProtocolType.Equals("Modbus"))
                                {
                                    ItemValue itemVAPositionPercentage = itemValueResultCollection.ToList().Where(itemToRead => itemToRead != null && !string.IsNullOrEmpty(itemToRead.Name) &&
                                    itemToRead.Name.Equals("VA_PositionPercentage")).FirstOrDefault();
                                    if (itemVAPositionPercentage != null)
                                    {
                                        ushort CommandValue = Convert.ToUInt16(itemVAPositionPercentage.Value);
                                        // A negative position becomes 0. Otherwise the value is
                                        // divided by 10, rounded with Math.Round's default to-even
                                        // rule and capped at 100. For example, 545 gives 54.5,
                                        // which rounds to the even 54, and 1234 gives 123, which
                                        // is capped to 100.
                                        if (SignOfInt16(CommandValue) == 1)
                                        {
                                            CommandValue = (ushort)0;
                                        }
                                        else
                                        {
                                            CommandValue = (ushort)Math.Round(CommandValue / 10.00);
                                        }
                                        if (CommandValue > 100) { CommandValue = 100; }
                                        itemVAPositionPercentage.Value = CommandValue;
                                    }
                                }
                            }
                        }
                        // For these models, an actuator mode state that parses to 0 returns
                        // DeviceBusy at once. No values are copied for this command or any later
                        // one.
                        if (base.Identity.DeviceModel == "TEC2" || base.Identity.DeviceModel == "Model500")
                        {
                            ItemValue itemVAActuatorModeState = itemValueResultCollection.ToList().Where(itemToRead =>
                                itemToRead.Name.Equals("VA_ActuatorModeState")).FirstOrDefault();

                            if (itemVAActuatorModeState != null)
                            {
                                object resultitemVAActuatorModeState = itemVAActuatorModeState.Value;
                                int actuatorResult = 0;
                                if ((Int32.TryParse(resultitemVAActuatorModeState.ToString(), out actuatorResult)))
                                {
                                    if (actuatorResult == 0)
                                    {
                                        statusCode = StatusCode.DeviceBusy;
                                        return statusCode;
                                    }
                                }
                            }
                        }

                        else if (base.Identity.DeviceModel == "M2CP")
                        {
                            ItemValue itemVAActuatorModeState = itemValueResultCollection.ToList().Where(itemToRead =>
                            itemToRead.Name.Equals("VA_ActuatorModeState")).FirstOrDefault();

                            if (itemVAActuatorModeState != null)
                            {
                                object resultitemVAActuatorModeState = itemVAActuatorModeState.Value;
                                int actuatorResult = 0;
                                if ((Int32.TryParse(resultitemVAActuatorModeState.ToString(), out actuatorResult)))
                                {
                                    if (actuatorResult == 0)
                                    {
                                        statusCode = StatusCode.Good;
                                        return statusCode;

                                    }
                                }
                            }
                        }
                        // A failure while copying one command's results is logged, and the loop
                        // continues with the next command.
                        try
                        {
                            foreach (Item item in pair.Value)
                            {
                                int Index = itemsToRead.IndexOf(item);
                                int resultIndex = pair.Value.IndexOf(item);
                                // Only the first problem sets the overall code, because both
                                // checks require the status to still be Good. A null value turns
                                // Good into the code given here, and a non-null value with a
                                // non-good status passes its own code on.
                                if (itemValueResultCollection[resultIndex].Value == null && statusCode.Code == StatusCode.Good.Code)
                                    statusCode.Code = 0x80890000;
                                if (itemValueResultCollection[resultIndex].Value != null && itemValueResultCollection[resultIndex].StatusCode != StatusCode.Good.Code && statusCode.Code == StatusCode.Good.Code)
                                    statusCode.Code = itemValueResultCollection[resultIndex].StatusCode.Code;
                                values.SetValue(itemValueResultCollection[resultIndex], Index);
                                diagnosticInfos.SetValue(diagnosticInfoCollection[resultIndex], Index);

                                // The variant code of this item is replaced by its descriptive
                                // text, or by an empty string for unknown codes.
                                if (item.Name == "VA_EHOVarient")
                                {
                                    values[Index].Value = GetEHOVarient(values[Index].Value);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to load Item in keyvaluePair", ex);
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
        /// Maps the codes "1" to "4" to fixed descriptions and any other text to an empty string. A
        /// null value throws in ToString, which the caller's per-command handler logs.
        /// </summary>
        private string GetEHOVarient(object value)
        {
            switch (value.ToString())
            {
                case "1":
                    return "->(EHO SR Accumulator based)";
                case "2":
                    return "->(EHO SR Motor based)";
                case "3":
                    return "->(EHO Double Acting)";
                case "4":
                    return "->(SEHO Integrated Firmware)";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Implemented Read Methods

        /// <summary>
        /// Groups the Modbus items into runs, reads each run with one base frame and slices the
        /// response bytes back into per-item values. Results are stored by tag name at positions
        /// matching the input.
        /// </summary>
        public override StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagInfoCollection)
        {
            // Starts as Good, so an empty item list returns Good. The final status is that of the
            // last frame processed.
            StatusCode statusCode = StatusCode.Good;

            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusItemValueResultCollection();

            Dictionary<LocationType, List<ModbusItem>> locationDictionary = new Dictionary<LocationType, List<ModbusItem>>();

            foreach (ModbusItem modbusItem in itemCollection)
            {
                resultCollection.Add(new ModbusItemValueResult(modbusItem.Tag));
                diagInfoCollection.Add(new DiagnosticInfo());

                try
                {
                    if (!locationDictionary.ContainsKey(modbusItem.Tag.LocationType)) locationDictionary.Add(modbusItem.Tag.LocationType, new List<ModbusItem>());

                    locationDictionary[modbusItem.Tag.LocationType].Add(modbusItem);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary ", ex);                    
                }
            }
            foreach (KeyValuePair<LocationType, List<ModbusItem>> locationCollection in locationDictionary)
            {
                List<ModbusItemCollection> itemCollectionListForLocation = new List<ModbusItemCollection>();
                ModbusItemCollection locationItemCollection = null;

                // File-block items are grouped by file number and sorted by record number within
                // each file. Runs of consecutive records are limited to 32 items. For example,
                // records 0, 1, 2 of one file form one run and record 5 starts another.
                if (locationCollection.Key.Equals(LocationType.FileBlock))
                {
                    var consecutiveLocationGroups = from item in (from item in locationCollection.Value orderby item.Tag.FileNumber select item)
                            group item by item.Tag.FileNumber into g
                            select new { Item = g.Key, modbusItemList = (from p in g select p).ToList<ModbusItem>() };

                    foreach (var itemLocation in consecutiveLocationGroups.ToList())
                    {
                        List<ModbusItem> modbusItemList = itemLocation.modbusItemList.OrderBy(item => item.Tag.RecordNumber).ToList();
                        // Reset for each file, so the first item of every file opens a new run.
                        int lastRecordNumber = -1;
                        foreach (ModbusItem modbusItem in modbusItemList)
                        {
                            if (lastRecordNumber != modbusItem.Tag.RecordNumber)
                            {
                                locationItemCollection = new ModbusItemCollection();
                                itemCollectionListForLocation.Add(locationItemCollection);
                            }
                            locationItemCollection.Add(modbusItem);
                            // Once a run holds 32 items, the next expected record is set to -1,
                            // which forces the following item into a new run.
                            if (locationItemCollection.Count < 32)
                            {
                                lastRecordNumber = modbusItem.Tag.RecordNumber + 1;
                            }
                            else
                            {
                                lastRecordNumber = -1;
                            }
                        }
                    }
                }
                else
                {
                    // Non-file locations use the same consecutive-address rule as Write, with one
                    // address per bit and Length/2 addresses per register item.
                    int lastAddress = -123;
                    foreach (ModbusItem modbusItem in locationCollection.Value.OrderBy<ModbusItem, int>((ModbusItem item) => { return item.Tag.Address; }).ToList<ModbusItem>())
                    {
                        if (lastAddress != modbusItem.Tag.Address)
                        {
                            locationItemCollection = new ModbusItemCollection();
                            itemCollectionListForLocation.Add(locationItemCollection);
                        }
                        locationItemCollection.Add(modbusItem);
                        //for input bit and output bit is the length always one
                        if (locationCollection.Key == LocationType.InputBit || locationCollection.Key == LocationType.Coil)
                        {
                            lastAddress = modbusItem.Tag.Address + 1;
                        }
                        else
                        {
                            //Length is always inBytes and we have 2 bytes per register
                            lastAddress = modbusItem.Tag.Address + modbusItem.Tag.Length / 2;
                        }
                    }
                }
                foreach (ModbusItemCollection modbusItemCollection in itemCollectionListForLocation)
                {
                    DiagnosticInfo diagnosticInfo = null;
                    ModbusFrame requestModbusFrame = null;
                    ModbusFrame responseModbusFrame = null;
                    try
                    {
                        requestModbusFrame = _ReadFrameBuilder.BuildFrame(this.Address, modbusItemCollection);
                        statusCode = base.Read(context, requestModbusFrame, out responseModbusFrame, out diagnosticInfo);

                        // An error stops only the remaining runs of this location type. Later
                        // location types are still read and can overwrite the status.
                        if (StatusCode.IsError(statusCode))
                        {                            
                            break;
                        }

                        if (StatusCode.IsGood(statusCode) && responseModbusFrame != null && (responseModbusFrame.Data != null))
                        {
                            // index is the byte offset into the response data. modbusDataIndex
                            // counts bit items within the run.
                            int index = 0, modbusDataIndex = 0;
                            foreach (ModbusItem modbusItem in modbusItemCollection)
                            {
                                MemoryStream stream = null;
                                //for bit type update result and increment index by 1
                                if (locationCollection.Key == LocationType.InputBit || locationCollection.Key == LocationType.Coil)
                                {
                                    // Bit n is in byte n/8, least significant bit first. For
                                    // example, the tenth bit item (n = 9) tests byte 1 with mask 1
                                    // << (9 % 8) = 0x02. Each bit result is stored as a single
                                    // byte 0 or 1.
                                    index = modbusDataIndex / 8;
                                    {
                                        byte byteData = (byte)(1 << (modbusDataIndex) % 8);
                                        byte bitData = 0;
                                        if ((responseModbusFrame.Data[index] & byteData) == byteData) bitData = 1;
                                        stream = new MemoryStream();
                                        stream.WriteByte(bitData);
                                        stream.Position = 0;
                                    }
                                    modbusDataIndex++;
                                }
                                else
                                {
                                    try
                                    {
                                        // A register item takes the next Length bytes of the
                                        // response. A slice that runs past the data is logged and
                                        // stored as a null value.
                                        stream = new MemoryStream(responseModbusFrame.Data, index, modbusItem.Tag.Length);
                                        index += modbusItem.Tag.Length;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.ErrorException("Item Tag : " + modbusItem.Tag.ToString(), ex);
                                    }
                                }
                                ((ModbusItemValue)resultCollection[resultCollection.IndexOf(modbusItem.Tag.Name)]).Value = stream == null ? null : stream.ToArray();
                            }
                        }
                    }
                    catch (SOLRELIO.Definitions.ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data: ", ex);
                    }
                }
            }
            return statusCode;
        }
        #endregion

        #region private StatusCode ReadFromCache(OperationContext context,ModbusItemCollection itemCollection,out ModbusItemValueResultCollection resultCollection,out DiagnosticInfoCollection diagInfoCollection)
        /// <summary>
        /// Has the same shape as the device read, but every run is answered from the register cache
        /// through the frame-level ReadFromCache. File-block items get no special grouping here and
        /// are grouped by address like the others.
        /// </summary>
        private StatusCode ReadFromCache(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;

            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusItemValueResultCollection();

            Dictionary<LocationType, List<ModbusItem>> locationDictionary = new Dictionary<LocationType, List<ModbusItem>>();

            foreach (ModbusItem modbusItem in itemCollection)
            {
                resultCollection.Add(new ModbusItemValueResult(modbusItem.Tag));
                diagInfoCollection.Add(new DiagnosticInfo());

                try
                {
                    if (!locationDictionary.ContainsKey(modbusItem.Tag.LocationType)) locationDictionary.Add(modbusItem.Tag.LocationType, new List<ModbusItem>());

                    locationDictionary[modbusItem.Tag.LocationType].Add(modbusItem);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary", ex);
                }
            }
            foreach (KeyValuePair<LocationType, List<ModbusItem>> locationCollection in locationDictionary)
            {
                List<ModbusItemCollection> itemCollectionListForLocation = new List<ModbusItemCollection>();
                ModbusItemCollection locationItemCollection = null;
                int lastAddress = -123;

                foreach (ModbusItem modbusItem in locationCollection.Value.OrderBy<ModbusItem, int>((ModbusItem item) => { return item.Tag.Address; }).ToList<ModbusItem>())
                {
                    if (lastAddress != modbusItem.Tag.Address)
                    {
                        locationItemCollection = new ModbusItemCollection();
                        itemCollectionListForLocation.Add(locationItemCollection);
                    }
                    locationItemCollection.Add(modbusItem);
                    //for input bit and output bit is the length always one
                    if (locationCollection.Key == LocationType.InputBit || locationCollection.Key == LocationType.Coil)
                    {
                        lastAddress = modbusItem.Tag.Address + 1;
                    }
                    else
                    {
                        //Length is always inBytes and we have 2 bytes per register
                        lastAddress = modbusItem.Tag.Address + modbusItem.Tag.Length / 2;
                    }
                }
                foreach (ModbusItemCollection modbusItemCollection in itemCollectionListForLocation)
                {
                    DiagnosticInfo diagnosticInfo = null;
                    ModbusFrame requestModbusFrame = null;
                    ModbusFrame responseModbusFrame = null;
                    try
                    {
                        requestModbusFrame = _ReadFrameBuilder.BuildFrame(this.Address, modbusItemCollection);

                        // When reads are disabled, the method returns Good at once and the
                        // remaining results stay without values.
                        if (!CanReadAndUpdate) { return StatusCode.Good; }

                        statusCode = ReadFromCache(context, requestModbusFrame, out responseModbusFrame, out diagnosticInfo);

                        // An error ends only the remaining runs of this location type.
                        if (StatusCode.IsError(statusCode))
                        {
                            break;
                        }

                        if (StatusCode.IsGood(statusCode) && responseModbusFrame != null && (responseModbusFrame.Data != null))
                        {
                            int index = 0, modbusDataIndex = 0;
                            foreach (ModbusItem modbusItem in modbusItemCollection)
                            {
                                MemoryStream stream = null;
                                //for bit type update result and increment index by 1
                                if (locationCollection.Key == LocationType.InputBit || locationCollection.Key == LocationType.Coil)
                                {
                                    // Bits are unpacked with the same least-significant-first rule
                                    // as the device read.
                                    index = modbusDataIndex / 8;
                                    {
                                        byte byteData = (byte)(1 << (modbusDataIndex) % 8);
                                        byte bitData = 0;
                                        if ((responseModbusFrame.Data[index] & byteData) == byteData) bitData = 1;
                                        stream = new MemoryStream();
                                        stream.WriteByte(bitData);
                                        stream.Position = 0;
                                    }
                                    modbusDataIndex++;
                                }
                                else
                                {
                                    try
                                    {
                                        // Register slices follow the same running byte offset as
                                        // the device read, with a failed slice stored as null.
                                        stream = new MemoryStream(responseModbusFrame.Data, index, modbusItem.Tag.Length);
                                        index += modbusItem.Tag.Length;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.ErrorException("Item Tag : " + modbusItem.Tag.ToString(), ex);
                                    }
                                }
                                ((ModbusItemValue)resultCollection[resultCollection.IndexOf(modbusItem.Tag.Name)]).Value = stream == null ? null : stream.ToArray();
                            }
                        }
                    }
                    catch (SOLRELIO.Definitions.ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);
                    }
                }
            }
            return statusCode;
        }
        #endregion

        #region private StatusCode ReadFromCache(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo info)
        /// <summary>
        /// Builds a response frame from the request header instead of talking to the device. A
        /// function code with the 0x80 bit set is copied as an error frame; otherwise Quantity*2
        /// bytes are filled from the cache. The method itself returns Good, so a cache miss shows
        /// up as null Data, which callers skip.
        /// </summary>
        private StatusCode ReadFromCache(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo info)
        {
            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            info = null;

            try
            {

                resFrame = new ModbusFrame();
                resFrame.Address = reqFrame.Address;
                resFrame.SlaveAddress = reqFrame.SlaveAddress;
                resFrame.FunctionCode = reqFrame.FunctionCode;
                resFrame.Quantity = reqFrame.Quantity;

                if ((resFrame.FunctionCode & 0x80) == 0x80)
                {
                    resFrame.ErrorCode = reqFrame.ErrorCode;
                    resFrame.IsErrorFrame = true;
                }
                else
                {
                    // Two bytes per register. For example, Quantity 4 gives DataCount 8.
                    resFrame.DataCount = (byte)(reqFrame.Quantity * 2);
                    resFrame.Data = GetDataFromMap(resFrame, out statusCode);
                }
                // Communication status becomes Retrying when the cache lookup reports an error
                // while reads are still enabled. Every other outcome reports Online.
                if (StatusCode.IsError(statusCode) && CanReadAndUpdate)
                {
                    SetCommunicationStatus(CommunicationStatus.Retrying);
                }
                else
                {
                    SetCommunicationStatus(CommunicationStatus.Online);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), ex);
                statusCode = new StatusCode((uint)(1U << 31));
            }
            return StatusCode.Good;
        }
        #endregion

        #region private ReadOnlyObservableConfigurationElementCollection GetReadFreqCollection(string sectionName)
        /// <summary>
        /// Looks up the named frequency section under the polling section and returns its children,
        /// or null when the section is missing or empty. The caller must ensure _PollingSection is
        /// non-null, which GetRegisterRange does.
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection GetReadFreqCollection(string sectionName)
        {
            _FreqSection = _PollingSection.GetElement(sectionName) as PollingFreqDefinition;

            if (_FreqSection == null || _FreqSection.Children == null || _FreqSection.Children.Count <= 0)
                return null;

            return _FreqSection.GetChildren();
        }
        #endregion
        #region private ReadOnlyObservableConfigurationElementCollection GetRegisterCollection(string frequencyName)
        /// <summary>
        /// Maps a sequence letter to its range list. Unknown or empty letters give null, and the
        /// sequence then skips them.
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection GetRegisterCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName)) { return null; }
            switch (frequencyName)
            {
                case "H":
                    return _HighFreqCollection;
                case "M":
                    return _MediumFreqCollection;
                case "L":
                    return _LowFreqCollection;
                case "O":
                    return _OneTimeReadCollection;
            }
            return null;
        }
        #endregion

        #region private byte GetReadFunctionCode(string value)
        /// <summary>
        /// Matching is by substring and in this order: empty text or "HoldingRegister" gives
        /// holding registers, then "InputRegister", then "InputBit". Any other text falls through
        /// to coils.
        /// </summary>
        private byte GetReadFunctionCode(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Contains("HoldingRegister"))
                return ModbusFunctionCode.ReadHoldingRegisters;
            else if (value.Contains("InputRegister"))
                return ModbusFunctionCode.ReadInputRegisters;
            else if (value.Contains("InputBit"))
                return ModbusFunctionCode.ReadDiscreteInputs;
            return ModbusFunctionCode.ReadCoils;
        }
        #endregion
        #region private StatusCode ReadAndUpdateRegisterValues(string subscriptionName, ReadOnlyObservableConfigurationElementCollection collection)
        /// <summary>
        /// Reads each configured range of one subscription from the device and stores every
        /// returned 16-bit register in the cache. The status of the last read is returned, and a
        /// failed read also pauses polling and disables cache reads.
        /// </summary>
        private StatusCode ReadAndUpdateRegisterValues(string subscriptionName, ReadOnlyObservableConfigurationElementCollection collection)
        {
            StatusCode statusCode = StatusCode.Good;
            try
            {
                #region OneTimeRead
                // After the one-time pass has completed, "O" does nothing and reports Good.
                if (subscriptionName.Equals("O") && OneTimeReadCompleted)
                {
                    return statusCode;
                }
                #endregion

                // For this model, two holding registers are read first. A bad result there makes
                // the loop below stop before its first range.
                if (base.Identity.DeviceModel == "M2CP")
                {
                    statusCode = ReadM2CPParameters();
                }

                foreach (IConfigurationElement config in collection)
                {
                    PollingRangeDefinition element = (PollingRangeDefinition)config;
                    // Stopping, pausing or an earlier error ends the range loop.
                    if (_StopPollingThread || this.PausePollingThread || StatusCode.IsError(statusCode)) { break; }

                    // Ranges marked "IsRDMSlave" are read only on an RTU slave connection.
                    if ((Convert.ToString(element.IncludeIf) == "IsRDMSlave") && (base.Identity.ConnectionType != "solrelio.modbus.serial.rtuSlave"))
                        continue;

                    if (StatusCode.IsError(statusCode))
                    {
                        return statusCode;
                    }

                    ModbusFrame reqFrame = null, resFrame = null;
                    DiagnosticInfo info = null;

                    // The range is inclusive, so its register count is End - Start + 1. For
                    // example, Start 100 and End 109 give 20 bytes, which BuildFrame turns back
                    // into a Quantity of 10.
                    reqFrame = BuildFrame(this.Address, element.StartAddress, (element.EndAddress - element.StartAddress + 1) * 2, GetReadFunctionCode(element.LocationType));



                    statusCode = Read(new OperationContext(), reqFrame, out resFrame, out info);

                    //Below 50ms delay is required after performing Read for a multidrop serial slave,
                    //otherwise the master fails to receive the response from the slave
                    System.Threading.Thread.Sleep(50);

                    if (StatusCode.IsGood(statusCode) && resFrame != null && resFrame.Data != null)
                    {
                        int index = 0;
                        // Two response bytes are consumed per address. Addresses beyond the
                        // returned data are left untouched in the cache.
                        for (int address = element.StartAddress; address <= element.EndAddress; index += 2, address++)
                        {
                            // GetRegister takes the lock itself, so the lookup and the add or
                            // update below run in separate lock sections.
                            VAModbusRegister register = GetRegister((short)address);
                            //add register if no register is present 
                            if (register == null && resFrame.Data != null && resFrame.Data.Length > index)
                            {
                                register = new VAModbusRegister();
                                register.Address = (short)address;
                                register.Data = new byte[2];
                                Array.Copy(resFrame.Data, index, register.Data, 0, 2);
                                lock (_VAModbusRegisterReadObject)
                                {
                                    _VAModbusRegisters.Add(register);
                                }
                            }
                            //updating the existing register
                            else if (resFrame.Data != null && resFrame.Data.Length > index)
                            {
                                // The new bytes are copied into the existing Data array, which is
                                // the same object held in the list. The assignment under the lock
                                // then stores that array back into the first entry with this
                                // address.
                                Array.Copy(resFrame.Data, index, register.Data, 0, 2);
                                lock (_VAModbusRegisterReadObject)
                                {
                                    _VAModbusRegisters.Where(R => R.Address == register.Address).FirstOrDefault().Data = register.Data;
                                }
                            }
                        }
                    }
                    else if (StatusCode.IsError(statusCode))
                    {
                        Log.Debug(string.Format("Failed to read data for register range {0} - {1}", element.StartAddress, element.EndAddress));
                        lock (_VAModbusRegisterReadObject)
                        {
                            // Sets PausePollingThread to true and CanReadAndUpdate to false in one
                            // statement. ReadPollingAlgorithmSequence sees the cleared flag after
                            // this method returns and ends the pass.
                            CanReadAndUpdate = !(PausePollingThread = true);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return statusCode;
        }
        #endregion

        /// <summary>
        /// Reads two holding registers starting at address 32 and returns the status. The values
        /// are not stored; the error is logged only when a non-good status still came with response
        /// data.
        /// </summary>
        private StatusCode ReadM2CPParameters()
        {
            ModbusFrame response = null;
            DiagnosticInfo info = null;
            // 4 bytes is two registers, so the frame asks for Quantity 2.
            ModbusFrame request = BuildFrame(this.Address, 32, 4, ModbusFunctionCode.ReadHoldingRegisters);
            StatusCode status = Read(new OperationContext(), request, out response, out info);
            if (!StatusCode.IsGood(status) && response != null && response.Data != null)
            {

                Log.Error("VAModbusDataSource :: ReadM2CPParameters : Bad response is received on reading R(32) & R(33)");
                status = StatusCode.Bad;
            }
            return status;
        }

        /// <summary>
        /// Returns the first cached entry with this address, or null if there is none.
        /// </summary>
        private VAModbusRegister GetRegister(Int16 address)
        {
            VAModbusRegister register = null;
            lock (_VAModbusRegisterReadObject)
            {
                register = _VAModbusRegisters.Where(R => R.Address == address).FirstOrDefault();
            }
            return register;
        }
        /// <summary>
        /// The slave address is narrowed to a byte, and the register is masked to 16 bits before
        /// the Int16 cast, so 40001 becomes -25535. The byte count is halved into registers, so 5
        /// bytes gives 2.
        /// </summary>
        private ModbusFrame BuildFrame(int address, int register, int noOfBytes, byte functionCode)
        {
            ModbusFrame modbusFrame = null;
            modbusFrame = new ModbusFrame();
            modbusFrame.SlaveAddress = (byte)address;
            modbusFrame.FunctionCode = functionCode;
            modbusFrame.Address = (Int16)(register & 0x0000FFFF);
            modbusFrame.Quantity += (Int16)(noOfBytes / 2);
            return modbusFrame;
        }
        #region StartPolling
        public override bool StartPolling(string widgetName)
        {
            // Item lists are built only for letters whose list is still null, so repeated starts
            // keep the first lists.
            ListMonitoringItems();
            bool status = true;
            try
            {
                // A new thread and an empty register cache are created only when no poller is
                // alive. Calling this while one is running just clears the stop and pause flags and
                // allows reads again, and the cache is kept.
                _StopPollingThread = false;
                if (_PollingThread == null || !_PollingThread.IsAlive)
                {
                    OneTimeReadUpdateCompleted = _StopPollingThread = false;
                    _VAModbusRegisters = new List<VAModbusRegister>();
                    _PollingThread = new Thread(PollingAlgorithmThread);
                    // A background thread does not keep the process alive on exit.
                    _PollingThread.IsBackground = true;
                    _PollingThread.Start();
                }
                // Runs on both paths, so a start also clears a pause left by StopPolling or by a
                // read failure.
                CanReadAndUpdate = true;
                this.PausePollingThread = false;
            }
            catch (Exception ex)
            {
                // Any failure while starting returns false. The flags set before the failure keep
                // their new values.
                status = false;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return status;
        }
        #endregion StartPolling

        #region private void ListMonitoringItems()
        /// <summary>
        /// Builds the item list for each subscription letter from the child names of the matching
        /// monitor-variable subscription. Each list is built only while it is still null.
        /// </summary>
        private void ListMonitoringItems()
        {
            if (_StatusMonitorVariableSection == null) 
            {
                _StatusMonitorVariableSection = base.ModbusConfiguration.GetSection("monitorVariableSection");
            }
            if (_StatusMonitorVariableSection != null && _StatusMonitorVariableSection.Children != null && _StatusMonitorVariableSection.Children.Count > 0)
            {
                _StatusMonitorVariableSection.Children.ToList().ForEach((IConfigurationElement SD) =>
                {
                    SubscriptionDefinition subScription = SD as SubscriptionDefinition;

                    if (subScription.PublishingName.Equals("H") && _HighFreqItemsToRead == null)
                    {
                        _HighFreqItemsToRead = new ItemCollection();
                        subScription.Children.ToList().ForEach((IConfigurationElement SI) =>
                        {
                            _HighFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                    else if (subScription.PublishingName.Equals("M") && _MediumFreqItemsToRead == null)
                    {
                        _MediumFreqItemsToRead = new ItemCollection();
                        subScription.Children.ToList().ForEach((IConfigurationElement SI) =>
                        {
                            _MediumFreqItemsToRead.Add(new Item(SI.Name));
                        });
                        // On an RTU slave connection the medium list also publishes the RDM mode
                        // state item.
                        if (base.Identity.ConnectionType == "solrelio.modbus.serial.rtuSlave")
                        {
                            _MediumFreqItemsToRead.Add(new Item("VA_RDMModeState"));
                        }
                    }
                    else if (subScription.PublishingName.Equals("L") && _LowFreqItemsToRead == null)
                    {
                        _LowFreqItemsToRead = new ItemCollection();
                        subScription.Children.ToList().ForEach((IConfigurationElement SI) =>
                        {
                            _LowFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                    else if (subScription.PublishingName.Equals("O") && _OneTimeFreqItemsToRead == null)
                    {
                        _OneTimeFreqItemsToRead = new ItemCollection();
                        subScription.Children.ToList().ForEach((IConfigurationElement SI) =>
                        {
                            _OneTimeFreqItemsToRead.Add(new Item(SI.Name));
                        });
                    }
                });
            }
        }

        #endregion
        #region private void PollingAlgorithmThread()
        /// <summary>
        /// Polling Algorithm Sequence Thread
        /// </summary>
        private void PollingAlgorithmThread()
        {
            // An exception from the sequence ends the thread after it is logged. After that,
            // StartPolling sees a dead thread and creates a new one.
            try
            {
                // The thread exits only when _StopPollingThread becomes
                // true (Disconnect or PausePolling). A pause alone keeps the thread alive and
                // idling in 30 ms steps.
                while (!_StopPollingThread)
                {
                    if (!PausePollingThread)
                    {
                        ReadPollingAlgorithmSequence();
                    }
                    else
                    {
                        _IsRunning = false;
                        Thread.Sleep(30);
                    }
                    // Runs after every pass and after every 30 ms idle step.
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error in PollingAlgorithmThread method", ex);
            }
        }

        #endregion
        #region Disconnect
        /// <summary>
        /// Stops and pauses the poller and disables cache reads before the base disconnect. The
        /// thread is not waited for: it finishes its current step and then exits at the next loop
        /// check.
        /// </summary>
        public override void Disconnect()
        {
            // Each assignment yields true, so the negation leaves CanReadAndUpdate false.
            CanReadAndUpdate = !(_StopPollingThread = this.PausePollingThread = true);
            base.Disconnect();
        }
        #endregion

        #region private byte[] GetDataFromMap(ModbusFrame resFrame, out StatusCode statusCode)
        /// <summary>
        /// Copies two cached bytes per register, starting at the frame address, into a buffer of
        /// DataCount bytes. Any missing register makes the whole result null. For example, address
        /// 100 with DataCount 4 fills bytes 0-1 from register 100 and bytes 2-3 from register 101.
        /// </summary>
        private byte[] GetDataFromMap(ModbusFrame resFrame, out StatusCode statusCode)
        {
            // The status becomes Good after the first register is copied and stays Good. It
            // remains Bad only when the first register is missing or DataCount is 0.
            statusCode = StatusCode.Bad;
            byte[] retData = new byte[resFrame.DataCount];
            Int16 address = resFrame.Address;
            try
            {
                for (int i = 0; i < resFrame.DataCount; )
                {
                    VAModbusRegister register = GetRegister(address);
                    if (register != null && register.Data != null)
                    {
                        Array.Copy(register.Data, 0, retData, i, 2);
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Value is not available for register " + address);
                        return null;
                    }
                    address++;
                    i = i + 2;
                    statusCode = StatusCode.Good;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);                
            }
            return retData;
        }
        #endregion

        #region private void GetRegisterRange()
        /// <summary>
        /// Loads the polling section and its four range lists, each only while it is still null, so
        /// repeated Initialize calls keep the first lists. With no polling section, all lists stay
        /// null and the poller reads nothing.
        /// </summary>
        private void GetRegisterRange()
        {
            if (_PollingSection == null) 
            {
                _PollingSection = (base.ModbusConfiguration).GetSection("pollingSection");
            }
            if (_PollingSection == null || _PollingSection.Children == null || _PollingSection.Children.Count <= 0)
                return;
            if (_HighFreqCollection == null) 
            {
                _HighFreqCollection = GetReadFreqCollection("HighFreqSection");
            }
            if (_MediumFreqCollection == null) 
            {
                _MediumFreqCollection = GetReadFreqCollection("MediumFreqSection");
            }
            if (_LowFreqCollection == null) 
            {
                _LowFreqCollection = GetReadFreqCollection("LowFreqSection");
            }
            if (_OneTimeReadCollection == null) 
            {
                _OneTimeReadCollection = GetReadFreqCollection("OneTimeFreqSection");
            }
        }
        #endregion

        #region public void ReadPollingAlgorithmSequence()
        /// <summary>
        /// One polling pass. Per pass, H is read four times, M twice, and L and O once each, with
        /// 100 ms between steps. Each step first refreshes the cache from the device and then
        /// publishes that letter's items from the cache.
        /// </summary>
        public void ReadPollingAlgorithmSequence()
        {
            try
            {
                string pollingSeq = "O,H,H,M,H,H,M,L";
                string[] modbusPollingSeqArray = pollingSeq.Split(new char[] { ',' });
                if (modbusPollingSeqArray != null && modbusPollingSeqArray.Length <= 0)
                    return;

                foreach (string frequencyName in modbusPollingSeqArray)
                {
                    ReadOnlyObservableConfigurationElementCollection registerCollection = GetRegisterCollection(frequencyName);
                    if (registerCollection != null)
                    {
                        // Once the one-time pass is done, "O" does no device read here, but its
                        // items are still published from the cache on every pass.
                        StatusCode readAndUpdateStatusCode = ReadAndUpdateRegisterValues(frequencyName, registerCollection);

                        // A failed step pauses polling and ends the pass early, so the auto-stop
                        // and one-time flags are not updated for it.
                        if (StatusCode.IsError(readAndUpdateStatusCode) || !CanReadAndUpdate)
                        {
                            CanReadAndUpdate = !(PausePollingThread = true);
                            return;
                        }

                        ReadAndUpdateFromCache(frequencyName);

                        System.Threading.Thread.Sleep(100);
                    }
                }
                // Auto-stop pauses without stopping, so the thread stays alive and idle until
                // StartPolling clears the pause.
                if (_IsAutoStopAfterOneCompleRead)
                {
                    if (ValueUpdatedEvent != null)
                    {
                        ValueUpdatedEvent("IsAutoStopAfterOneCompleRead", null);
                    }
                    PausePollingThread = true;
                }

                // The first complete pass marks the one-time ranges as done and raises
                // "IsOneTimeReadCompleted" once, until the flag is cleared again.
                if (!_OneTimeReadCompleted)
                {
                    OneTimeReadCompleted = true;
                    if (ValueUpdatedEvent != null)
                    {
                        ValueUpdatedEvent("IsOneTimeReadCompleted", null);

                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
        #endregion

        public override void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead)
        {
            this.IsAutoStopAfterOneCompleRead = isAutoStopAfterOneCompleteRead;
        }

        /// <summary>
        /// Clearing this makes the next pass read the one-time ranges again and raise the
        /// completion event again.
        /// </summary>
        public override void UpdateOneTimeReadStatus(bool isOneTimeReadCompleted)
        {
            this.OneTimeReadCompleted = isOneTimeReadCompleted;
        }

        /// <summary>
        /// Sets the stop flag, so the thread exits, and clears the one-time, auto-stop and read
        /// flags. A later StartPolling creates a fresh thread with an empty cache only if this
        /// thread has already exited.
        /// </summary>
        public override void PausePolling()
        {
            _StopPollingThread = this.PausePollingThread = true;
            OneTimeReadCompleted = IsAutoStopAfterOneCompleRead = CanReadAndUpdate = false;
        }

        /// <summary>
        /// Pauses without stopping. The thread stays alive, so a later StartPolling resumes it with
        /// the cache kept.
        /// </summary>
        public override void StopPolling()
        {
            CanReadAndUpdate = !(PausePollingThread = true);
        }

        #region private void ReadAndUpdateFromCache(string subscriptionName)
        /// <summary>
        /// Reads the letter's items through Read with a cache source and hands the whole result
        /// array to ItemValueResultUpdatedEvent when the status is good.
        /// </summary>
        private void ReadAndUpdateFromCache(string subscriptionName)
        {
            ItemCollection itemCollection = GetItemCollection(subscriptionName);
            ItemValueResult[] itemValueResultCollection;
            DiagnosticInfo[] diagnosticInfoCollection;
            OperationContext context = new OperationContext();
            context.Source = Source.Cache;//Reading data from cache

            StatusCode result = Read(context, itemCollection, out itemValueResultCollection, out diagnosticInfoCollection);

            if (StatusCode.IsGood(result) && this.ItemValueResultUpdatedEvent != null)
            {
                ItemValueResultUpdatedEvent(itemValueResultCollection);
            }

            // Marks the first publish of the one-time items.
            if (!_OneTimeReadUpdateCompleted && subscriptionName.Equals("O"))
            {
                OneTimeReadUpdateCompleted = true;
            }
        }
        #endregion
        #region private ItemCollection GetItemCollection(string frequencyName)
        /// <summary>
        /// Maps a sequence letter to its item list, or to null for unknown or empty letters.
        /// </summary>
        private ItemCollection GetItemCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName)) { return null; }
            switch (frequencyName)
            {
                case "H":
                    return _HighFreqItemsToRead;
                case "M":
                    return _MediumFreqItemsToRead;
                case "L":
                    return _LowFreqItemsToRead;
                case "O":
                    return _OneTimeFreqItemsToRead;
            }
            return null;
        }
        #endregion

        #region public event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;


        /// <summary>
        /// OnItemValueUpdateDelegate
        /// </summary>
        public override event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;
        /// <summary>
        /// OnValueUpdateDelegate
        /// </summary>
        public override event OnValueUpdateDelegate ValueUpdatedEvent;
        /// <summary>
        /// OnTagChangeDelegate
        /// </summary>
        public override event OnTagChangeDelegate TagChangedEvent;
        #endregion

        /// <summary>
        /// If the channel is not a VAModbusSlaveChannelMaster, the as-cast yields null and the call
        /// throws. That exception is logged and not rethrown.
        /// </summary>
        public override void WriteRDMMapToDevice()
        {
            try
            {
                (_Channel as VAModbusSlaveChannelMaster).WriteRDMMapToDevice();
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at DPIWcfService::WriteRDMMapToDevice " + ex.Message);
            }
        }

        /// <summary>
        /// On any failure the exception is logged and IsMapUpdated keeps the value the caller
        /// passed in.
        /// </summary>
        public override void GetRDMSlaveMapStatus(ref bool IsMapUpdated)
        {
            try
            {
                (_Channel as VAModbusSlaveChannelMaster).GetRDMSlaveMapStatus(ref IsMapUpdated);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at DPIWcfService::WriteRDMMapToDevice " + ex.Message);
            }
        }

        #region protected override void Dispose(bool isDisposable)
        /// <summary>
        /// On explicit disposal, aborts the polling thread if it is still alive, then disposes and
        /// clears the cached range lists, sections and item lists before the base disposal. The
        /// base disposal runs in both cases.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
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
                if (_OneTimeReadCollection != null)
                {
                    _OneTimeReadCollection.Dispose();
                    _OneTimeReadCollection = null;
                }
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
            base.Dispose(isDisposable);
        }
        #endregion 

        #endregion Methods
    }
}
