/*
 * Reads and writes device values over HART. Items that have a Modbus-over-HART register definition
 * go through Modbus frames, and the rest go through configured HART commands. A background polling
 * thread fills an in-memory register cache and a HART parameter cache. Initialize loads the high,
 * medium, low and one-time polling ranges from the configuration, and StartPolling builds the
 * per-frequency item lists and starts the thread. The thread walks a fixed sequence of frequency
 * letters, reading each letter's ranges from the device into the caches and then running Read with
 * a Cache source to publish that letter's items. Boolean flags behind their own lock objects
 * coordinate the thread with callers, and both callers and the thread itself set them when polling
 * stops, pauses or a read fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Definitions;
using SOLRELIO.HART;
using System.Reflection;
using System.Threading;
using PRINENOR.Core;
using SOLRELIO;

namespace PRINENOR.Hart
{
    /// <summary>
    /// DataSource interface implementation.
    /// </summary>
    public class VAHartDataSource : HartDataSource
    {
        #region Private Variable

        /// <summary>
        /// Register ranges for each polling frequency, loaded once by GetRegisterRange from the
        /// polling section. A collection stays null when its section is missing or has no children,
        /// and ReadPollingAlgorithmSequence then skips that letter entirely.
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection _HighFreqCollection;
        private ReadOnlyObservableConfigurationElementCollection _MediumFreqCollection;
        private ReadOnlyObservableConfigurationElementCollection _LowFreqCollection;
        private ReadOnlyObservableConfigurationElementCollection _OneTimeReadCollection;
        /// <summary>
        /// Monitor variable section, fetched by ListMonitoringItems only while this field is null,
        /// so it is looked up at most once per instance.
        /// </summary>
        private Section _StatusMonitorVariableSection;
        /// <summary>
        /// Item lists per frequency letter, built once by ListMonitoringItems. After each device
        /// read for a letter, ReadAndUpdateFromCache reads these items from the cache and publishes
        /// them.
        /// </summary>
        private ItemCollection _HighFreqItemsToRead;
        private ItemCollection _MediumFreqItemsToRead;
        private ItemCollection _LowFreqItemsToRead;
        private ItemCollection _OneTimeFreqItemsToRead;
        /// <summary>
        /// Background thread running PollingAlgorithmThread. StartPolling creates a new one only
        /// when this is null or the previous thread has ended.
        /// </summary>
        private Thread _PollingThread;
        /// <summary>
        /// Loop condition of the polling thread, also checked between ranges in
        /// ReadAndUpdateRegisterValues. It is read and written as a plain field, not through a
        /// locked property like the other flags.
        /// </summary>
        private bool _StopPollingThread;
        /// <summary>
        /// Items read by ReadM2CPParameters before each range pass on devices whose model is M2CP.
        /// Both constructors create it, and Dispose clears it.
        /// </summary>
        private ItemCollection _ItemCollection;

        /// <summary>
        /// Hart Parameter cache map
        /// </summary>        
        private List<HartParameter> _VAHartParameter;

        /// <summary>
        /// Modbus over hart register map
        /// </summary>        
        private List<VAModbusOverHartRegister> _VAModbusOverHartRegister;
        
        /// Variables to hold ReadOnlyObservableConfigurationElementCollection
        private Section _PollingSection;
        /// <summary>
        /// Holds the section found by the last GetReadFreqCollection call. Each call overwrites it,
        /// and Dispose disposes whichever section it holds at that time.
        /// </summary>
        private PollingFreqDefinition _FreqSection;
        /// <summary>
        /// Stores the information of whether OneTimeRead Data update is Completed
        /// or not
        /// </summary>
        private bool _OneTimeReadUpdateCompleted = false;

        /// <summary>
        /// Stores the information of pausing the polling thread
        /// </summary>
        private bool _PausePollingThread;
        /// <summary>
        /// Stores thhe information of onetime read Completed or not
        /// </summary>
        private bool _OneTimeReadCompleted;
        /// <summary>
        /// Stores information of Autostop after one complete read
        /// </summary>
        private bool _IsAutoStopAfterOneCompleRead;
        /// <summary>
        /// Guards _VAModbusOverHartRegister, which the polling thread writes and cache reads and
        /// GetRegister scan. _VAHartParameterReadObject below guards the HART parameter cache in
        /// the same way.
        /// </summary>
        private object _VAModbusRegisterReadObject = new object();
        private object _VAHartParameterReadObject = new object();
        /// <summary>
        /// Reused by GetReadCommandParameters, which clears and refills it on every call and
        /// returns this same instance. A caller holding an earlier result therefore sees its
        /// contents replaced by the next call.
        /// </summary>
        public ModbusOverHartItemValueCollection _ModbusOverHartItemValueCollection = new ModbusOverHartItemValueCollection();
        private object _OneTimeReadUpdateObject = new object();
        private object _PausePollingThreadReadObject = new object();
        private object _OneTimeReadObject = new object();
        private object _IsAutoStopReadObject = new object();

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the OneTimeReadUpdateCompleted
        /// </summary>
        private bool OneTimeReadUpdateCompleted
        {
            // Each flag property in this region reads and writes its backing field under a
            // dedicated lock object, so the polling thread and calling threads exchange the value
            // through that lock. Some methods read the backing fields directly instead.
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
        /// <summary>
        /// Gets the PausePollingThread
        /// </summary>
        private bool PausePollingThread
        {
            // Set by PausePolling, StopPolling and Disconnect, and by the polling thread after a
            // failed read or an auto-stop pass. While it is true and the stop flag is false,
            // PollingAlgorithmThread idles instead of polling.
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
        /// Gets or Sets the oneTimeReadCompleted
        /// </summary>
        private bool OneTimeReadCompleted
        {
            // Once true, ReadAndUpdateRegisterValues returns at once for the O entry, so the
            // one-time ranges are read from the device only until this is set. The first full pass
            // sets it, PausePolling clears it, and UpdateOneTimeReadStatus sets it to any value.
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
        /// Gets or Sets the isAutoStopAfterOneCompleteRead
        /// </summary>
        private bool IsAutoStopAfterOneCompleRead
        {
            // When true at the end of a full pass, ReadPollingAlgorithmSequence raises
            // ValueUpdatedEvent with the name IsAutoStopAfterOneCompleRead and pauses the thread.
            // PausePolling clears it.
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
        private object _CanReadAndUpdateObject = new object();

        /// <summary>
        /// Starts true and is set true again by StartPolling. It becomes false on stop, pause,
        /// disconnect or a failed range read. While it is false, the collection ReadFromCache
        /// returns Good without filling further values, and ReadPollingAlgorithmSequence pauses and
        /// ends its pass.
        /// </summary>
        private bool _CanReadAndUpdate = true;
        /// <summary>
        /// Stores the information about whether or not we can read all modbus commands
        /// and update rthe values in the Namespace.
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
        private object _IsRunningReadObject = new object();

        /// <summary>
        /// The polling loop writes this backing field directly, setting it to false on every idle
        /// iteration while paused.
        /// </summary>
        private bool _IsRunning;
        /// <summary>
        /// Stores the information about whether or not AlgorithmSequence on
        /// going or not.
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
        #endregion

        #region Events
        /// <summary>
        /// Occurs when ItemValueResult are updated.
        /// </summary>
        /// <value>The item value result updated event.</value>
        public override event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;

        /// <summary>
        /// Occurs when param is updated.
        /// </summary>
        /// <value>The param updated event.</value>
        public override event OnValueUpdateDelegate ValueUpdatedEvent;

        /// <summary>
        /// Occurs when tag is changed.
        /// </summary>
        /// <value>The tag changed event.</value>
        public override event OnTagChangeDelegate TagChangedEvent;  

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="VAHartDataSource"/> class.
        /// </summary>
        public VAHartDataSource() : base()
        {
            // Only the M2CP item list is created here. The register and parameter caches and the
            // polling thread are created by StartPolling.
            _ItemCollection = new ItemCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VAHartDataSource"/> class.
        /// </summary>
        /// <param name="connectionProperties">
        /// The connection Properties.
        /// </param>
        public VAHartDataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            _ItemCollection = new ItemCollection();
        }
             

        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override DiagnosticInfo Initialize()
        {
            // The base initialization runs first, and the polling ranges are loaded only when it
            // returns a non-null result with a good status. The base result is returned in both
            // cases.
            DiagnosticInfo diagnosticInfo = base.Initialize();
            if ((diagnosticInfo != null) && (StatusCode.IsGood(diagnosticInfo.StatusCode)))
            {
                this.GetRegisterRange();
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Splits the register collection into groups.
        /// </summary>
        /// <param name="itemsPerGroup"></param>
        /// <param name="itemValueCollection"></param>
        /// <param name="lst_ItemValueCollection"></param>
        /// <returns></returns>
        private bool SplitList(int itemsPerGroup, ModbusOverHartItemCollection itemValueCollection, out List<ModbusOverHartItemCollection> lst_ItemValueCollection)
        {
            // Stays false when the loop throws. The out list is assigned before the try, so the
            // caller always receives a list, and an empty input gives an empty list.
            bool toRet = false;
            lst_ItemValueCollection = new List<ModbusOverHartItemCollection>();
            try
            {
                // Each group starts itemsPerGroup items after the previous one and holds up to
                // itemsPerGroup items. Example with 101 items and a step of 26: groups start at
                // 0, 26, 52 and 78, and the last group holds the remaining 23 items. If an
                // exception occurs, it is logged and false is returned, with the groups built so
                // far kept.
                for (int groupIndex  = 0; groupIndex < itemValueCollection.Count; groupIndex += itemsPerGroup )
                {
                    ModbusOverHartItemCollection tempCollection = new ModbusOverHartItemCollection();
                    for (int j = groupIndex; j < itemsPerGroup + groupIndex && j < itemValueCollection.Count; j++)
                    {
                        tempCollection.Add(itemValueCollection[j]);
                    }
                    lst_ItemValueCollection.Add(tempCollection);
                }
                toRet = true;
            }
            catch (Exception exc)
            {
                // The log source is the assembly name, the declaring class name and the method
                // name joined by dots.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                   Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                   "Error while splitting ItemValueCollection. " + exc.Message, exc);
                toRet = false;
            }

            return toRet;
        }

        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="itemValueResultCollection">The item value result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>Status Code for the operation.</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
            out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // One result is created per requested name, in request order, before anything is read.
            // Every name therefore has an entry even when no command or register serves it, and
            // later steps fill Value and StatusCode on these same objects.
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            itemValueResultCollection = new ItemValueResultCollection();

            // modbusItemCollection receives only the items that have a Modbus-over-HART
            // definition, and it alone drives the register read below.
            ItemCollection modbusItemCollection = new ItemCollection();
            Dictionary<string, List<string>> itemGroup = new Dictionary<string, List<string>>();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(item.Name));
                itemValueResultCollection.Add(itemValueResult);
            }

            // Groups item names by the command that serves them. A name with its own HART read
            // command is grouped under it unless IsModbusItem is set. A Modbus item, or a name
            // without a read command, is regrouped under its Modbus-over-HART definition name when
            // one exists and is added to the register read list. A name with neither keeps its
            // empty result.
            foreach (Item item in itemsToRead)
            {
                if (item != null)
                {
                    //If itemname <> command name then commandName will be populated.
                    string commandName = this._HartConfiguration.GetReadCommandNameForItem(item.Name);

                    if (item.IsModbusItem || string.IsNullOrEmpty(commandName))
                    {
                        ModbusOverHartCommandDefinition mohrCmd = this._HartConfiguration.GetDataItemDefinition(item.Name);

                        if (mohrCmd != null)
                        {
                            modbusItemCollection.Add(item);
                            commandName = mohrCmd.Name;
                        }
                    }

                    if (!string.IsNullOrEmpty(commandName))
                    {
                        // A name is stored once per command. Example: two requests for name N that
                        // both map to command C give the entry C -> [N], not [N, N].
                        if (itemGroup.ContainsKey(commandName))
                        {
                            if (!itemGroup[commandName].Contains(item.Name))
                                itemGroup[commandName].Add(item.Name);
                        }
                        else
                        {
                            List<string> subItems = new List<string>();
                            subItems.Add(item.Name);
                            itemGroup.Add(commandName, subItems);
                        }
                    }
                }
            }

            // The base class maps the Modbus items to read commands and then to register
            // descriptions. The resulting modbusRegisters list feeds both the device and the cache
            // read, and later the data type lookup in ReadParameters.
            ItemValueResultCollection modbusItemValueResultCollection = null;
            Dictionary<string, ItemCollection> dictMobJobs = base.GetReadCommandItemsMap(modbusItemCollection);
            ModbusOverHartItemCollection modbusRegisters = base.GetModbusRegisters(dictMobJobs);

            // A request of exactly 101 names whose first name is VA_InputCharacterizationType is
            // read straight from the device in groups of 26 registers, whatever the context
            // source. ReadParameters runs after each group, so results fill in group by group. The
            // status returned is the one from the last group's device read.
            if (itemsToRead.Count == 101 && itemsToRead[0].Name.Equals("VA_InputCharacterizationType"))
            {
                List<ModbusOverHartItemCollection> lstModbusItemCollection = new List<ModbusOverHartItemCollection>();
                //Split this big ModbusOverHartItemCollection into smaller groups
                SplitList(26, modbusRegisters, out lstModbusItemCollection);

                for (int i = 0; i < lstModbusItemCollection.Count; i++)
                {
                    statusCode = base.Read(context, lstModbusItemCollection[i], out modbusItemValueResultCollection, out diagnosticInfoCollection);
                    ReadParameters(context, itemsToRead, itemGroup, modbusItemValueResultCollection, modbusRegisters, itemValueResultCollection, diagnosticInfoCollection);
                }
                return statusCode;
            }
            else if (modbusRegisters != null && modbusRegisters.Count > 0)
            {
                // For other requests, a Device source reads the registers from the device, and any
                // other source answers them from the polling cache. A non-good status returns at
                // once, before any HART command runs, leaving the prepared results empty.
                if (context.Source == Source.Device)
                    statusCode = base.Read(context, modbusRegisters, out modbusItemValueResultCollection, out diagnosticInfoCollection);
                else
                    statusCode = this.ReadFromCache(context, modbusRegisters, out modbusItemValueResultCollection, out diagnosticInfoCollection);

                if (!StatusCode.IsGood(statusCode))
                    return statusCode;
            }

            // When no item has a register definition, modbusItemValueResultCollection stays null,
            // and ReadParameters serves every group through its HART command.
            ReadParameters(context, itemsToRead, itemGroup, modbusItemValueResultCollection, modbusRegisters, itemValueResultCollection, diagnosticInfoCollection);
            return statusCode;
        }

        /// <summary>
        /// Fills itemValueResultCollection in place, one command group at a time. A group whose
        /// command name matches a register result gets that result's bytes converted to a host
        /// value. Any other group is read by its HART command after the register and pre-read
        /// results are passed to it. The returned status is Good unless the pre-read fails, because
        /// per-command statuses go only into the item results.
        /// </summary>
        public StatusCode ReadParameters(OperationContext context, ItemCollection itemsToRead, Dictionary<string, List<string>> itemGroup,
            ItemValueResultCollection modbusItemValueResultCollection, ModbusOverHartItemCollection modbusRegisters,
            ItemValueResultCollection itemValueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            
            ItemValueResultCollection preReadItemValueResultCollection = null;
            // The base class picks the pre-read commands for these items and this source. Their
            // results are later handed to every HART command in the loop below through
            // SetReadResult.
            ItemCollection preReadCommandCollection = base.GetPreReadCommands(itemsToRead, context.Source);
            if ((preReadCommandCollection != null) && (preReadCommandCollection.Count > 0))
            {
                //Items that need to be read even before reading the actual data. The device may need this to validate properly and to return a proper light value
                statusCode = this.PreRead(context, preReadCommandCollection, out preReadItemValueResultCollection, out diagnosticInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                    return statusCode;
            }

            //Third parse the items which cannot be read using modbus and need hart commands
            foreach (string commandName in itemGroup.Keys)
            {
                // A group whose key is not a known HART command is skipped, and its names keep
                // their empty results.
                HartCommand cmd = this._HartConfiguration.GetCommandByName(commandName);
                if (cmd != null)
                {
                    if ((modbusItemValueResultCollection != null) && (modbusItemValueResultCollection.Count > 0))
                    {
                        // A register result named like the command means the group came from a
                        // Modbus-over-HART definition. The result stored under the command's name
                        // gets the bytes converted with the DataType of the register tag of the
                        // same name, is marked Good, and the loop moves to the next group without
                        // a HART read.
                        ItemValueResult modbusItemValueResult = modbusItemValueResultCollection.Where(M => M.Name == commandName).FirstOrDefault();
                        if (modbusItemValueResult != null )
                        {
                            ItemValueResult value = itemValueResultCollection[commandName];
                            if (value != null)
                            {
                                // A value that is not a byte array gives a null result value
                                // rather than a conversion.
                                var byteData = modbusItemValueResult.Value == null ? null : modbusItemValueResult.Value as byte[];
                                value.Value = byteData != null ? GetHostValue(byteData, modbusRegisters.Where(M => M.Tag.Name == commandName).FirstOrDefault().Tag.DataType) : null;
                            }
                            itemValueResultCollection[value.Name].Value = value.Value;
                            itemValueResultCollection[value.Name].StatusCode = StatusCode.Good.Code;
                            continue;
                        }
                    }

                    // Otherwise the group's names are read together in a single call of the HART
                    // command.
                    ItemCollection subItemsToRead = new ItemCollection();
                    foreach (string subItemName in itemGroup[commandName])
                    {
                        subItemsToRead.Add(new Item(subItemName));
                    }

                    // Register and pre-read results, when present, are passed to the command
                    // through SetReadResult before its Read runs.
                    if ((modbusItemValueResultCollection != null) && (modbusItemValueResultCollection.Count > 0))
                    {
                        cmd.SetReadResult(modbusItemValueResultCollection, diagnosticInfoCollection);
                    }

                    if ((preReadItemValueResultCollection != null) && (preReadItemValueResultCollection.Count > 0))
                    {
                        cmd.SetReadResult(preReadItemValueResultCollection, diagnosticInfoCollection);
                    }

                    ItemValueResultCollection subItemValueResultCollection;
                    // The command's status is copied to every name of the group. A value is copied
                    // only when the command returned a non-null result for that name, so a name
                    // missing from the reply keeps its previous value.
                    StatusCode cmdStatusCode = cmd.Read(context, subItemsToRead, out subItemValueResultCollection, out diagnosticInfoCollection);

                    //Set the result using the sub-items which where read for the current command
                    foreach (Item subItemToRead in subItemsToRead)
                    {
                        if (subItemToRead != null)
                        {
                            if (itemValueResultCollection.Contains(subItemToRead.Name))
                            {
                                ItemValueResult value = itemValueResultCollection[subItemToRead.Name];

                                if (subItemValueResultCollection != null && subItemValueResultCollection.Contains(subItemToRead.Name) &&
                                    subItemValueResultCollection[subItemToRead.Name] != null && value != null)
                                {
                                    // VA_EHOVarient is stored as the text label from GetEHOVarient
                                    // instead of the raw value the command returned.
                                    if (subItemToRead.Name == "VA_EHOVarient")
                                        value.Value = GetEHOVarient(subItemValueResultCollection[subItemToRead.Name].Value);
                                    else
                                    {
                                        value.Value = subItemValueResultCollection[subItemToRead.Name].Value;
                                        itemValueResultCollection[subItemToRead.Name].Value = subItemValueResultCollection[subItemToRead.Name].Value;
                                    }
                                }
                                value.StatusCode = cmdStatusCode.Code;
                            }
                        }
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Compares the text form of the value with 1 to 4 and returns the matching fixed label.
        /// Any other text yields an empty string. Example: a value whose text is 2 gives the motor
        /// based label.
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

        /// <summary>
        /// Builds Modbus-over-HART write values by looking up each name's register definition and
        /// copying its value. The first value for a tag wins, and later values whose tag compares
        /// equal with == are ignored. A name whose lookup throws ConfigurationException is logged
        /// and left out.
        /// </summary>
        public ModbusOverHartItemValueCollection GetReadCommandParameters(ItemValueCollection itemsToRead)
        {
            _ModbusOverHartItemValueCollection.Clear();
            ModbusOverHartItemCollection modbusRegisters = new ModbusOverHartItemCollection();
            foreach (ItemValue itemValue in itemsToRead)
            {
                try
                {
                    ModbusOverHartCommandDefinition mohrCmd = this._HartConfiguration.GetDataItemDefinition(itemValue.Name);
                    ModbusOverHartItemValue item = new ModbusOverHartItemValue(mohrCmd);
                    if (_ModbusOverHartItemValueCollection.Find(p => p.Tag == item.Tag) == null)
                    {
                        item.Value = itemValue.Value;
                        _ModbusOverHartItemValueCollection.Add(item);
                    }
                }
                catch (ConfigurationException ce)
                {
                    Log.ErrorException("Problem to Read Command Parameters :", ce);
                }

            }
            return _ModbusOverHartItemValueCollection;
        }
        

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="itemResultCollection">The item result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] itemResultCollection, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            // Each caller result entry at an item's position in the request is first set to Bad,
            // so any item the writes below do not reach keeps Bad. Items whose position is beyond
            // the caller's array, or every item when the array is null, get no entry.
            StatusCode sc = StatusCode.Good;

            Dictionary<string, List<string>> itemGroup = new Dictionary<string, List<string>>();

            ItemResultCollection iRescollection = null;
            DiagnosticInfoCollection diagInfoCollection = null;

            //Add Bad result for the items to write to the results collection
            foreach (ItemValue itemValue in itemsToWrite)
            {
                int index = itemsToWrite.IndexOf(itemValue);
                if ((itemResultCollection != null) && (index < itemResultCollection.Length))
                {
                    ItemResult itemResult = new ItemResult();
                    itemResult.Name = itemValue.Name;
                    itemResult.StatusCode = StatusCode.Bad;
                    itemResultCollection[index] = itemResult;
                }
            }

            // Groups names by HART write command. A name without a write command becomes its own
            // group key.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                string commandName = this._HartConfiguration.GetWriteCommandNameForItem(itemValue.Name);
                if (string.IsNullOrEmpty(commandName))
                {
                    commandName = itemValue.Name;
                }

                if (itemGroup.ContainsKey(commandName))
                {
                    if (!itemGroup[commandName].Contains(itemValue.Name))
                        itemGroup[commandName].Add(itemValue.Name);
                }
                else
                {
                    List<string> subItems = new List<string>();
                    subItems.Add(itemValue.Name);
                    itemGroup.Add(commandName, subItems);
                }
            }
            // The first item's name decides the route for the whole batch. If it names a coil, or a
            // Modbus-over-HART item without a HART write command (as the read routes it), every
            // item goes through Modbus; otherwise every item goes through HART commands.
            if (itemsToWrite[0].Name.Contains("Coil_") || (string.IsNullOrEmpty(this._HartConfiguration.GetWriteCommandNameForItem(itemsToWrite[0].Name)) && this._HartConfiguration.GetDataItemDefinition(itemsToWrite[0].Name) != null))
            {
                // On the Modbus route, the names are turned into register write values and sent
                // through the collection Write overload. Each returned status is copied to the
                // caller's array at the position its tag holds in the response collection.
                ItemValueResultCollection writeResultCollection = new ItemValueResultCollection();
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo((uint)StatusCode.Bad);
                ItemCollection subItemsToRead = new ItemCollection();
                ModbusOverHartItemResultCollection responseValues = null;
                foreach (ItemValue item in itemsToWrite)
                {
                    var iDentifier = new ItemIdentifier(item.Name);
                    Item subItemToRead = new Item(iDentifier);
                    subItemsToRead.Add(subItemToRead);
                }

                // Names whose definition lookup throws ConfigurationException are dropped here, as
                // are repeated tags.
                ModbusOverHartItemValueCollection valueCollection = GetReadCommandParameters(itemsToWrite);

                StatusCode statusCode = this.Write(context, valueCollection, out responseValues, out diagInfoCollection);

                foreach (ModbusOverHartItemValue itemValue in valueCollection)
                {
                    int index = responseValues.IndexOf(itemValue.Tag.Name);
                    if (index > -1)
                    {
                        itemResultCollection[index].StatusCode = (StatusCode)responseValues[index].StatusCode;
                    }
                }

                // The overall status becomes the Modbus write status only when that status is not
                // good.
                if (StatusCode.IsGood(statusCode) == false)
                {
                    sc = statusCode;
                }
            }
            else
            {
            //Forth process all the items non-modbus items sequentially
            foreach (string commandName in itemGroup.Keys)
            {
                if (StatusCode.IsError(sc))
                    return sc;
                
                //If itemname <> command name then commandName will be populated.
                if (!string.IsNullOrEmpty(commandName))
                {
                    //Non-modbus command execution unmodified.
                    HartCommand cmd = this._HartConfiguration.GetCommandByName(commandName);
                    // A group with no matching HART command is logged and skipped, and its items
                    // keep their Bad result.
                    if (cmd == null)
                    {
                        Log.Error(string.Format("HartDataSource::Write:Unable to get HartCommand for the commandName {0}", commandName));
                        continue;
                    }

                    // The group's values are taken from the request by name, in the order the
                    // names were grouped.
                    ItemValueCollection subItemsToWrite = new ItemValueCollection();
                    foreach (string subItemName in itemGroup[commandName])
                    {
                        subItemsToWrite.Add(itemsToWrite[subItemName]);
                    }

                    StatusCode tempStatusCode = cmd.Write(context, subItemsToWrite, out iRescollection, out diagInfoCollection);

                    foreach (ItemValue itemValue in subItemsToWrite)
                    {
                        ItemValue value = itemsToWrite[itemValue.Name];
                        if (value != null)
                        {
                            // Each written item's status comes from the command's result at the
                            // item's position inside the group and goes to the item's position in
                            // the whole request. Example: with items A, B and C where B and C
                            // share one command, C has position 1 in the group and position 2
                            // overall.
                            int overallIndex = itemsToWrite.IndexOf(value);
                            int localIndex = subItemsToWrite.IndexOf(value);

                            if ((localIndex != -1) && (overallIndex != -1) && (itemResultCollection != null) && (overallIndex < itemResultCollection.Length))
                            {
                                //Update the overall ItemResult collection with the result of writing the sub-items
                                itemResultCollection[overallIndex].StatusCode = iRescollection[localIndex].StatusCode;
                            }
                        }
                    }

                    if (StatusCode.IsGood(tempStatusCode) == false)
                    {
                        sc = tempStatusCode;
                    }
                }
            }
            }
            // After the writes, each non-null VA_HartTag value raises TagChangedEvent with the
            // connection properties, the item name and the new value.
            foreach (ItemValue item in itemsToWrite)
            {
                if (item != null)
                {
                    if (item.Name.Equals("VA_HartTag") && item.Value != null && TagChangedEvent != null)
                    {
                        TagChangedEvent(this.ConnectionProperties, item.Name, item.Value );
                    }
                }
            }
            return sc;
        }

        /// <summary>
        /// Reads pre-read items through their HART read commands and fills one result per requested
        /// name. For each item, its command is added to the group map, and then every command
        /// collected so far reads the full item list. Only the current item's value and that read's
        /// status are copied. Example: with two items on different commands, the first item
        /// triggers one command read and the second triggers both.
        /// </summary>
        public SOLRELIO.Common.StatusCode PreRead(OperationContext context, ItemCollection itemsToRead, 
            out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            itemValueResultCollection = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            Dictionary<string, List<string>> itemGroup = new Dictionary<string, List<string>>();
                     
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(item.Name));
                itemValueResultCollection.Add(itemValueResult);
            }

            // Every key of itemGroup is given this same list, which collects the distinct item
            // names.
            var subItemNames = new List<string>();
            foreach (Item item in itemsToRead)
            {
                if (!subItemNames.Contains(item.Name))
                    subItemNames.Add(item.Name);

                string commandName = this._HartConfiguration.GetReadCommandNameForItem(item.Name);
                if (!itemGroup.Keys.Contains(commandName))
                {
                    itemGroup.Add(commandName, subItemNames);                    
                }
          
                foreach (string subItemName in itemGroup.Keys)
                {
                    HartCommand cmd = this._HartConfiguration.GetCommandByName(subItemName);
                    if (cmd != null)
                    {                        
                        ItemValueResultCollection subItemResultCollection = null;

                        if ((itemsToRead != null) && (itemsToRead.Count > 0))
                        {
                            statusCode = cmd.Read(context, itemsToRead, out subItemResultCollection, out diagnosticInfoCollection);
                        }

                        // The item's status is set from the last command read, even when that read
                        // returned no value for the item.
                        ItemValueResult value = itemValueResultCollection[item.Name];
                        if (subItemResultCollection != null && subItemResultCollection.Contains(item.Name) &&
                              subItemResultCollection[item.Name] != null && value != null)
                        {
                            value.Value = subItemResultCollection[item.Name].Value;
                        }
                        value.StatusCode = statusCode.Code;
                    }
                }
            }
            return statusCode;
        }


        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemCollection">The item collection.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>

        public override StatusCode Write(OperationContext context, ModbusOverHartItemValueCollection itemCollection,
            out ModbusOverHartItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Writes Modbus-over-HART values, grouped by location type and by runs of consecutive
            // addresses, sending one frame per run. Each entry starts as BadNotSupported in both
            // output collections and is replaced by the frame status when its frame succeeds. A
            // frame with a non-good status or no response data ends the method with that frame's
            // status. An empty input returns Bad because no frame is sent.
            StatusCode result = StatusCode.Bad;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusOverHartItemResultCollection();
            //dictionary to store regiaters as per Location type 
            Dictionary<LocationType, List<ModbusOverHartItemValue>> locationDictionary = new Dictionary<LocationType, List<ModbusOverHartItemValue>>();
            //Pre-populate the entire collection with the bad status code
            foreach (ModbusOverHartItemValue itemValue in itemCollection)
            {
                resultCollection.Add(new ModbusOverHartItemResult(itemValue.Tag) { StatusCode = (uint)StatusCode.BadNotSupported });
                diagnosticInfoCollection.Add(new DiagnosticInfo() { StatusCode = (uint)StatusCode.BadNotSupported });
                try
                {
                   if (!locationDictionary.ContainsKey(itemValue.Tag.LocationType))
                    locationDictionary.Add(itemValue.Tag.LocationType, new List<ModbusOverHartItemValue>());

                      locationDictionary[itemValue.Tag.LocationType].Add(itemValue);
                }
                catch (Exception ex)
                {
                    Log.ErrorException(string.Empty, ex);
                }
            }
            List<ModbusOverHartItemValueCollection> listModbusOverHartItemValueCollection;
            
            foreach (var kvp in locationDictionary)
            {
                listModbusOverHartItemValueCollection = new List<ModbusOverHartItemValueCollection>();
                ModbusOverHartItemValueCollection miniCollection = null;
                // Runs follow the input order without sorting. The first value opens a run unless
                // its address equals this starting value. A value joins the current run only when
                // its address is exactly the one after the previous value: one address per coil or
                // discrete input, Length/2 registers for other types. Example: holding values at
                // 10 with Length 4 and at 12 share a frame, while one at 13 starts a new frame.
                int lastAddress = -123;

                foreach (ModbusOverHartItemValue itemValue in kvp.Value)
                {
                    if (lastAddress != itemValue.Tag.Address)
                    {
                        miniCollection = new ModbusOverHartItemValueCollection();
                        listModbusOverHartItemValueCollection.Add(miniCollection);
                    }

                    miniCollection.Add(itemValue);

                    if (kvp.Key == LocationType.DiscreteInput || kvp.Key == LocationType.CoilStatus)
                        lastAddress = itemValue.Tag.Address + 1;
                    else
                        lastAddress = itemValue.Tag.Address + itemValue.Tag.Length / 2;
                }
                
                foreach (ModbusOverHartItemValueCollection imCollection in listModbusOverHartItemValueCollection)
                {
                    DiagnosticInfo diagInfo = null;
                    ModbusOverHartFrame responseFrame = null;
                    ModbusOverHartFrame requestFrame = null;
                    try
                    {
                        // The identity's slave address is parsed as a 16-bit number and handed to
                        // the write frame builder together with the run.
                        requestFrame = this._WriteFrameBuilder.BuildFrame((int)Convert.ToInt16(Identity.ModbusSlaveAddress), imCollection);
                        result = base.Write(context, requestFrame, out responseFrame, out diagInfo);

                        if (StatusCode.IsGood(result) && responseFrame != null && responseFrame.Data != null)
                        {
                            foreach (ModbusOverHartItemValue item in imCollection)
                            {
                                int index = resultCollection.IndexOf(item.Tag.Name);
                                if (index > -1)
                                {
                                    resultCollection[index].StatusCode = result.Code;
                                    // The diagnostic entry at the same index gets the same frame
                                    // status, since both collections were filled in the same
                                    // order.
                                    diagnosticInfoCollection[index].StatusCode = result;
                                }
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                         // Only ConfigurationException is caught and logged. That run's values
                         // keep BadNotSupported, and later runs are still written.
                         Log.ErrorException(string.Empty, ex);
                    }
                }
            }
           return result;
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemValue">The item value.</param>
        /// <param name="itemResult">The item result.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        public override StatusCode Write(OperationContext context, ModbusOverHartItemValue itemValue, out ModbusOverHartItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // Wraps one value in a collection and writes it through the collection overload. On a
            // good status, the item result and the diagnostic take the per-item status, and then
            // the item result is overwritten with the overall status. On any other status, the
            // item result stays Bad.
            StatusCode sc = StatusCode.Good;
            itemResult = new ModbusOverHartItemResult(itemValue.Tag, (uint)StatusCode.Bad);
            diagnosticInfo = new DiagnosticInfo();

            ModbusOverHartItemResultCollection resultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            ModbusOverHartItemValueCollection collection = new ModbusOverHartItemValueCollection();
            collection.Add(itemValue);

            sc = this.Write(context, collection, out resultCollection, out diagnosticInfoCollection);

            if (StatusCode.IsGood(sc))
            {
                int index = resultCollection.IndexOf(itemValue.Tag.Name);
                if (index > -1)
                {
                    ModbusOverHartItemResult result = resultCollection[index];

                    diagnosticInfo.StatusCode = itemResult.StatusCode = resultCollection[index].StatusCode;
                    itemResult.StatusCode = sc.Code;
                }
            }

            return sc;
        }

        /// <summary>
        /// Gets the host value.
        /// </summary>
        /// <param name="data">the byte data</param>
        /// <param name="deviceToHostConverter">the deviceToHostConverter type.</param>
        /// <returns></returns>
        private Object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // Converts raw register bytes to a host value using the converter named by the tag's
            // data type. The whole array is streamed to the converter, and null data returns the
            // Value of a fresh result object.
            IDeviceToHostConverter converter = this.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusOverHartItemValueResult hostValue = new ModbusOverHartItemValueResult();

            if (data != null)
            {
                MemoryStream stream = new MemoryStream(data);
                converter.Convert(stream, ref hostValue);
            }

            return hostValue.Value;
        }

       
        /// <summary>
        /// Disconnect the instance.
        /// </summary>
        public override void Disconnect()
        {
            //Dispose the thread
            _StopPollingThread = this.PausePollingThread = true;
            // Setting stop and pause lets the polling loop exit after its current pass. Clearing
            // CanReadAndUpdate makes a cache read in progress return at its next run, before the
            // base connection is closed.
            CanReadAndUpdate = false;
            base.Disconnect();
        }
        /// <summary>
        /// To Read the Register Range from the configuration file
        /// </summary>
        protected void GetRegisterRange()
        {   // Getting the Polling Section Information
            // Each section and collection is loaded only while its field is null, so repeated
            // calls keep the first results. A missing or childless polling section leaves all four
            // collections null, and polling then reads nothing from the device.
            if (_PollingSection == null)
            {
                _PollingSection = this.HartConfiguration.GetSection("pollingSection");
            }
            // Verify the polling Section is Available and Freqency Definition is there with enough private members for polling
            if ((_PollingSection != null) && (_PollingSection.Children != null)
                && (_PollingSection.Children.Count > 0))
            {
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
            
        }

        /// <summary>
        /// Looks up a named element of the polling section and returns its children only when it is
        /// a PollingFreqDefinition with at least one child. Otherwise it returns null.
        /// _PollingSection must already be set, which GetRegisterRange ensures.
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection GetReadFreqCollection(string sectionName)
        {
            // Getting the Frequency Section Information
            _FreqSection = _PollingSection.GetElement(sectionName) as PollingFreqDefinition;

            // Verify the Freqency Section is Available and High Frequency Definition is there with enough private members for polling
            if ((_FreqSection != null) && (_FreqSection.Children != null)
                && (_FreqSection.Children.Count > 0))
            {
                return _FreqSection.GetChildren();               
            }
            return null;
        }

        public override bool StartPolling(string widgetName)
        {
            // The monitored item lists are built before the thread starts, so the first cache
            // publish has items to read. ListMonitoringItems fills each list only once.
            bool status = true;
            // Call this function to fill Items Collection For Polling.
            ListMonitoringItems();
            try
            {
                // A new thread and a fresh empty cache are created only when no polling thread is
                // alive. Otherwise the existing thread and cache are reused, and only the stop,
                // pause and update flags are reset.
                _StopPollingThread = false;
                if (_PollingThread == null || !_PollingThread.IsAlive)
                {
                    //The Onetime Read should be done only once during the Polling Thread
                    OneTimeReadUpdateCompleted = _StopPollingThread = false;
                    _VAModbusOverHartRegister = new List<VAModbusOverHartRegister>();
                    _VAHartParameter = new List<HartParameter>();
                    _PollingThread = new Thread(PollingAlgorithmThread) { IsBackground = true };
                    _PollingThread.Start();
                }
                // These run on both paths, so a thread that is still alive resumes polling on its
                // next loop check.
                CanReadAndUpdate = true;
                PausePollingThread = false;
            }
            catch (Exception ex)
            {
                status = false;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                   Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                   "Exception raised:" + ex.Message, ex);
            }
            return status;
        }

        private void PollingAlgorithmThread()
        {
            // While _StopPollingThread is true, the loop exits and the
            // thread ends. Pause only idles the thread, checking every 30 ms.
            while (!_StopPollingThread)
            {
                // Each unpaused iteration runs one full pass of the polling sequence, and that
                // pass may itself set the pause flag after a failure or an auto-stop.
                if (!PausePollingThread)
                {
                    //Start the Read and Update the Registers based on Priority
                    ReadPollingAlgorithmSequence();
                }
                else
                {
                    _IsRunning = false;
                    Thread.Sleep(30);
                }
                // A full garbage collection is forced after every loop iteration, including each
                // 30 ms idle wait.
                System.GC.Collect();
            }
        }
         
        /// <summary>
        /// Runs one pass over a fixed order of frequency letters: one-time, high, high, medium,
        /// high, high, medium, low. High ranges are therefore read four times per pass, medium
        /// twice, and low and one-time once each. For each letter with configured ranges, the
        /// device is read into the cache and then that letter's items are published from the cache.
        /// </summary>
        public void ReadPollingAlgorithmSequence()
        {
            string[] pollingSequence = "O,H,H,M,H,H,M,L".Split(',');
            if (pollingSequence != null && pollingSequence.Length != 0)
            {
                foreach (string subscriptionName in pollingSequence)
                {
                    // A letter whose ranges were not configured is skipped entirely, including its
                    // cache publish.
                    ReadOnlyObservableConfigurationElementCollection collection =
                        GetRegisterCollection(subscriptionName);

                    //IF OneTimeRead is completed then OneTimeRead reading can be avoided
                    if (collection != null)
                    {
                        // A device read error, or CanReadAndUpdate having been cleared during the
                        // read, pauses the thread and abandons the rest of the pass. The
                        // completion events below are then not raised for this pass.
                        if (StatusCode.IsError(ReadAndUpdateRegisterValues(subscriptionName, collection))
                            || CanReadAndUpdate == false)
                        {
                            CanReadAndUpdate = false;
                            PausePollingThread = true;
                            return;
                        }

                        // The publish runs right after each successful device read, so listeners
                        // see fresh values for one letter before the next letter is read.
                        ReadAndUpdateFromCache(subscriptionName);
                    }
                }

                // These checks read the backing fields directly. An auto-stop pause still lets the
                // one-time completion below run for this pass.
                if (_IsAutoStopAfterOneCompleRead)
                {
                    if (ValueUpdatedEvent != null)
                        ValueUpdatedEvent("IsAutoStopAfterOneCompleRead", null);

                    PausePollingThread = true;
                }
                //Suppose if the onetime read is not completed then 
                if (!_OneTimeReadCompleted)
                {
                    OneTimeReadCompleted = true;
                    if (ValueUpdatedEvent != null)
                        ValueUpdatedEvent("IsOneTimeReadCompleted", null);
                }
            }
        }

      
        /// <summary>
        /// Publishes a letter's monitored items by running Read with a Cache source, which answers
        /// the registers from the cache filled by ReadAndUpdateRegisterValues. Results are raised
        /// through ItemValueResultUpdatedEvent only when Read returns a good status.
        /// </summary>
        private void ReadAndUpdateFromCache(string subscriptionName)
        {
            //Read the value from the readmap
            ItemCollection readItems = GetItemCollection(subscriptionName);
            ItemValueResultCollection itemValueResultCollection;
            DiagnosticInfoCollection diagnosticInfoCollection;
            OperationContext opContext = new OperationContext() { Source = Source.Cache };
            if (StatusCode.IsGood(Read(opContext, readItems, out itemValueResultCollection, out diagnosticInfoCollection)))
            {
                ItemValueResult[] itemsValueResultArray = itemValueResultCollection.Cast<ItemValueResult>().ToArray();
                if (ItemValueResultUpdatedEvent != null)
                {
                    ItemValueResultUpdatedEvent(itemsValueResultArray);
                }
            }
            
            // The flag is set after the first O publish whatever that publish returned.
            if ((!_OneTimeReadUpdateCompleted) && subscriptionName == "O")
                OneTimeReadUpdateCompleted = true;
        }

        /// <summary>
        /// Reads all Address range from the collection and updates the Register Map. 
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        private StatusCode ReadAndUpdateRegisterValues(string subscriptionName, ReadOnlyObservableConfigurationElementCollection collection)
        {
            // The O ranges are read from the device only until the one-time read is marked
            // complete, and Good is returned for them afterwards.
            StatusCode resultStatusCode = StatusCode.Good;
            if ((subscriptionName == "O") && (_OneTimeReadCompleted))
            {
                return resultStatusCode;
            }

            // M2CP devices first read the items of _ItemCollection. A Bad result from that read
            // stops the range loop below before any range is read.
            if (Identity.DeviceModel == "M2CP")
            {
                resultStatusCode = ReadM2CPParameters();
            }

            foreach (PollingRangeDefinition rangeDefinition in collection)
            {
                // Stop and pause requests are checked between ranges, so a pass ends after at most
                // one more range read.
                if (_StopPollingThread || PausePollingThread)
                    break;
                if (StatusCode.IsError(resultStatusCode))
                    break;
                if (StatusCode.IsError(resultStatusCode))
                {
                    return resultStatusCode;
                }

                // A register range is read with one request covering StartAddress to EndAddress
                // inclusive. Example: 100 to 109 is 10 registers, passed to BuildFrame as 20 bytes
                // and turned back into a quantity of 10.
                if (rangeDefinition.IsHartCommand == false)
                {
                    ModbusOverHartFrame responseFrame = null;
                    DiagnosticInfo info = null;                    
                    ModbusOverHartFrame moh = this.BuildFrame(Address, rangeDefinition.StartAddress,
                                                              (rangeDefinition.EndAddress - rangeDefinition.StartAddress + 1)*2);

                    if (StatusCode.IsGood(resultStatusCode))
                        resultStatusCode = Read(new OperationContext(), moh, out responseFrame, out info);

                    if (StatusCode.IsGood(resultStatusCode) && responseFrame != null && responseFrame.Data != null)
                    {
                        //iterate through the frames start and end address
                        int dataIndex = 0;
                        // Each register takes the next two bytes of the response. A register seen
                        // for the first time is added to the cache, and a cached one has its bytes
                        // overwritten. Example: register 102 of a range starting at 100 uses
                        // response bytes 4 and 5.
                        for (int modbusAddress = rangeDefinition.StartAddress;
                             modbusAddress <= rangeDefinition.EndAddress; dataIndex += 2, modbusAddress++)
                        {
                            VAModbusOverHartRegister register = GetRegister((Int16) modbusAddress);
                            if (register == null && responseFrame.Data != null && responseFrame.Data.Length > dataIndex)
                            {
                                register = new VAModbusOverHartRegister();
                                register.Address = (Int16) modbusAddress;
                                register.Data = new byte[2];
                                Array.Copy(responseFrame.Data, dataIndex, register.Data, 0, 2);
                                lock (_VAModbusRegisterReadObject)
                                {
                                    _VAModbusOverHartRegister.Add(register);
                                }
                            }
                            else
                            {
                                //VA_HartTag is a string datatype thats why once again i did mention this code. In future check for string data type also then do this.
                                if (responseFrame.Data != null && responseFrame.Data.Length > dataIndex)
                                {
                                    Array.Copy(responseFrame.Data, dataIndex, register.Data, 0, 2);
                                    lock (_VAModbusRegisterReadObject)
                                    {
                                        _VAModbusOverHartRegister
                                                .Where(R => R.Address == register.Address)
                                                .FirstOrDefault()
                                                .Data = register.Data;
                                    }
                                }
                            }
                        }
                    }
                    else if (StatusCode.IsError(resultStatusCode))
                    {
                        Log.Debug(string.Format("Failed to read data for register range {0} - {1}", rangeDefinition.StartAddress, rangeDefinition.EndAddress));
                        lock (_VAModbusRegisterReadObject)
                        {
                            PausePollingThread = true;
                            CanReadAndUpdate = false;
                        }
                        break;
                    }
                    else if (responseFrame == null || responseFrame.Data == null)
                    {
                        Log.Debug(string.Format("Response data is null for register range {0} - {1}", rangeDefinition.StartAddress, rangeDefinition.EndAddress));
                        lock (_VAModbusRegisterReadObject)
                        {
                            PausePollingThread = true;
                            CanReadAndUpdate = false;
                        }
                        break;
                    }
                }
                else
                {
                    // making the polling thead to slep for some time for readin
                    Thread.Sleep(100);
                    //Hart command call for the configured range
                    ItemValueResultCollection jobOrder = null;
                    DiagnosticInfoCollection diag = null;
                    // A HART range reads the parameters configured for its command through the
                    // base Read and caches each result by name in _VAHartParameter, adding new
                    // names and updating existing ones. A range without configured parameters is
                    // logged and skipped.
                    ItemCollection readParameters = this._HartConfiguration.GetReadParameters(rangeDefinition.CommandName);
                    if (readParameters == null || readParameters.Count <= 0)
                    {
                        Log.Debug(string.Format("Failed to get read parameters for command name {0}", rangeDefinition.CommandName));
                        continue;
                    }

                    // The HART read status replaces the loop status, so it decides whether later
                    // ranges run and what the method returns.
                    resultStatusCode = base.Read(new OperationContext(), readParameters,
                                                                    out jobOrder, out diag);
                    if (StatusCode.IsGood(resultStatusCode) && jobOrder != null && jobOrder.Count > 0)
                    {
                        foreach (ItemValueResult item in jobOrder)
                        {
                            HartParameter hartParameter = GetHartParameter(item.Name);
                            if (hartParameter == null)
                            {
                                hartParameter = new HartParameter();
                                hartParameter.Name = item.Name;
                                hartParameter.Data = item.Value;
                                lock (_VAHartParameterReadObject)
                                {
                                    _VAHartParameter.Add(hartParameter);
                                }
                            }
                            else
                            {
                                lock (_VAHartParameterReadObject)
                                {
                                    _VAHartParameter
                                            .Where(R => R.Name == hartParameter.Name)
                                            .FirstOrDefault()
                                            .Data = item.Value;
                                }
                            }
                        }
                    }
                    else if (StatusCode.IsError(resultStatusCode))
                    {
                        // A command error pauses polling, clears CanReadAndUpdate and ends the
                        // range loop, in the same way as a failed register read.
                        Log.Debug(string.Format("Failed to read the data for command : {0}", rangeDefinition.CommandName));
                        lock (_VAHartParameterReadObject)
                        {
                            PausePollingThread = true;
                            CanReadAndUpdate = false;
                            break;
                        }
                    }
                }
            }
            return resultStatusCode;
        }

        /// <summary>
        /// Returns the first cached register with the given address, or null when that address has
        /// not been read since the cache was created. The lookup is a linear scan under the
        /// register lock.
        /// </summary>
        private VAModbusOverHartRegister GetRegister(Int16 address)
        {
            VAModbusOverHartRegister moh = null;
            lock (_VAModbusRegisterReadObject)
            {
                moh = _VAModbusOverHartRegister.Where(R => R.Address == address).FirstOrDefault();
            }
            return moh;
        }


        /// <summary>
        /// Returns Requested HartParameter
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override HartParameter GetHartParameter(string name)
        {
            // Returns the first cached parameter with that name, read by a HART range, or null
            // when no range has read it since StartPolling created the cache.
            HartParameter hartParameter = null;
            lock (_VAHartParameterReadObject)
            {
                hartParameter = _VAHartParameter.Where(R => R.Name == name).FirstOrDefault();
            }
            return hartParameter;
        }

        /// <summary>
        /// Builds a read request with the identity's slave address when it is set, function code
        /// 0x03, the low 16 bits of register as the start address, and noOfBytes/2 added to the
        /// quantity. Example: 20 bytes adds a quantity of 10.
        /// </summary>
        private ModbusOverHartFrame BuildFrame(int address, int register, int noOfBytes)
        {
            ModbusOverHartFrame moh = new ModbusOverHartFrame();
            if (!string.IsNullOrEmpty(Identity.ModbusSlaveAddress))
            {
                moh.SlaveAddress = (byte)Convert.ToInt16(Identity.ModbusSlaveAddress);
            }
            moh.FunctionCode = (byte)0x03;
            moh.Address = (short)(register & 0xFFFF);
            moh.Quantity += (short)(noOfBytes/2);
            return moh;
        }

        /// <summary>
        /// Maps a sequence letter H, M, L or O to its register range collection. An empty or
        /// unknown letter gives null, and the polling sequence skips it.
        /// </summary>
        private ReadOnlyObservableConfigurationElementCollection GetRegisterCollection(string frequencyName)
        {
            if (string.IsNullOrEmpty(frequencyName))
            {
                return null;
            }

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
        /// Builds the per-frequency item lists from the monitor variable section, one Item per
        /// child name of each subscription whose PublishingName is H, M, L or O. A list that
        /// already exists is kept, so only the first subscription seen for a letter fills it, and
        /// later calls change nothing.
        /// </summary>
        private void ListMonitoringItems()
        {
            if (_StatusMonitorVariableSection == null)
            {
                _StatusMonitorVariableSection = this.HartConfiguration.GetSection("monitorVariableSection");
            }
            if (_StatusMonitorVariableSection != null
                && _StatusMonitorVariableSection.Children != null
                && _StatusMonitorVariableSection.Children.Count > 0)
            {
                (_StatusMonitorVariableSection.Children.ToList()).ForEach(SD =>
                    {
                        SubscriptionDefinition subscriptionDef = SD as SubscriptionDefinition;
                        if (subscriptionDef.PublishingName == "H" && _HighFreqItemsToRead == null)
                    {
                        _HighFreqItemsToRead = new ItemCollection();
                        subscriptionDef.Children.ToList().ForEach(v =>
                            {
                                ItemIdentifier itemId = new ItemIdentifier(v.Name);
                                Item item = new Item(itemId);
                                _HighFreqItemsToRead.Add(item);
                            });
                    }
                    else if (subscriptionDef.PublishingName == "M" && _MediumFreqItemsToRead == null)
                    {
                        _MediumFreqItemsToRead = new ItemCollection();
                        subscriptionDef.Children.ToList().ForEach(v =>
                            {
                                ItemIdentifier itemId = new ItemIdentifier(v.Name);
                                Item item = new Item(itemId);
                                _MediumFreqItemsToRead.Add(item);
                            });
                    }
                    else if (subscriptionDef.PublishingName == "L" && _LowFreqItemsToRead == null)
                    {
                        _LowFreqItemsToRead = new ItemCollection();
                        subscriptionDef.Children.ToList().ForEach(v =>
                            {
                                ItemIdentifier itemId = new ItemIdentifier(v.Name);
                                Item item = new Item(itemId);
                                _LowFreqItemsToRead.Add(item);
                            });
                    }
                    else if (subscriptionDef.PublishingName == "O" && _OneTimeFreqItemsToRead == null)
                    {
                        _OneTimeFreqItemsToRead = new ItemCollection();
                        subscriptionDef.Children.ToList().ForEach(v =>
                            {
                                ItemIdentifier itemId = new ItemIdentifier(v.Name);
                                Item item = new Item(itemId);
                                _OneTimeFreqItemsToRead.Add(item);
                            });
                    }
                });
            }
        }

        /// <summary>
        /// Reads _ItemCollection through Read with a new default OperationContext. Any non-good
        /// status is logged and returned as Bad, which stops the range loop in
        /// ReadAndUpdateRegisterValues.
        /// </summary>
        private StatusCode ReadM2CPParameters()
        {
            ItemValueResultCollection readCollection;
            DiagnosticInfoCollection diagCollection;
            StatusCode result = Read(new OperationContext(), _ItemCollection, out readCollection, out diagCollection);
            if (!StatusCode.IsGood(result))
            {
                Log.Error("VAHartDataSource :: ReadM2CPParameters : Bad response is received on reading the Limit Switch A and Limit Switch B");
                result = StatusCode.Bad;
            }
            return result;
        }


        /// <summary>
        /// Uses the same letter mapping as GetRegisterCollection, but returns the item lists built
        /// by ListMonitoringItems.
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
        /// PausePolling this function can be used for pausing Polling
        /// </summary>
        public override void PausePolling()
        {
            // Pause sets the stop flag too, so the polling thread exits. A later StartPolling then
            // creates a new thread with an empty cache, or keeps the thread if it is still alive.
            _StopPollingThread = this.PausePollingThread = true;
            // Clearing OneTimeReadCompleted makes the next polling run read the one-time ranges
            // again. Clearing CanReadAndUpdate makes a cache read in progress return early.
            this.OneTimeReadCompleted = this.IsAutoStopAfterOneCompleRead = this.CanReadAndUpdate = false;
        }

        /// <summary>
        /// UpdateAutoStopStatus this function can be used for updating SearchAndStop status with boolean value
        /// </summary>
        /// <param name="isAutoStopAfterOneCompleteRead"></param>
        public override void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead)
        {
            // Checked only at the end of a full pass, so a change takes effect when the current
            // pass ends.
            this.IsAutoStopAfterOneCompleRead = isAutoStopAfterOneCompleteRead;
        }

        /// <summary>
        /// UpdateOneTimeReadStatus this function can be used for updating OneTimeRead status with boolean value
        /// </summary>
        /// <param name="isOneTimeReadCompleted"></param>
        public override void UpdateOneTimeReadStatus(bool isOneTimeReadCompleted)
        {
            // Setting it true makes polling skip the O device read. Setting it false forces that
            // read and the IsOneTimeReadCompleted event on the next pass.
            this.OneTimeReadCompleted = isOneTimeReadCompleted;
        }

        /// <summary>
        /// StopPolling this function can be used for stopping polling 
        /// </summary>
        public override void StopPolling()
        {
            // Unlike PausePolling, this leaves the stop flag unchanged, so the thread stays alive
            // and idles. StartPolling then resumes it without a new thread or fresh caches.
            this.CanReadAndUpdate = false;
            PausePollingThread = true;
        }

        /// <summary>
        /// ReadFromCache should be used for reading from cache. Whenever requested.
        /// </summary>
        /// <param name="itemCollection">ModbusOverItemCollection</param>
        /// <param name="resultCollection">ItemValueResultCollection</param>
        /// <param name="diagInfoCollection">DiagnosticInfoCollection</param>
        /// <returns></returns>
        private StatusCode ReadFromCache(OperationContext context, ModbusOverHartItemCollection itemCollection, out ItemValueResultCollection resultCollection,
                                               out DiagnosticInfoCollection diagInfoCollection)
        {
            // Serves register reads from the polling cache instead of the device. Items are
            // grouped by location type, sorted by address and split into runs of consecutive
            // addresses, as on the write path. For each run, a request frame is built and answered
            // from the cache, and its bytes are cut back into one byte array per item, stored in
            // results ordered like the input.
            StatusCode sc = StatusCode.Good;
            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemValueResultCollection();
            List<ModbusOverHartItemCollection> listModbusOverHartItemCollection;

            //dictionary to store regiaters as per Location type 
            Dictionary<LocationType, List<ModbusOverHartItem>> locationDictionary = new Dictionary<LocationType, List<ModbusOverHartItem>>();

            foreach (ModbusOverHartItem item in itemCollection)
            {
                resultCollection.Add(new ItemValueResult(item.Tag.Name));
                diagInfoCollection.Add(new DiagnosticInfo());
                try
                {
                    if (!locationDictionary.ContainsKey(item.Tag.LocationType))
                        locationDictionary.Add(item.Tag.LocationType, new List<ModbusOverHartItem>());

                    locationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary", ex);
                }
            }
            foreach (var itemCollectionSet in locationDictionary)
            {
                listModbusOverHartItemCollection = new List<ModbusOverHartItemCollection>();
                ModbusOverHartItemCollection miniCollection = null;
                int lastAddress = -123;
                foreach (ModbusOverHartItem itemValue in itemCollectionSet.Value.OrderBy(item => item.Tag.Address).ToList())
                {
                    if (lastAddress != itemValue.Tag.Address)
                    {
                        miniCollection = new ModbusOverHartItemCollection();
                        listModbusOverHartItemCollection.Add(miniCollection);
                    }
                    miniCollection.Add(itemValue);

                    if (itemCollectionSet.Key == LocationType.DiscreteInput || itemCollectionSet.Key == LocationType.CoilStatus)
                        lastAddress = itemValue.Tag.Address + 1;
                    else
                        lastAddress = itemValue.Tag.Address + itemValue.Tag.Length / 2;
                }
                foreach (ModbusOverHartItemCollection collection in listModbusOverHartItemCollection)
                {
                    DiagnosticInfo diagInfo = null;
                    ModbusOverHartFrame responseFrame = null;
                    ModbusOverHartFrame requestFrame = null;
                    try
                    {
                        // The frame is built with a fixed slave address of 254. The cache lookup
                        // uses only its address, quantity and function code.
                        requestFrame = this._ReadFrameBuilder.BuildFrame((int)254, collection);

                        // Once CanReadAndUpdate is cleared, the method returns Good with the
                        // values filled so far, and the remaining results stay null.
                        if(!CanReadAndUpdate)
                        {
                            return StatusCode.Good;
                        }
                        sc = ReadFromCache(context, requestFrame, out responseFrame, out diagInfo);
                        if (StatusCode.IsError(sc))
                        {
                            break;
                        }

                        // The frame overload below returns Good, so a register missing from the
                        // cache shows up here as null Data. That run's items then keep null
                        // values.
                        if (StatusCode.IsGood(sc) && responseFrame != null && responseFrame.Data != null)
                        {
                            int dataIndex = 0;
                            int binaryValueIndex = 0;
                            foreach (ModbusOverHartItem item in collection)
                            {
                                MemoryStream memoryStream = null;
                                // Coils and discrete inputs take one bit each, starting at the
                                // least significant bit of each byte. Each gives a single byte of
                                // 0 or 1. Example: the tenth bit item, index 9, reads byte 1 with
                                // mask 0x02.
                                if (itemCollectionSet.Key == LocationType.DiscreteInput || itemCollectionSet.Key == LocationType.CoilStatus)
                                {
                                    // try to calculate the actual data item value

                                    dataIndex = binaryValueIndex / 8;
                                    byte bitMask = 1;
                                    bitMask <<= binaryValueIndex % 8;
                                    byte value = 0;
                                    if ((responseFrame.Data[dataIndex] & bitMask) == bitMask)
                                        value = 1;

                                    memoryStream = new MemoryStream();
                                    memoryStream.WriteByte(value);
                                    memoryStream.Position = 0;
                                    binaryValueIndex++;
                                }
                                else
                                {
                                    // Register items take Tag.Length bytes in order. An item whose
                                    // bytes run past the response data is logged and left null,
                                    // and the following items continue from the same offset.
                                    try
                                    {
                                        memoryStream = new MemoryStream(responseFrame.Data, dataIndex, item.Tag.Length);
                                        dataIndex += item.Tag.Length;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.ErrorException("Item Tag : " + item.Tag, ex);
                                    }
                                }
                                // The stored value is a byte copy of the item's slice, converted
                                // later to a host value in ReadParameters.
                                resultCollection[resultCollection.IndexOf(item.Tag.Name)].Value = (memoryStream == null ? null : memoryStream.ToArray());
                            }
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);
                    }
                }
            }
            return sc;
        }

        /// <summary>
        /// Reads from cache for PRINENOR products.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reqFrame"></param>
        /// <param name="resFrame"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private StatusCode ReadFromCache(OperationContext context, ModbusOverHartFrame reqFrame, out ModbusOverHartFrame resFrame,
                                               out DiagnosticInfo info)
        {
            // Answers a request frame from the register cache by copying its address fields and
            // filling Data with Quantity*2 bytes from GetDataFromMap. A request whose function
            // code has the high bit set is copied as an error frame without data. The lookup
            // status only sets the communication status, and the method returns Good, so callers
            // check Data for null.
            StatusCode sc = StatusCode.Bad;
            resFrame = null;
            info = null;

            try
            {
                resFrame = new ModbusOverHartFrame();
                resFrame.Address = reqFrame.Address;
                resFrame.SlaveAddress = reqFrame.SlaveAddress;
                resFrame.FunctionCode = reqFrame.FunctionCode;
                resFrame.Quantity = reqFrame.Quantity;

                if ((resFrame.FunctionCode & (byte)0x80) == 0x80)
                {
                    resFrame.ErrorCode = reqFrame.ErrorCode;
                    resFrame.IsErrorFrame = true;
                }
                else
                {
                    // Example: a quantity of 3 asks the cache for 6 bytes, taken from registers
                    // Address to Address+2.
                    resFrame.DataCount = (byte)(reqFrame.Quantity * 2);
                    resFrame.Data = this.GetDataFromMap(resFrame, out sc);
                }

                // An error is reported only while CanReadAndUpdate is set, so a lookup that fails
                // after polling stopped still reports the communication as OK.
                if (StatusCode.IsError(sc) && CanReadAndUpdate)
                {
                    this.SetCommunicationStatus(DortaTroCommunicationStatus.CommunicationError);
                }
                else
                {
                    this.SetCommunicationStatus(DortaTroCommunicationStatus.CommunicationOk);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), ex);
                sc = new StatusCode(StatusCode.Bad);
            }
            return StatusCode.Good;
        }

        /// <summary>
        /// Copies two cached bytes per register, starting at the frame address. A register absent
        /// from the cache, or without data, is logged and makes the whole result null. The status
        /// becomes Good once a register is copied, while a zero DataCount returns an empty array
        /// with Bad.
        /// </summary>
        private byte[] GetDataFromMap(ModbusOverHartFrame resFrame, out StatusCode statusCode)
        {
            statusCode = StatusCode.Bad;
            byte[] data = new byte[resFrame.DataCount];
            short modbusAddress = resFrame.Address;

            for (int dataIndex = 0; dataIndex < resFrame.DataCount; modbusAddress++)
            {
                VAModbusOverHartRegister register = GetRegister(modbusAddress);
                if (register != null && register.Data != null)
                {
                    Array.Copy(register.Data, 0, data, dataIndex, 2);
                }
                else
                {
                    Log.Error("Value is not available for register " + modbusAddress);
                    return null;
                }

                dataIndex += 2;
                statusCode = StatusCode.Good;
            }

            return data;
        }

        protected override void Dispose(bool isDisposable)
        {
            // When disposing, a live polling thread is aborted. The item lists, range collections
            // and sections are then disposed and their fields set to null, so a later
            // GetRegisterRange or ListMonitoringItems would load them again. The base class is
            // disposed in both cases.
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
        #endregion
    }
}
