/*
 * Reads and writes device values over a fieldbus link, combining named FF commands with Modbus
 * registers carried over the same link, and runs a background polling loop that fills local
 * caches. Read and Write group the requested items by the command that serves them. Modbus-over-FF
 * items are sent as frames, one per address-contiguous group. StartPolling starts a thread that
 * walks the O,H,H,M,H,H,M,L sequence. Each step reads configured register ranges or command
 * parameters into the register and parameter lists, then reads the monitored items back from those
 * lists through Read with a cache source and raises them by event. Locked flags coordinate
 * pausing, stopping and one-time reads between callers and the polling thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO.Ports;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Threading;



using SOLRELIO;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.FF;
using SOLRELIO.Definitions;
using SOLRELIO.Common;
using SOLRELIO.Network;

using PRINENOR.Core;

namespace PRINENOR.FF
{
    /// <summary>
    /// Device traffic goes through base.Read and base.Write. This class decides what to send, keeps
    /// the polled results, and answers cache-source reads from them.
    /// </summary>
    public class VAFFDataSource : FFDataSource
    {
        #region Private Variables

        /// <summary>
        /// The first two lock objects guard the register list and the parameter list. Each of the
        /// others guards the flag behind the property of the matching name.
        /// </summary>
        private object _VAModbusRegisterReadObject = new object();
        private object _VAFFParameterReadObject = new object();
        private object _OneTimeReadUpdateObject = new object();
        private object _PausePollingThreadReadObject = new object();
        private object _OneTimeReadObject = new object();
        private object _IsAutoStopReadObject = new object();
        private object _CanReadAndUpdateObject = new object();
        private object _IsRunningReadObject = new object();

        /// <summary>
        /// Starts true, so ReadFromCache proceeds before polling begins. A failed range read,
        /// StopPolling, PausePolling, Disconnect or an interrupted pass clears it, and only
        /// StartPolling sets it true again.
        /// </summary>
        private bool _CanReadAndUpdate = true;

        /// <summary>
        /// When false, ReadFromCache returns before touching the cache, ReadAndUpdateFromCache
        /// publishes nothing, and the polling sequence ends its current pass.
        /// </summary>
        private bool CanReadAndUpdate 
        {
            get
            {
                lock (_CanReadAndUpdateObject) { return _CanReadAndUpdate; }
            }
            set
            {
                lock (_CanReadAndUpdateObject) { _CanReadAndUpdate = value; }
            }
        }

        /// <summary>
        /// Lock-guarded access to _IsRunning. The polling thread clears the field directly while it
        /// is paused.
        /// </summary>
        private bool IsRunning
        {
            get
            {
                lock (_IsRunningReadObject) { return _IsRunning; }
            }
            set
            {
                lock (_IsRunningReadObject) { _IsRunning = value; }
            }
        }

        /// <summary>
        /// Register ranges for each polling frequency, loaded once by GetRegisterRange. Each stays
        /// null when its section is missing or empty, and a null collection makes the polling
        /// sequence skip that letter.
        /// </summary>
        SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection _HighFreqCollection;
        SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection _MediumFreqCollection;
        SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection _LowFreqCollection;
        SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection _OneTimeReadCollection;

        /// <summary>
        /// The monitorVariableSection element, fetched on the first ListMonitoringItems call and
        /// reused after that.
        /// </summary>
        SOLRELIO.Configuration.Section _StatusMonitorVariableSection;

        /// <summary>
        /// Items published for each frequency letter, built by ListMonitoringItems. A null
        /// collection means nothing is published for that letter.
        /// </summary>
        ItemCollection _HighFreqItemsToRead, _MediumFreqItemsToRead, _LowFreqItemsToRead, _OneTimeFreqItemsToRead;
        /// <summary>
        /// Runs PollingAlgorithmThread. StartPolling replaces it only when it is null or no longer
        /// alive.
        /// </summary>
        System.Threading.Thread _PollingThread;
        /// <summary>
        /// Plain flag checked by the polling loop on each pass and by the range loop. Disconnect
        /// and PausePolling set it; StartPolling clears it.
        /// </summary>
        private bool _StopPollingThread;
        private ItemCollection _ItemCollection;

        /// <summary>
        /// Parameter values read by FF-command ranges during polling, one entry per item name,
        /// guarded by _VAFFParameterReadObject and read through GetFFParameter. A new empty list is
        /// created with each new polling thread.
        /// </summary>
        private List<FFParameter> _VAFFParameter;
        /// <summary>
        /// Two-byte register values keyed by Modbus address. The polling thread writes them and
        /// GetDataFromMap reads them for cache-source reads. A new empty list is created with each
        /// new polling thread.
        /// </summary>
        private List<VAModbusOverFFRegister> _VAModbusOverFFRegister;

        /// <summary>
        /// The pollingSection element, fetched on the first GetRegisterRange call.
        /// </summary>
        private Section _PollingSection;
        /// <summary>
        /// Holds whichever frequency element GetReadFreqCollection looked up last.
        /// </summary>
        private PollingFreqDefinition _FreqSection;

        /// <summary>
        /// Set once the one-time ("O") items have been published. StartPolling clears it only when
        /// it creates a new thread.
        /// </summary>
        private bool _OneTimeReadUpdateCompleted;
        /// <summary>
        /// While true, the polling loop sleeps instead of reading. Failed reads, auto-stop,
        /// StopPolling, PausePolling and Disconnect set it; StartPolling clears it.
        /// </summary>
        private bool _PausePollingThread;
        /// <summary>
        /// Set after the first complete pass of the sequence. From then on the "O" ranges are not
        /// read again until PausePolling clears it.
        /// </summary>
        private bool _OneTimeReadCompleted;
        /// <summary>
        /// When true, each completed pass raises the auto-stop notice and pauses polling. Set
        /// through UpdateAutoStopStatus and cleared by PausePolling.
        /// </summary>
        private bool _IsAutoStopAfterOneCompleRead;
        private bool _IsRunning;

        /// <summary>
        /// ItemValueResultUpdatedEvent receives polled values. ValueUpdatedEvent receives the
        /// one-time and auto-stop notices by name. TagChangedEvent fires when VA_Tag is written.
        /// </summary>
        public override event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;
        public override event OnValueUpdateDelegate ValueUpdatedEvent;
        public override event OnTagChangeDelegate TagChangedEvent;

        /// <summary>
        /// Each property below takes the field's own lock. The polling loop reads some of these
        /// fields directly without going through the property.
        /// </summary>
        private bool OneTimeReadUpdateCompleted
        {
            get
            {
                lock (_OneTimeReadUpdateObject) { return _OneTimeReadUpdateCompleted; }
            }
            set
            {
                lock (_OneTimeReadUpdateObject) { _OneTimeReadUpdateCompleted = value; }
            }
        }

        private bool PausePollingThread
        {
            get
            {
                lock (_PausePollingThreadReadObject) { return _PausePollingThread; }
            }
            set
            {
                lock (_PausePollingThreadReadObject) { _PausePollingThread = value; }
            }
        }

        private bool OneTimeReadCompleted
        {
            get
            {
                lock (_OneTimeReadObject) { return _OneTimeReadCompleted; }
            }
            set
            {
                lock (_OneTimeReadObject) { _OneTimeReadCompleted = value; }
            }
        }

        private bool IsAutoStopAfterOneCompleRead
        {
            get
            {
                lock (_IsAutoStopReadObject) { return _IsAutoStopAfterOneCompleRead; }
            }
            set
            {
                lock (_IsAutoStopReadObject) { _IsAutoStopAfterOneCompleRead = value; }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only this constructor creates _ItemCollection. Dispose checks it for null, so an
        /// instance built with the other constructor is still disposed without error.
        /// </summary>
        public VAFFDataSource()
        {
            _ItemCollection = new ItemCollection();
        }

        /// <summary>
        /// Hands the connection properties to the base. _ItemCollection stays null on this path.
        /// </summary>
        public VAFFDataSource(NamedProperties connectionProperties) : base(connectionProperties)
        {

        }

        #endregion

        #region Overriden Methods

        public override DiagnosticInfo Initialize()
        {
            DiagnosticInfo info = base.Initialize();
            if ((info != null) && (StatusCode.IsGood(info.StatusCode)))
            {
                // Register ranges are loaded only after the base initialization reports a good
                // status. The empty prefix keeps the section names plain, such as
                // "HighFreqSection".
                GetRegisterRange(string.Empty);
            }

            return info;
        }

        /// <summary>
        /// Gives the EHO variant text for the read variant value
        /// </summary>
        /// <param Name="value"></param>
        /// <returns></returns>
        private string GetEHOVarient(object value)
        {
            // Only the first character of the value's text picks the label. For example, a value
            // of 23 gives "2" and the motor-based text; any first character other than 1 to 4
            // gives an empty string.
            switch (value.ToString().Substring(0, 1))
            {
                case "1": return "->(EHO SR Accumulator based)";
                case "2": return "->(EHO SR Motor based)";
                case "3": return "->(EHO Double Acting)";
                case "4": return "->(SEHO Integrated Firmware)";
                default: return String.Empty;
            }
        }

        /// <summary>
        /// Groups the requested items by the FF command that reads them. Modbus-over-FF items are
        /// answered from the device or from the register cache, depending on context.Source. Each
        /// command then runs once for all of its items. itemValueResultCollection holds one entry
        /// per requested item, in request order. A failed register read or pre-read returns its
        /// status at once. A failed command read stops the command loop and its status is returned.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode result = StatusCode.Good;

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            itemValueResultCollection = new ItemValueResultCollection();
            // Collects the items that resolve to a Modbus-over-FF definition; they are passed to
            // the register read below.
            ItemCollection modbusCommands = new ItemCollection();

            // Create Map which has the Command name as Key and value as the list of FFVariables
            Dictionary<string, List<string>> ffCommands = new Dictionary<string, List<string>>();
            ItemValueResultCollection modbusOverFFReadResult;
            ItemValueResultCollection preReadResult;

            // Add the default result.
            foreach (var item in itemsToRead)
            {
                ItemValueResult itemResult = new ItemValueResult(new SOLRELIO.Data.ItemIdentifier(item.Name));
                itemValueResultCollection.Add(itemResult);
            }

            foreach (var item in itemsToRead)
            {
                if (item == null)
                    continue;
                // The read command comes from the device configuration. If it is empty, or the
                // item is flagged as Modbus, the item goes to the Modbus-over-FF lookup, which can
                // replace the name with the definition's own name.
                string commandName = _FFDeviceConfiguration.GetReadCommandName(item.Name);

                if (item.IsModbusItem
                    || string.IsNullOrEmpty(commandName))
                {
                    //check if this is a modbusOverFF
                    ModbusOverFFCommandDefinition command = _FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                    if (command != null)
                    {
                        modbusCommands.Add(item);
                        commandName = command.Name;
                    }
                }

                // An item that has no command name after both lookups keeps only its default
                // result, with no value.
                if (!string.IsNullOrEmpty(commandName))
                {
                    // An item name requested twice is queued only once for its command.
                    if (ffCommands.ContainsKey(commandName))
                    {
                        if (!ffCommands[commandName].Contains(item.Name))
                            ffCommands[commandName].Add(item.Name);
                    }
                    else
                    {
                        List<string> variableList = new List<string>();
                        variableList.Add(item.Name);
                        ffCommands.Add(commandName, variableList);
                    }
                }
            }

            modbusOverFFReadResult = null;

            Dictionary<string, ItemCollection> modbusCommandMap = GetReadCommandItemsMap(modbusCommands);

            // Read Modbus registers and update the itemValueResultCollection & ffCommandList
            ModbusOverFFItemCollection oFFCollection = GetModbusRegisters(modbusCommandMap);
            // With no register items, no register read takes place and modbusOverFFReadResult
            // stays null, so the later steps use only the FF commands.
            if ((oFFCollection != null) && (oFFCollection.Count > 0))
            {
                // A device-source read goes through base.Read. Any other source, such as the cache
                // source the polling thread uses, is answered by ReadFromCache from the register
                // list.
                if (context.Source == Source.Device)
                    result = base.Read(context, oFFCollection, out modbusOverFFReadResult, out diagnosticInfoCollection);
                else
                    result = ReadFromCache(context, oFFCollection, out modbusOverFFReadResult, out diagnosticInfoCollection);

                if (!StatusCode.IsGood(result))
                    return result;
            }

            preReadResult = null;
            // Pre-read items are read before the commands run, so their results can be handed to
            // each command through SetReadResult.
            ItemCollection preReadItems = GetPreReadCommands(itemsToRead, context.Source);
            if ((preReadItems != null) && (preReadItems.Count > 0))
            {
                result = PreRead(context, preReadItems, out preReadResult, out diagnosticInfoCollection);
                if (!StatusCode.IsGood(result))
                    return result;
            }

            // Commands run in dictionary key order. The first command whose read fails stops the
            // loop, its status is returned, and the items of later commands keep their default
            // results.
            foreach (string commandName in ffCommands.Keys)
            {
                FFCommand ffCommand = _FFDeviceConfiguration.GetCommandByName(commandName);
                if (ffCommand != null)
                {
                    //If we read from register and command is same then no need to make a device call
                    //We can update the result from that operation
                    if ((modbusOverFFReadResult != null) && (modbusOverFFReadResult.Count > 0))
                    {
                        // When a register result has the same name as the command, it answers the
                        // item directly. Its bytes are converted using the tag's DataType as the
                        // converter name, the item is marked good, and no command call is made.
                        ItemValueResult itemResult = modbusOverFFReadResult.Where(M => (M.Name == commandName)).FirstOrDefault();

                        if (itemResult != null)
                        {
                            ItemValueResult result_item = itemValueResultCollection[commandName];
                            if (result_item != null)
                            {
                                byte[] buffer = ((itemResult.Value == null) ? null : (itemResult.Value as byte[]));
                                // A null value, or a value that is not a byte array, leaves the
                                // result value null.
                                result_item.Value = (buffer != null) ? GetHostValue(buffer, oFFCollection.Where(M => (M.Tag.Name == commandName)).FirstOrDefault().Tag.DataType) : null;
                            }

                            itemValueResultCollection[result_item.Name].Value = result_item.Value;
                            itemValueResultCollection[result_item.Name].StatusCode = (StatusCode)StatusCode.Good.Code;

                            continue;
                        }
                    }

                    // Create an ItemCollection of only the read variables for this command.
                    ItemCollection itemListForThisCommand = new ItemCollection();
                    // Only the item names are carried into the command's own item list.
                    foreach (string itemName in ffCommands[commandName])
                    {
                        itemListForThisCommand.Add(new SOLRELIO.Data.Item(itemName));
                    }

                    if ((modbusOverFFReadResult != null) && (modbusOverFFReadResult.Count > 0))
                    {
                        ffCommand.SetReadResult(modbusOverFFReadResult, diagnosticInfoCollection);
                    }

                    if ((preReadResult != null) && (preReadResult.Count > 0))
                    {
                        ffCommand.SetReadResult(preReadResult, diagnosticInfoCollection);
                    }

                    ItemValueResultCollection subReadResults;
                    // On success, the command's status is copied to each of its items found in the
                    // results, including items for which the command returned no value.
                    StatusCode subResult = ffCommand.Read(context, itemListForThisCommand, out subReadResults, out diagnosticInfoCollection);
                    if (StatusCode.IsGood(subResult))
                    {
                        foreach (SOLRELIO.Data.Item item in itemListForThisCommand)
                        {
                            if (item != null
                             && (itemValueResultCollection.Contains(item.Name)))
                            {
                                ItemValueResult itemValueResult = itemValueResultCollection[item.Name];

                                if (subReadResults != null
                                && (subReadResults.Contains(item.Name))
                                && subReadResults[item.Name] != null
                                && itemValueResult != null)
                                {
                                    // VA_EHOVarient is stored as the label returned by
                                    // GetEHOVarient instead of the raw value. All other items keep
                                    // the raw value.
                                    if (item.Name == "VA_EHOVarient")
                                    {
                                        //Value should converts to Software_Varient_EHO-II
                                        itemValueResult.Value = GetEHOVarient(subReadResults[item.Name].Value);
                                    }
                                    else
                                    {
                                        itemValueResult.Value = subReadResults[item.Name].Value;
                                        itemValueResultCollection[item.Name].Value = subReadResults[item.Name].Value;
                                    }
                                }

                                itemValueResult.StatusCode = subResult;
                            }

                        }
                    }
                    else
                    {
                        result = subResult;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the items between Modbus-over-FF writes and FF command writes, then copies each
        /// sub-write's status into itemResultCollection at the item's position in itemsToWrite.
        /// Unlike Read, a failing command does not stop the commands after it; the last failing
        /// status is returned. The caller supplies itemResultCollection, and positions beyond its
        /// length receive no result.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] itemResultCollection, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode result = StatusCode.Good;
            Dictionary<string, List<string>> ffCommands = new Dictionary<string, List<string>>();
            ModbusOverFFItemValueCollection modbusItems = new ModbusOverFFItemValueCollection();

            foreach (ItemValue item in itemsToWrite)
            {
                int index = itemsToWrite.IndexOf(item);

                if (itemResultCollection != null && index < itemResultCollection.Length)
                {
                    ItemResult itemResult = new ItemResult();
                    itemResult.Name = item.Name;
                    // Every position starts with this fixed status, so an item that no sub-write
                    // reaches keeps it.
                    itemResult.StatusCode = (StatusCode)0x80000000;

                    itemResultCollection[index] = itemResult;
                }
            }

            foreach (ItemValue item in itemsToWrite)
            {
                //Get the write command related to this item
                string commandName = _FFDeviceConfiguration.GetWriteCommandName(item.Name);

                // Items without a configured write command that are Modbus-over-FF items go to the
                // Modbus-over-FF write, as the read hands them to the Modbus-over-FF read; others
                // use their own name as the command name.
                if (string.IsNullOrEmpty(commandName))
                {
                    ModbusOverFFCommandDefinition command = _FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                    if (command != null)
                    {
                        modbusItems.Add(new ModbusOverFFItemValue(command, item.Value));
                        continue;
                    }

                    commandName = item.Name;
                }

                // Items sharing a write command are written together in one call; a name repeated
                // in the request is queued once.
                if (ffCommands.ContainsKey(commandName))
                {
                    if (!ffCommands[commandName].Contains(item.Name))
                        ffCommands[commandName].Add(item.Name);
                }
                else
                {
                    List<string> variableList = new List<string>();
                    variableList.Add(item.Name);
                    ffCommands.Add(commandName, variableList);
                }
            }

            if (modbusItems.Count > 0)
            {
                ModbusOverFFItemResultCollection modbusResults;
                DiagnosticInfoCollection modbusDiagnostics;
                // All Modbus-over-FF items go in a single call to the collection overload below,
                // which splits them into frames.
                StatusCode modbusResult = Write(context, modbusItems, out modbusResults, out modbusDiagnostics);

                foreach (ModbusOverFFItemResult modbusItemResult in modbusResults)
                {
                    // Each Modbus result is mapped back to the caller's position through its tag
                    // name.
                    int index = itemsToWrite.IndexOf(itemsToWrite[modbusItemResult.Tag.Name]);
                    if (itemResultCollection != null && index != -1 && index < itemResultCollection.Length)
                    {
                        itemResultCollection[index].StatusCode = (StatusCode)modbusItemResult.StatusCode;
                    }
                }

                // A Modbus failure is recorded, but the FF command writes still run.
                if (!StatusCode.IsGood(modbusResult))
                {
                    result = modbusResult;
                }
            }

            foreach (string commandName in ffCommands.Keys)
            {
                if (!string.IsNullOrEmpty(commandName))
                {
                    FFCommand ffCommand = _FFDeviceConfiguration.GetCommandByName(commandName);

                    // A command name with no configured command is logged, and its items keep
                    // their initial status.
                    if (ffCommand == null)
                    {
                        Log.Error(string.Format("ffDataSource::Write:Unable to get ffCommand for the commandName {0}", commandName));
                        continue;
                    }

                    ItemValueCollection subItemsToWrite = new ItemValueCollection();
                    foreach (string variableName in ffCommands[commandName])
                    {
                        subItemsToWrite.Add(itemsToWrite[variableName]);
                    }

                    ItemResultCollection subItemResultCollection;
                    DiagnosticInfoCollection subDiagnosticInfoCollection;

                    StatusCode subResult = ffCommand.Write(context, subItemsToWrite, out subItemResultCollection, out subDiagnosticInfoCollection);

                    foreach (var item in subItemsToWrite)
                    {
                        ItemValue orginalItem = itemsToWrite[item.Name];

                        if (orginalItem != null)
                        {
                            int originalIndex = itemsToWrite.IndexOf(orginalItem);
                            // The item's position in the sub-collection indexes the command's
                            // result collection; its position in itemsToWrite indexes the caller's
                            // array.
                            int subDiagIndex = subItemsToWrite.IndexOf(orginalItem);

                            if (subDiagIndex != -1
                                && originalIndex != -1
                             && (itemResultCollection != null && originalIndex < itemResultCollection.Length))
                            {
                                itemResultCollection[originalIndex].StatusCode = subItemResultCollection[subDiagIndex].StatusCode;
                            }
                        }
                    }

                    if (!StatusCode.IsGood(subResult))
                    {
                        result = subResult;
                    }
                }
            }

            // Track the changes of Tag in the VAFieldBusSetup

            foreach (ItemValue item in itemsToWrite)
            {
                // After all writes, each non-null VA_Tag value raises TagChangedEvent with the
                // connection properties, whatever the write status was.
                if (item != null
                    && item.Name.Equals("VA_Tag")
                    && item.Value != null
                    && TagChangedEvent != null)
                {
                    //Tag is changed by user, inform to the UI Panel about changed value
                    TagChangedEvent(base.ConnectionProperties, item.Name, item.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the given items through the FF commands that read them and returns one result per
        /// item, in request order. Items are taken in turn, and each new command name is added to
        /// ffCommands. Every command seen so far then reads the whole itemsToRead, and the current
        /// item's value and the latest status are copied into its result. The returned status is
        /// that of the last command read, or Good when no command was found.
        /// </summary>
        public StatusCode PreRead(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode result = StatusCode.Good;

            itemValueResultCollection = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
           
            // Create Map which has the Command name as Key and value as the list of FFVariables
            Dictionary<string, List<string>> ffCommands = new Dictionary<string, List<string>>();

            // Add the default result.
            foreach (var item in itemsToRead)
            {
                ItemValueResult itemResult = new ItemValueResult(new SOLRELIO.Data.ItemIdentifier(item.Name));
                itemValueResultCollection.Add(itemResult);
            }

            List<string> itemNames = new List<string>();
            foreach (var item in itemsToRead)
            {
                if (!itemNames.Contains(item.Name))
                    itemNames.Add(item.Name);

                string commandName = _FFDeviceConfiguration.GetReadCommandName(item.Name);
                if (!ffCommands.Keys.Contains(commandName))
                    ffCommands.Add(commandName, itemNames);

                foreach (string command in ffCommands.Keys)
                {
                    FFCommand ffCommand = _FFDeviceConfiguration.GetCommandByName(command);

                    if (ffCommand != null)
                    {
                        ItemValueResultCollection subReadResults = null;
                        if ((itemsToRead != null)
                            && itemsToRead.Count > 0)
                        {
                            result = ffCommand.Read(context, itemsToRead, out subReadResults, out diagnosticInfoCollection);
                        }

                        ItemValueResult itemValueResult = itemValueResultCollection[item.Name];

                        if (subReadResults != null
                        && (subReadResults.Contains(item.Name))
                        && subReadResults[item.Name] != null
                        && itemValueResult != null)
                        {
                            itemValueResult.Value = subReadResults[item.Name].Value;
                        }

                        itemValueResult.StatusCode = (StatusCode)result.Code;
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Writes Modbus-over-FF values as frames. Items are grouped by location type, sorted by
        /// address and split into address-contiguous runs, and each run is sent through base.Write
        /// as one frame. Every item starts with the same fixed status in both result collections,
        /// and a successful frame overwrites the status of its items. The first failing frame
        /// returns at once and later frames are not sent. Empty input returns Bad, because no frame
        /// sets the result.
        /// </summary>
        public override StatusCode Write(OperationContext context, ModbusOverFFItemValueCollection itemCollection, out ModbusOverFFItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode result = StatusCode.Bad;

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusOverFFItemResultCollection();

            Dictionary<LocationType, List<ModbusOverFFItemValue>> mapCollection = new Dictionary<LocationType, List<ModbusOverFFItemValue>>();
            List<ModbusOverFFItemValueCollection> subOverFfCollectionList;

            foreach (ModbusOverFFItemValue item in itemCollection)
            {
                resultCollection.Add(new ModbusOverFFItemResult(item.Tag) { StatusCode = 0x803B0000 });

                diagnosticInfoCollection.Add(new DiagnosticInfo() { StatusCode = (StatusCode)0x803B0000 });

                try
                {
                    // If grouping throws, the exception is logged and the item is left out of the
                    // writes; its result keeps the initial status.
                    if (!mapCollection.ContainsKey(item.Tag.LocationType))
                        mapCollection.Add(item.Tag.LocationType, new List<ModbusOverFFItemValue>());

                    mapCollection[item.Tag.LocationType].Add(item);
                }
                catch (Exception ex)
                {
                    Log.ErrorException(string.Empty, ex);
                }
            }

            //
            // Iterate throug each of the locationType
            //
            foreach (KeyValuePair<LocationType, List<ModbusOverFFItemValue>> value in mapCollection)
            {
                subOverFfCollectionList = new List<ModbusOverFFItemValueCollection>();

                ModbusOverFFItemValueCollection oFFValueCollection = null;
                // This start value differs from the first sorted address unless that address is
                // -123, so the first item opens a run.
                int ffCommandAddress = -123;
                foreach (ModbusOverFFItemValue itemValue in value.Value.OrderBy(item => item.Tag.Address).ToList())
                {
                    if (ffCommandAddress != itemValue.Tag.Address)
                    {
                        oFFValueCollection = new ModbusOverFFItemValueCollection();
                        subOverFfCollectionList.Add(oFFValueCollection);
                    }

                    oFFValueCollection.Add(itemValue);

                    // Bit types advance one address per item. Other types advance by Tag.Length /
                    // 2, reading Length as bytes in two-byte registers. For example, registers at
                    // 10 (Length 4), 12 (Length 2) and 15 give the runs {10, 12} and {15}: 12
                    // equals 10 + 2, but 15 differs from 13.
                    if ((value.Key == LocationType.InputBit)
                    || (value.Key == LocationType.Coil))
                    {
                        ffCommandAddress = (itemValue.Tag.Address + 1);
                    }
                    else
                    {
                        ffCommandAddress = (itemValue.Tag.Address + (itemValue.Tag.Length / 2));
                    }
                }

                foreach (ModbusOverFFItemValueCollection subOverFfCollection in subOverFfCollectionList)
                {
                    DiagnosticInfo subDiagInfo = null;
                    ModbusOverFFFrame reqFrame,
                                      resFrame = null;

                    try
                    {
                        // Each run becomes one write frame addressed to the Modbus slave address
                        // from the device identity.
                        reqFrame = _WriteFrameBuilder.BuildFrame(Convert.ToInt16(base.Identity.ModbusSlaveAddress), subOverFfCollection);

                        result = base.Write(context, reqFrame, out resFrame, out subDiagInfo);

                        // A frame counts as written only if the status is good and the response
                        // holds data. Otherwise the method returns immediately with the current
                        // status.
                        if (StatusCode.IsGood(result)
                        && (resFrame != null)
                        && (resFrame.Data != null))
                        {
                            //Update results
                            foreach (ModbusOverFFItemValue itemValue in subOverFfCollection)
                            {
                                // Results are found by tag name. The diagnostic at the same index
                                // is updated too, because both collections were filled in the same
                                // order.
                                int index = resultCollection.IndexOf(itemValue.Tag.Name);

                                if (index > -1)
                                {
                                    resultCollection[index].StatusCode = result.Code;
                                    diagnosticInfoCollection[index].StatusCode = result;
                                }
                            }
                        }
                        else
                            return result;
                    }
                    catch (ConfigurationException e)
                    {
                        Log.ErrorException(string.Empty, e);
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Wraps one value in a collection and uses the collection overload. itemResult keeps its
        /// initial code unless the write is good and the tag's result is found, in which case it
        /// takes the overall status code.
        /// </summary>
        public override StatusCode Write(OperationContext context, ModbusOverFFItemValue itemValue, out ModbusOverFFItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode result = StatusCode.Good;

            itemResult = new ModbusOverFFItemResult(itemValue.Tag, 0x80000000); // Default bad.
            diagnosticInfo = new DiagnosticInfo();
            ModbusOverFFItemResultCollection resultCollection = null;
            DiagnosticInfoCollection diagCollection = null;
            ModbusOverFFItemValueCollection itemCollection = new ModbusOverFFItemValueCollection();

            itemCollection.Add(itemValue);

            result = Write(context, itemCollection, out resultCollection, out diagCollection);

            if (StatusCode.IsGood(result))
            {
                int index = resultCollection.IndexOf(itemValue.Tag.Name);

                if (index > -1)
                {
                    var subItemResult = resultCollection[index];
                    subItemResult.StatusCode = result.Code;

                    diagnosticInfo.StatusCode = result;
                    subItemResult.StatusCode = resultCollection[index].StatusCode;
                    itemResult.StatusCode = result.Code;
                }
            }

            return result;

        }

        /// <summary>
        /// Converts raw device bytes into a host value using the converter named by
        /// deviceToHostConverter; Read passes the tag's DataType. With null data no conversion
        /// runs, and the Value of a new result object is returned.
        /// </summary>
        private object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            IDeviceToHostConverter _DeviceToHostConverter = GetDeviceToHostConvertor(deviceToHostConverter);

            ModbusOverFFItemValueResult convertedValue = new ModbusOverFFItemValueResult();
            if (data != null)
            {
                MemoryStream inputMemoryStream = new MemoryStream(data);
                _DeviceToHostConverter.Convert(inputMemoryStream, ref convertedValue);
            }

            return convertedValue.Value;
        }

        /// <summary>
        /// Overrides base class Disconnect.
        /// </summary>
        public override void Disconnect()
        {
            // Setting the stop flag makes the polling loop exit, so the thread ends. Pausing and
            // disabling reads beforehand means an in-progress cycle stops at its next check.
            CanReadAndUpdate = !(_StopPollingThread = PausePollingThread = true);
            base.Disconnect();
        }

        #endregion

        #region Polling

        /// <summary>
        /// Loads the register ranges for each polling frequency from pollingSection, with
        /// ApplicationType prefixed to the section names. Each collection is looked up only while
        /// it is still null, so repeated calls keep what was found first. A missing or childless
        /// pollingSection leaves all four null, and polling then reads no registers.
        /// </summary>
        protected void GetRegisterRange(string ApplicationType)
        {
            //Read section for High Freq values
            if (_PollingSection == null)
                _PollingSection = _FFDeviceConfiguration.GetSection("pollingSection");
            if ((_PollingSection != null)
                && (_PollingSection.Children) != null
                && (_PollingSection.Children.Count > 0))
            {
                //Get the High Frequency Range of Read Registers
                if (_HighFreqCollection == null)
                    _HighFreqCollection = GetReadFreqCollection(ApplicationType + "HighFreqSection");

                //Get the Medium Frequency Range of Read Registers
                if (_MediumFreqCollection == null)
                    _MediumFreqCollection = GetReadFreqCollection(ApplicationType + "MediumFreqSection");

                //Get the low Frequency Range of Read Registers
                if (_LowFreqCollection == null)
                    _LowFreqCollection = GetReadFreqCollection(ApplicationType + "LowFreqSection");

                //Get the One time Range of Read Registers
                if (_OneTimeReadCollection == null)
                    _OneTimeReadCollection = GetReadFreqCollection(ApplicationType + "OneTimeFreqSection");
            }

            return;
        }

        /// <summary>
        /// Returns the element's children only when it is a PollingFreqDefinition with at least one
        /// child; otherwise returns null. The element found is kept in _FreqSection, which
        /// therefore holds the last one looked up.
        /// </summary>
        private SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection GetReadFreqCollection(string sectionName)
        {
            _FreqSection = _PollingSection.GetElement(sectionName) as PollingFreqDefinition;
            if ((_FreqSection != null)
                && (_FreqSection.Children != null)
                && (_FreqSection.Children.Count > 0))
            {
                return _FreqSection.GetChildren();
            }

            return null;
        }

        /// <summary>
        /// Starts Polling.
        /// Once the manager starts the VAFFDataSource, it calls the manager to start polling; manager calls StartPolling.
        /// When re-authenticating after a logout, we need to resume polling; this is done by calling StartPolling again.
        /// </summary>
        /// <param name="userName">Username which is logged in</param>
        /// <returns>true if polling started successfully; false otherwise</returns>
        public override bool StartPolling(string userName)
        {
            //Get all the Monitoring items
            ListMonitoringItems();

            // A new thread is created only when none is alive. Only a new thread starts with empty
            // register and parameter caches and with one-time publishing enabled again. A thread
            // still alive after PausePolling or Disconnect is kept, with its stop flag cleared.
            if ((_PollingThread == null) || (!_PollingThread.IsAlive))
            {
                OneTimeReadUpdateCompleted = _StopPollingThread = false;
                _VAModbusOverFFRegister = new List<VAModbusOverFFRegister>();
                _VAFFParameter = new List<FFParameter>();

                _PollingThread = new System.Threading.Thread(new System.Threading.ThreadStart(PollingAlgorithmThread));
                _PollingThread.IsBackground = true;
                _PollingThread.Start();
            }
            else
                _StopPollingThread = false;

            // Both paths re-enable reads and clear the pause, so a thread paused by StopPolling or
            // by a failed read resumes on its next loop pass. The method returns true in every
            // case.
            CanReadAndUpdate = true;
            PausePollingThread = false;

            return true;
        }

        private void PollingAlgorithmThread()
        {
            // The loop runs until the stop flag is set by Disconnect or PausePolling. While
            // paused it sleeps 30 ms per pass instead of reading.
            while (!_StopPollingThread)
            {
                if (!_PausePollingThread)
                    ReadPollingAlgorithmSequence();
                else
                {
                    _IsRunning = false;
                    System.Threading.Thread.Sleep(30);
                }

                System.GC.Collect(); // IMP: Must write to free-up resources on closing the application.
            }
        }

        /// <summary>
        /// Runs one pass over the frequency letters. For each letter with configured ranges, it
        /// refreshes the caches from the device and then publishes that letter's monitored items
        /// from the caches. A failed refresh, or reads being disabled, pauses polling and ends the
        /// pass early, so the end-of-pass notices are not raised for that pass.
        /// </summary>
        public void ReadPollingAlgorithmSequence()
        {
            // In each pass the high ranges are read four times, medium twice, and low and one-time
            // once each. After the first complete pass, the one-time step reads and publishes
            // nothing new.
            string sequence = "O,H,H,M,H,H,M,L";
            string[] value = sequence.Split(',');
            if ((value != null)
                && (value.Length > 0))
            {
                foreach (string s in value)
                {
                    //O - OneTimeFreqSection
                    //H - HighFreqSection
                    //M - MediumFreqSection
                    //L - LowFreqSection

                    SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection regCollection = GetRegisterCollection(s);

                    // A letter whose register collection is null is skipped completely, including
                    // its publishing, even if monitored items exist for it.
                    if (regCollection != null)
                    {
                        //Read Register value in the given collection and update the Register Cache
                        if ((StatusCode.IsError(ReadAndUpdateRegisterValues(s, regCollection)))
                         || !CanReadAndUpdate)
                        {
                            //Break the infite loop and restart from the begining
                            CanReadAndUpdate = !(PausePollingThread = true);
                            return;
                        }
                        else
                        {
                            ReadAndUpdateFromCache(s);
                        }
                    }
                }

                // Auto-stop pauses polling after a complete pass. The thread keeps looping and
                // sleeping until StartPolling clears the pause.
                if (_IsAutoStopAfterOneCompleRead)
                {
                    if (ValueUpdatedEvent != null)
                        ValueUpdatedEvent("IsAutoStopAfterOneCompleRead", null);

                    PausePollingThread = true;
                }

                // The one-time completion notice is raised once, at the end of the first complete
                // pass. PausePolling clears the flag, so the pass after a restart raises the
                // notice again.
                if (!_OneTimeReadCompleted)
                {
                    OneTimeReadCompleted = true;
                    if (ValueUpdatedEvent != null)
                        ValueUpdatedEvent("IsOneTimeReadCompleted", null);
                }
            }
        }

        /// <summary>
        /// Publishes the monitored items of one letter by reading them through Read with a cache
        /// source, so Modbus-over-FF items come from the register list and not from the device.
        /// Nothing is published when reads are disabled, the letter has no items, or the one-time
        /// items were already published. Results are raised only when the read status is good.
        /// </summary>
        private void ReadAndUpdateFromCache(string subscriptionName)
        {
            // Get the items to read using the device config polling section
            ItemCollection itemsToRead = GetItemCollection(subscriptionName);

            if (!CanReadAndUpdate
                || (itemsToRead == null)
                || (_OneTimeReadUpdateCompleted && subscriptionName == "O"))
                return;

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;

            OperationContext contextFromCache = new OperationContext();
            contextFromCache.Source = Source.Cache;

            var result = Read(contextFromCache, itemsToRead, out results, out diagnostics);

            if (StatusCode.IsGood(result))
            {
                ItemValueResult[] updateResults = results.Cast<ItemValueResult>().ToArray();
                if (ItemValueResultUpdatedEvent != null)
                {
                    ItemValueResultUpdatedEvent(updateResults);
                }
            }

            // The one-time items count as published after this attempt, even when the read status
            // was not good.
            if (!_OneTimeReadUpdateCompleted && subscriptionName == "O")
                OneTimeReadUpdateCompleted = true;
        }

        /// <summary>
        /// Refreshes the caches for each range in one frequency collection. A plain register range
        /// is read from the device as one block and stored register by register. A range flagged as
        /// an FF command reads that command's parameters and stores each value by name. The loop
        /// ends on stop or pause, and on a read error, which also pauses polling and disables
        /// reads; the error status is returned so the caller ends the pass.
        /// </summary>
        private StatusCode ReadAndUpdateRegisterValues(string subscriptionName, SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection collection)
        {
            StatusCode result = StatusCode.Good;
            // Once OneTimeReadCompleted is set, the "O" ranges are not read, and Good is returned
            // so the pass continues.
            if (subscriptionName == "O"
             && _OneTimeReadCompleted)
            {
                return result;
            }

            foreach (IConfigurationElement register in collection)
            {
                PRINENOR.Core.PollingRangeDefinition registerRange = (PRINENOR.Core.PollingRangeDefinition)register;
                if (_StopPollingThread || PausePollingThread)
                    //If polling has been stopped through property set from UI, then break the loop
                    break;

                if (StatusCode.IsError(result))
                    //In case device properties has changed
                    break;

                if (registerRange.IsFFCommand == false)
                {
                    //Must read register one by one
                    ModbusOverFFFrame resFrame = null;
                    DiagnosticInfo info = null;
                    // A range from StartAddress 100 to EndAddress 103 asks for (103 - 100 + 1) * 2
                    // = 8 bytes, which BuildFrame turns into a quantity of 4 registers starting at
                    // 100.
                    ModbusOverFFFrame reqFrame = BuildFrame(base.Address, registerRange.StartAddress, (registerRange.EndAddress - registerRange.StartAddress + 1) * 2);

                    OperationContext context = new OperationContext();
                    context.Priority = (int)DPIThreadPriority.LOWEST;

                    result = base.Read(context, reqFrame, out resFrame, out info);

                    if (StatusCode.IsGood(result)
                     && resFrame != null
                     && resFrame.Data != null)
                    {
                        // j moves through the response two bytes per register, so registers 100 to
                        // 103 take bytes 0-1, 2-3, 4-5 and 6-7. A register whose offset is at or
                        // past the response length is left unchanged.
                        int j = 0;
                        for (int i = registerRange.StartAddress; i <= registerRange.EndAddress; j += 2, i++)
                        {
                            //Get the register : If null create else update
                            VAModbusOverFFRegister vaRegister = GetRegister((short)i);
                            // A register read for the first time gets its own two-byte buffer and
                            // is added under the register lock. A register already present has its
                            // bytes overwritten.
                            if (vaRegister == null)
                            {
                                if ((resFrame.Data != null)
                                    && (resFrame.Data.Length > j))
                                {
                                    vaRegister = new VAModbusOverFFRegister();
                                    vaRegister.Address = (short)i;
                                    vaRegister.Data = new byte[2];
                                    Array.Copy(resFrame.Data, j, vaRegister.Data, 0, 2);
                                    lock (_VAModbusRegisterReadObject)
                                    {
                                        _VAModbusOverFFRegister.Add(vaRegister);
                                    }
                                }
                            }
                            else
                            {
                                if ((resFrame.Data != null)
                                && (resFrame.Data.Length > j))
                                {
                                    Array.Copy(resFrame.Data, j, vaRegister.Data, 0, 2);
                                    lock (_VAModbusRegisterReadObject)
                                    {
                                        _VAModbusOverFFRegister.Where(R => R.Address == vaRegister.Address).FirstOrDefault().Data = vaRegister.Data;
                                    }
                                }

                            }
                        }
                    }
                    else if (StatusCode.IsError(result))
                    {
                        Log.Debug(string.Format("Failed to read data for register range {0} - {1}", registerRange.StartAddress, registerRange.EndAddress));
                        lock (_VAModbusRegisterReadObject)
                        {
                            // A failed block read pauses polling and disables reads before leaving
                            // the loop. The pass then ends, and the thread sleeps until
                            // StartPolling.
                            CanReadAndUpdate = !(PausePollingThread = true);
                            break;
                        }

                    }
                }
                else
                {
                    //Must read commands
                    ItemValueResultCollection results = null;
                    DiagnosticInfoCollection diagnostics = null;

                    // The command's parameters come from the device configuration. A command with
                    // none is logged and skipped, and the status is left unchanged.
                    ItemCollection itemCollection = _FFDeviceConfiguration.GetReadParameters(registerRange.CommandName);
                    if (itemCollection == null
                        || itemCollection.Count <= 0)
                    {
                        Log.Debug(string.Format("Failed to get read parameters for command name {0}", registerRange.CommandName));
                        continue;
                    }

                    result = base.Read(new OperationContext(), itemCollection, out results, out diagnostics);

                    if (StatusCode.IsGood(result)
                        && results != null
                        && results.Count > 0)
                    {
                        foreach (ItemValueResult item in results)
                        {
                            // Each returned value is stored under its item name: the parameter is
                            // created the first time it is seen, and its value is replaced after
                            // that.
                            FFParameter parameter = GetFFParameter(item.Name);
                            if (parameter == null)
                            {
                                //create
                                parameter = new FFParameter();
                                parameter.Name = item.Name;
                                parameter.Value = item.Value;
                                lock (_VAFFParameterReadObject)
                                {
                                    _VAFFParameter.Add(parameter);
                                }
                            }
                            else
                            {
                                //update
                                lock (_VAFFParameterReadObject)
                                {
                                    _VAFFParameter.Where(R => R.Name == parameter.Name).FirstOrDefault().Value = item.Value;
                                }
                            }
                        }
                    }
                    else if (StatusCode.IsError(result))
                    {
                        Log.Debug(string.Format("Failed to read the data for command : {0}", registerRange.CommandName));
                        lock (_VAFFParameterReadObject)
                        {
                            CanReadAndUpdate = !(PausePollingThread = true);
                            break;
                        }

                    }
                }
            }

            // Returns the status of the last range read. ReadPollingAlgorithmSequence pauses
            // polling when this is an error.
            return result;
        }

        /// <summary>
        /// Returns the first cached register with the given address, or null when that register has
        /// not been read yet.
        /// </summary>
        private VAModbusOverFFRegister GetRegister(short address)
        {
            VAModbusOverFFRegister register = null;
            lock (_VAModbusRegisterReadObject)
            {
                register = _VAModbusOverFFRegister.Where(R => R.Address == address).FirstOrDefault();
            }

            return register;
        }

        /// <summary>
        /// Returns the first polled parameter with the given name, or null when no FF-command range
        /// has produced it yet.
        /// </summary>
        public override FFParameter GetFFParameter(string name)
        {
            FFParameter ffParameter = null;
            lock (_VAFFParameterReadObject)
            {
                ffParameter = _VAFFParameter.Where(R => R.Name == name).FirstOrDefault();
            }

            return ffParameter;
        }

        /// <summary>
        /// Builds a read request for noOfBytes / 2 registers starting at register. The slave
        /// address is taken from the device identity when one is set.
        /// </summary>
        private ModbusOverFFFrame BuildFrame(int address, int register, int noOfBytes)
        {
            ModbusOverFFFrame reqFrame = new ModbusOverFFFrame();
            // With no slave address configured, the frame keeps the slave address it was created
            // with.
            if (!string.IsNullOrEmpty(base.Identity.ModbusSlaveAddress))
                reqFrame.SlaveAddress = (byte)Convert.ToInt16(base.Identity.ModbusSlaveAddress);

            reqFrame.FunctionCode = 0x03;
            // Only the low 16 bits of register are kept, and they are cast to a signed 16-bit
            // address.
            reqFrame.Address = (Int16)(register & 0xFFFF);
            reqFrame.Quantity += (Int16)(noOfBytes / 2);

            return reqFrame;
        }

        /// <summary>
        /// Maps a sequence letter to its register range collection. Unknown letters and empty names
        /// return null, which the polling pass skips.
        /// </summary>
        private SOLRELIO.Configuration.ReadOnlyObservableConfigurationElementCollection GetRegisterCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName))
                return null;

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
                default:
                    return null;
            }

        }

        /// <summary>
        /// Fills the item collection for each letter from monitorVariableSection. For each letter
        /// it picks the subscription whose IsDORTATRO flag matches whether CONNECTIONTYPE equals
        /// the value checked below. A collection is built only while it is still null, so the first
        /// matching subscription for each letter is used and later calls from StartPolling change
        /// nothing.
        /// </summary>
        private void ListMonitoringItems()
        {
            //Check the protocol type
            bool isDortaTro = false;

            // Subscriptions are chosen by matching each one's IsDORTATRO flag against the connection
            // type.
            if ((base.ConnectionProperties != null)
                && base.ConnectionProperties.ContainsKey("CONNECTIONTYPE")
                && ((base.ConnectionProperties["CONNECTIONTYPE"]) == "solrelio.DortaTro.Fieldbus"))
            {
                isDortaTro = true;
            }

            if (_StatusMonitorVariableSection == null)
                _StatusMonitorVariableSection = _FFDeviceConfiguration.GetSection("monitorVariableSection");

            if ((_StatusMonitorVariableSection != null)
                && (_StatusMonitorVariableSection.Children) != null
                && (_StatusMonitorVariableSection.Children.Count > 0))
            {
                _StatusMonitorVariableSection.Children.ToList().ForEach(delegate(IConfigurationElement SD)
                {
                    // A subscription whose flag does not match the connection leaves its
                    // collection null, so a later subscription with the same letter can still fill
                    // it.
                    SubscriptionDefinition subscription = SD as SubscriptionDefinition;

                    //HighFrequency
                    if (subscription.PublishingName == "H"
                        && _HighFreqItemsToRead == null)
                    {
                        if (isDortaTro && subscription.IsDORTATRO)
                        {
                            _HighFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                // Items are marked as non-Modbus, so Read looks them up by read
                                // command name first. It falls back to the Modbus-over-FF
                                // definition only when no command is configured.
                                _HighFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }
                        else if (!isDortaTro && !subscription.IsDORTATRO)
                        {
                            _HighFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _HighFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }

                    }
                    //MediumFrequency
                    else if (subscription.PublishingName == "M"
                            && _MediumFreqItemsToRead == null)
                    {
                        if (isDortaTro && subscription.IsDORTATRO)
                        {
                            _MediumFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _MediumFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }
                        else if (!isDortaTro && !subscription.IsDORTATRO)
                        {
                            _MediumFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _MediumFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }

                    }
                    //Low Frequency
                    else if (subscription.PublishingName == "L"
                         && _LowFreqItemsToRead == null)
                    {
                        if (isDortaTro && subscription.IsDORTATRO)
                        {
                            _LowFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _LowFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }
                        else if (!isDortaTro && !subscription.IsDORTATRO)
                        {
                            _LowFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _LowFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }

                    }
                    //One Time Performance Read
                    else if (subscription.PublishingName == "O"
                         && _OneTimeFreqItemsToRead == null)
                    {
                        if (isDortaTro && subscription.IsDORTATRO)
                        {
                            _OneTimeFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _OneTimeFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }
                        else if (!isDortaTro && !subscription.IsDORTATRO)
                        {
                            _OneTimeFreqItemsToRead = new ItemCollection();

                            subscription.Children.ToList().ForEach(delegate(IConfigurationElement SI)
                            {
                                _OneTimeFreqItemsToRead.Add(new SOLRELIO.Data.Item(SI.Name) { IsModbusItem = false });
                            });
                        }

                    }
                });
            }
        }

        /// <summary>
        /// Maps a sequence letter to the monitored items published for it. Unknown letters and
        /// empty names return null, and ReadAndUpdateFromCache then publishes nothing.
        /// </summary>
        private ItemCollection GetItemCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName))
                return null;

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
                default:
                    return null;
            }

        }

        /// <summary>
        /// If needed for the login/logout functionality, make a PausePolling/ResumePolling method and call them instead of the Start/Stop Polling
        /// </summary>
        public override void PausePolling()
        {
            // Setting both stop and pause makes the polling thread leave its loop at the next
            // check.
            _StopPollingThread = PausePollingThread = true;
            // Clearing OneTimeReadCompleted makes the one-time ranges be read again after a
            // restart; OneTimeReadUpdateCompleted is reset only when StartPolling creates a new
            // thread. Auto-stop is turned off, and reads stay disabled until StartPolling.
            OneTimeReadCompleted = IsAutoStopAfterOneCompleRead = CanReadAndUpdate = false;
        }

        /// <summary>
        /// Call this to update the AutoStop Status based on the user Configuration
        /// </summary>
        /// <param name="isAutoStopAfterOneCompleteRead">true, if want to Stop the Polling after One Complete Read, false otherwise</param>
        public override void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead)
        {
            // ReadPollingAlgorithmSequence checks this flag at the end of each complete pass.
            IsAutoStopAfterOneCompleRead = isAutoStopAfterOneCompleteRead;
        }

        /// <summary>
        /// Stops Polling.
        /// </summary>
        public override void StopPolling()
        {
            // Pauses the thread without ending it: reads are disabled and the loop sleeps until
            // StartPolling clears the pause.
            PausePollingThread = !(CanReadAndUpdate = false);
        }

        #endregion

        #region Read Volume Data from ModbusItemOverFF collection
        /// <summary>
        /// Answers Modbus-over-FF reads from the register list. Items are grouped by location type
        /// and address-contiguous runs, as in the frame write above. Each run becomes a read
        /// request, which the frame overload answers from cached registers. The results hold one
        /// entry per item, in input order, each valued with the item's raw bytes; bit types get a
        /// single byte of 0 or 1.
        /// </summary>
        private StatusCode ReadFromCache(OperationContext context, ModbusOverFFItemCollection itemCollection, out ItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagInfoCollection)
        {
            StatusCode result = StatusCode.Good;

            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemValueResultCollection();

            List<ModbusOverFFItemCollection> oFFCollectionList;
            Dictionary<LocationType, List<ModbusOverFFItem>> mapCollection = new Dictionary<LocationType, List<ModbusOverFFItem>>();

            //
            // Build result collection and Create a map with the LocationType's
            //
            foreach (ModbusOverFFItem item in itemCollection)
            {
                resultCollection.Add(new ItemValueResult(item.Tag.Name));
                diagInfoCollection.Add(new DiagnosticInfo());

                try
                {
                    if (!mapCollection.ContainsKey(item.Tag.LocationType))
                        mapCollection.Add(item.Tag.LocationType, new List<ModbusOverFFItem>());

                    mapCollection[item.Tag.LocationType].Add(item);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary", ex);
                }
            }

            //
            // Iterate throug each of the locationType
            //
            foreach (KeyValuePair<LocationType, List<ModbusOverFFItem>> value in mapCollection)
            {
                oFFCollectionList = new List<ModbusOverFFItemCollection>();

                ModbusOverFFItemCollection oFFCollection = null;
                // Runs are formed exactly as in the Modbus-over-FF write: one address per bit
                // item, Tag.Length / 2 per register item.
                int ffCommandAddress = -123;
                foreach (ModbusOverFFItem item in value.Value.OrderBy(item => item.Tag.Address).ToList())
                {
                    if (ffCommandAddress != item.Tag.Address)
                    {
                        oFFCollection = new ModbusOverFFItemCollection();
                        oFFCollectionList.Add(oFFCollection);
                    }

                    oFFCollection.Add(item);

                    if ((value.Key == LocationType.InputBit)
                    || (value.Key == LocationType.Coil))
                    {
                        ffCommandAddress = (item.Tag.Address + 1);
                    }
                    else
                    {
                        ffCommandAddress = (item.Tag.Address + (item.Tag.Length / 2));
                    }
                }


                foreach (ModbusOverFFItemCollection subOverFFCollection in oFFCollectionList)
                {
                    DiagnosticInfo subDiagInfo = null;
                    ModbusOverFFFrame reqFrame,
                                      resFrame = null;

                    try
                    {
                        // The cache lookup below uses the request's address, quantity and function
                        // code.
                        reqFrame = _ReadFrameBuilder.BuildFrame(254, subOverFFCollection);

                        // Once reads are disabled, the method returns Good with results that carry
                        // no values.
                        if (!CanReadAndUpdate)
                            return StatusCode.Good;

                        result = ReadFromCache(context, reqFrame, out resFrame, out subDiagInfo);
                        // An error status ends the runs for this location type; other location
                        // types are still read.
                        if (StatusCode.IsError(result))
                            break;

                        if (StatusCode.IsGood(result)
                        && (resFrame != null)
                        && (resFrame.Data != null))
                        {
                            //Update results
                            int i = 0,
                                j = 0;

                            foreach (ModbusOverFFItem item in subOverFFCollection)
                            {
                                MemoryStream stream = null;

                                if ((value.Key == LocationType.InputBit)
                                 || (value.Key == LocationType.Coil))
                                {
                                    // Each bit item takes one bit from the response bytes: the
                                    // item at position j uses byte j / 8 and bit j % 8. For
                                    // example, the tenth item (j = 9) tests byte 1 with mask 0x02.
                                    i = (j / 8);
                                    byte mask = 0x01;
                                    mask <<= (j % 8);

                                    byte status = 0;
                                    if ((resFrame.Data[i] & mask) == mask)
                                    {
                                        status = 0x01;
                                    }

                                    stream = new MemoryStream();
                                    stream.WriteByte(status);
                                    stream.Position = 0;

                                    j++; // assuming the Tag.Address is sorted in ascending order for the Coil type
                                }
                                else
                                {
                                    try
                                    {
                                        // Register items take Tag.Length bytes each, in order, so
                                        // tags of Length 4 and 2 read bytes 0-3 and 4-5. A slice
                                        // that runs past the end of the data is logged and leaves
                                        // the value null.
                                        stream = new MemoryStream(resFrame.Data, i, item.Tag.Length);
                                        i += item.Tag.Length;
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.ErrorException("Item Tag : " + item.Tag.ToString(), exc);
                                    }
                                }

                                resultCollection[resultCollection.IndexOf(item.Tag.Name)].Value = (stream == null) ? null : stream.ToArray();
                            }
                        }
                    }
                    catch (ConfigurationException e)
                    {
                        Log.ErrorException("Failed to Read Data:", e);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the response frame from the cached register values.
        /// </summary>
        /// <param name="context">OperationContext.</param>
        /// <param name="reqFrame">Request frame.</param>
        /// <param name="resFrame">Response frame.</param>
        /// <param name="info">DiagnosticInfo.</param>
        /// <returns>StatusCode</returns>
        private StatusCode ReadFromCache(OperationContext context, ModbusOverFFFrame reqFrame, out ModbusOverFFFrame resFrame, out DiagnosticInfo info)
        {
            // Builds a response frame for reqFrame from the register list instead of the device,
            // copying the address, slave address, function code and quantity.
            StatusCode result = StatusCode.Bad; resFrame = null; info = null;
            try
            {
                resFrame = new ModbusOverFFFrame();
                resFrame.Address = reqFrame.Address;
                resFrame.SlaveAddress = reqFrame.SlaveAddress;
                resFrame.FunctionCode = reqFrame.FunctionCode;
                resFrame.Quantity = reqFrame.Quantity;

                //No Device Connection becoz of Cable connection or something else
                //Every time when there is connection once again in DataMap data will come so this part of code checks it

                if ((resFrame.FunctionCode & 0x80) == 0x80)
                {
                    // A request with the high function-code bit set is answered as an error frame
                    // with the request's error code, and the cache is not read.
                    resFrame.ErrorCode = reqFrame.ErrorCode;
                    resFrame.IsErrorFrame = true;
                }
                else
                {
                    // Two bytes per requested register: a quantity of 3 gives a DataCount of 6.
                    resFrame.DataCount = (byte)(reqFrame.Quantity * 2);
                    resFrame.Data = GetDataFromMap(resFrame, out result);
                }

                // Communication status 1 is set only when the cache lookup failed while reads are
                // still enabled. Every other case sets 0.
                if (StatusCode.IsError(result)
                    && CanReadAndUpdate)
                {
                    SetCommunicationStatus(1);
                }
                else
                {
                    SetCommunicationStatus(0);
                }
            }
            catch (Exception err)
            {
                Log.ErrorException(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), err);
                result = new StatusCode((uint)0x80000000);
            }

            return StatusCode.Good;
        }

        /// <summary>
        /// Copies DataCount bytes from consecutive cached registers, starting at the frame's
        /// address, two bytes per register. Address 200 with DataCount 6 takes registers 200, 201
        /// and 202 into bytes 0-1, 2-3 and 4-5. If any register is missing from the cache, the
        /// lookup returns null with a Bad status.
        /// </summary>
        private byte[] GetDataFromMap(ModbusOverFFFrame resFrame, out StatusCode statusCode)
        {
            statusCode = StatusCode.Bad;

            byte[] data;

            data = new byte[resFrame.DataCount];

            short ffAddress = resFrame.Address;
            int index = 0;

            while (index < resFrame.DataCount)
            {
                VAModbusOverFFRegister register = GetRegister(ffAddress);

                if (register != null
                 && (register.Data != null))
                {
                    Array.Copy(register.Data, 0, data, index, 2);
                }
                else
                {
                    Log.Debug("Value is not available for register " + ffAddress);

                    return null;
                }

                ++ffAddress;
                index += 2;

                // The status turns good after the first register is copied. With a DataCount of 0
                // the loop never runs, and an empty array comes back with a Bad status.
                statusCode = StatusCode.Good;
            }

            return data;
        }

        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="isDisposable">true if want to dispose; false otherwise</param>
        protected override void Dispose(bool isDisposable)
        {
            // Aborts a live polling thread, then disposes the high, medium and low item
            // collections, the register range collections and the configuration sections held
            // here. Each reference is set to null before the base dispose.
            if (isDisposable)
            {
                if (_PollingThread != null)
                {
                    if (_PollingThread.IsAlive)
                        _PollingThread.Abort();

                    _PollingThread = null;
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

                if (_ItemCollection != null)
                {
                    _ItemCollection.Clear();
                    _ItemCollection = null;
                }
            }

            base.Dispose(isDisposable);
        }
    }

}
