/*
 * Reads and writes HART device items by wrapping Modbus frames in a HART command and sending them
 * over a channel. Initialize obtains the channel, then InitializeData chooses and loads an XML
 * configuration and builds the frame builders. It also registers read handlers and value
 * converters from named configuration sections. The item-level Read and Write group items by
 * command name and hand each group to a HartCommand from the configuration. The register-level
 * Read overloads split Modbus items into contiguous runs, send each run through the frame-level
 * Read, and unpack the reply bytes into results. Tasks named in the configuration are created by
 * reflection, started, and then tracked by ID in the inherited _Tasks list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;

using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System.Xml.Serialization;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using InversionOfControl;
using SOLRELIO.MUXDriver;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Members such as _Channel, _Tasks, ConnectionProperties, ConfigurationPath, Identity and the
    /// delay settings are not declared here and come from the DataSource base class, which this
    /// class shares with the IHartDataSource view handed to handlers and converters.
    /// </summary>
    public class HartDataSource : DataSource, IHartDataSource
    {
        #region  Fields

        /// <summary>
        /// Both frame builders stay null until InitializeData runs. The register-level Read and
        /// Write overloads call them directly, so they can be used only after InitializeData, and
        /// not after Dispose.
        /// </summary>
        protected IModbusOverHartReadRequestFrameBuilder _ReadFrameBuilder = null;
        protected IModbusOverHartWriteRequestFrameBuilder _WriteFrameBuilder = null;

        /// <summary>
        /// Unlike the frame builders, these exist from construction. The frame-level Read returns
        /// early when _ReadMessageBuilder is null, which happens after Dispose sets it to null.
        /// </summary>
        private IModbusOverHartMessageBuilder _ReadMessageBuilder = new ModbusOverHartReadRequestMessageBuilder();
        private IModbusOverHartMessageBuilder _WriteMessageBuilder = new ModbusOverHartWriteRequestMessageBuilder();
        private IModbusOverHartMessageParser _MessageParser = new ModbusOverHartResponseMessageParser();

        /// <summary>
        /// Maps a configured read command name to the handler resolved for it. RegisterReadHander
        /// fills it from the readCommandSection, and GetModbusRegisters looks handlers up by the
        /// ReadCommand names that GetReadCommandItemsMap produces, so the two sets of names must
        /// agree.
        /// </summary>
        private Dictionary<string, IModbusOverHartReadCommand> _ReadCommandDictionary = new Dictionary<string, IModbusOverHartReadCommand>();

        /// <summary>
        /// Both converter maps are keyed by the element Name from their configuration sections.
        /// Registering under an existing name replaces the earlier entry, and nothing removes
        /// entries apart from Dispose.
        /// </summary>
        private Dictionary<string, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        private Dictionary<string, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();


        private List<int> _ChannelList = new List<int>();
        private int _ChannelNumber = 0;
        /// <summary>
        /// Starts as the primary master. InitializeData overwrites it from the MASTERTYPE
        /// connection property whenever ConnectionProperties is set.
        /// </summary>
        private HartMasterType _MasterType = HartMasterType.PrimaryMaster;


        #endregion

        #region Properties

        public List<int> ChannelList
        {
            get { return _ChannelList; }
            set { _ChannelList = value; }
        }

        public int ChannelNumber
        {
            get { return _ChannelNumber; }
            set { _ChannelNumber = value; }
        }

        public HartMasterType MasterType
        {
            get { return _MasterType; }
            set { _MasterType = value; }
        }

        /// <summary>
        /// Set by the second constructor or rebuilt by InitializeData. Read and
        /// GroupVariablesByCommand check it for null. The registration methods, ExecuteTask, Write
        /// and GetPreReadCommands call it directly, so they need it to be set first.
        /// </summary>
        protected IHartDeviceConfiguration _HartConfiguration = null;

        public IHartDeviceConfiguration HartConfiguration
        {
            get { return _HartConfiguration; }
        }
        /// <summary>
        /// The explicit interface implementation forwards to the base Address, so code that holds
        /// this object as IHartDataSource reads and writes the same value as the base class.
        /// </summary>
        int IHartDataSource.Address
        {
            get => base.Address;
            set => base.Address = value;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves connection properties, identity and configuration unset, so the caller must
        /// assign them before calling Initialize.
        /// </summary>
        public HartDataSource() { }

        /// <summary>
        ///     Provides the necessary overloaded constructors for this class so it can be plugged into the NetworkManager directly
        /// </summary>
        /// <param name="connectionProperties">Connection Properties.</param>
        public HartDataSource(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            ConnectionProperties = connectionProperties;
            // The identity is derived from the same connection properties. Its DeviceType is then
            // set to "PhysicalDevice" whatever those properties held.
            Identity = new DeviceIdentity(connectionProperties);

            Identity.DeviceType = "PhysicalDevice";
        }

        public HartDataSource(IHartDeviceConfiguration hartDeviceConfiguration, DeviceIdentity deviceIdentifier)
        {

            Guard.ArgumentNotNull(hartDeviceConfiguration, "modbusDeviceConfiguration");
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");

            Log.Info("Data Source created for " + deviceIdentifier);

            // This constructor does not set ConnectionProperties. If InitializeData runs later, it
            // replaces the injected configuration with a new HartDeviceConfiguration built from
            // this data source.
            Identity = deviceIdentifier;
            
            _HartConfiguration = hartDeviceConfiguration;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override DiagnosticInfo Initialize()
        {
            // GetChannel fills retVal through its out parameter. That diagnostic is what
            // Initialize returns, and it can be null.
            DiagnosticInfo retVal = null;

            // Using ChannelFactory, get a channel based on the Connection Properties
            _Channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out retVal);

            // The channel is requested and the data initialized only when a channel came back with
            // a good diagnostic. In every other case nothing is loaded, and _HartConfiguration
            // keeps whatever value it had.
            if (_Channel != null)
            {
                if ((retVal != null) && (StatusCode.IsGood(retVal.StatusCode)))
                {
                    // The channel must be stored and requested before InitializeData, because
                    // InitializeData reads _Channel.ConnectionProperties to choose the
                    // configuration file.
                    _Channel.RequestChannel(this);

                    InitializeData();
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        public override void InitializeData()
        {
            // The configuration is rebuilt on every call. ConfigurationPath may then be rewritten
            // from the base HartV0.xml name, depending on the reported software and parameter-set
            // version.
            _HartConfiguration = new HartDeviceConfiguration(this);

            //Changed config depending on SoftwareVersion
            if (_Channel != null && _Channel.ConnectionProperties != null)
            {

                // For software version 361, "HartV0.xml" is replaced by "Hart361.xml". Only the
                // tail from the match onward is rewritten, and the first "0." in it becomes
                // "361.".
                if (_Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID")
                    && _Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("361"))
                {
                    // The match position marks where the file name starts. Everything from there
                    // to the end of the path is cut off and rebuilt.
                    int idx = ConfigurationPath.IndexOf("HartV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                    if (idx != -1)
                    {
                        // For example, a path "Config\HartV0.xml" gives format "HartV0.xml". After
                        // the remove the path is "Config\", and appending the format with "0."
                        // replaced gives "Config\HartV361.xml". The check passes only when the
                        // stored value is the string "361".
                        string format = ConfigurationPath.Substring(idx);
                        ConfigurationPath = ConfigurationPath.Remove(idx, format.Length);
                        ConfigurationPath += format.Replace("0.", _Channel.ConnectionProperties["SOFTWAREVERSIONID"].ToString() + ".");
                    }
                }
                else if (_Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID")
                    && _Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("32771")
                    && _Channel.ConnectionProperties.ContainsKey("PARAMETERSETVERSION") )
                {
                    // In this branch the index serves only to test that the base name is present.
                    // The rewrite below is done with Replace.
                    int idx = ConfigurationPath.IndexOf("HartV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                    string version = _Channel.ConnectionProperties.GetValueAsString("PARAMETERSETVERSION");
                    if (!string.IsNullOrEmpty(version) && idx != -1)
                    {
                        // new Version throws on a malformed PARAMETERSETVERSION. The branches
                        // compare Major and Build, not Minor. For example, 1.0.18 maps to V2_3,
                        // 2.0.20 to V2_2, 4.0.0 to V2_4 and 4.1.3 to V2_5. A major version of 3
                        // always maps to V2_3. A two-part version such as 1.19 is read as 1.0.19.
                        Version parameterSetVersion = new Version(version);
                        if (parameterSetVersion.Build < 0)
                            parameterSetVersion = new Version(parameterSetVersion.Major, 0, parameterSetVersion.Minor);
                        // A version outside all four ranges, such as 0.5.0 or 5.0.1, leaves the
                        // path at HartV0.xml. Replace changes every occurrence of "HartV0.xml" and
                        // matches case exactly.
                        if ((parameterSetVersion.Major == 1 && parameterSetVersion.Build < 19) || (parameterSetVersion.Major == 2 && parameterSetVersion.Build < 20) || parameterSetVersion.Major == 3)
                        {
                            ConfigurationPath = ConfigurationPath.Replace("HartV0.xml", "HartV2_3.xml");
                        }
                        else if ((parameterSetVersion.Major == 1 && parameterSetVersion.Build >= 19) || (parameterSetVersion.Major == 2 && parameterSetVersion.Build >= 20))
                        {
                            ConfigurationPath = ConfigurationPath.Replace("HartV0.xml", "HartV2_2.xml");
                        }
                        else if (parameterSetVersion.Major == 4 && parameterSetVersion.Build == 0)
                        {
                            ConfigurationPath = ConfigurationPath.Replace("HartV0.xml", "HartV2_4.xml");
                        }
                        else if (parameterSetVersion.Major == 4 && parameterSetVersion.Build > 0)
                        {
                            ConfigurationPath = ConfigurationPath.Replace("HartV0.xml", "HartV2_5.xml");
                        }
                    }
                }
            }

            // Load the HART configuration
            _HartConfiguration.Load(ConfigurationPath);

            //Initialize
            Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                "Loading HART Configuration " + ConfigurationPath);
            // Initialization must come after Load and before the frame builders and the
            // registration steps, because those read sections from the loaded configuration.
            _HartConfiguration.Initialize();

            // Both builders receive this data source. They are created anew on each InitializeData
            // call, after the configuration has been initialized.
            _ReadFrameBuilder = new ModbusOverHartReadRequestFrameBuilder(this);
            _WriteFrameBuilder = new ModbusOverHartWriteRequestFrameBuilder(this);

            // Registration runs after the configuration is initialized, because each step reads a
            // section from it. The three maps are not cleared first, so on a repeated
            // InitializeData same-named entries are replaced and entries whose names left the
            // configuration remain.
            LoadFDAConfiguration();
            RegisterModbusReadHander();
            RegisterDeviceToHostConverter();
            RegisterHostToDeviceConvertor();


            // With no connection properties, the master type keeps its current value. The master
            // type is read from this data source's ConnectionProperties, while the version checks
            // above read the channel's properties.
            if (ConnectionProperties == null)
            {
            }
            else
            {
                if (!ConnectionProperties.ContainsKey("MASTERTYPE"))
                {
                    // A missing key resets the type to primary, even if an earlier call had set
                    // secondary.
                    _MasterType = HartMasterType.PrimaryMaster;
                }
                else
                {
                    // Any MASTERTYPE value other than "Primary" selects the secondary master.
                    _MasterType = (ConnectionProperties["MASTERTYPE"].Equals("Primary")) ? HartMasterType.PrimaryMaster : HartMasterType.SecondaryMaster;
                }

            }


        }

        /// <inheritdoc />
        public override IAsyncResult ExecuteCommand(ChannelQuery query)
        {
            return null;
        }

        /// <inheritdoc />
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
                                                out ItemValueResultCollection itemValueResultCollection,
                                                out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The overall result starts Good and changes only when a command returns a status that
            // StatusCode.IsError accepts. The last such command decides it, and statuses that are
            // neither good nor error leave it unchanged.
            StatusCode result = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            itemValueResultCollection = new ItemValueResultCollection();


            //Group the Items by Read Commmands
            Dictionary<string, List<string>> readCommandNameItemNamesMap = new Dictionary<string, List<string>>();
            // Results are seeded once per distinct item name. Cached values fill them first, and
            // values read from the device replace them afterward.
            foreach (Item item in itemsToRead)
            {
                ItemValueResult ivr = new ItemValueResult(new ItemIdentifier(item.Name));
                if (!itemValueResultCollection.Contains(ivr))
                {
                    itemValueResultCollection.Add(ivr);
                }
            }
            // Get the Cached items

            ItemCollection cachedItemCollection = GetCachedParameters(itemsToRead);
            // Each cached item found among the seeded results gets its cached value and a Good
            // status. Cached items whose names were not seeded are ignored.
            if (cachedItemCollection != null)
            {
                foreach (Item item in cachedItemCollection)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (itemValueResultCollection.Contains(item.Name))
                    {
                        ItemValueResult ivr = itemValueResultCollection[item.Name];
                        ivr.Value = GetCachedParameterData(item.Name);
                        ivr.StatusCode = StatusCode.Good;
                    }
                }
            }

            // Get the Non Cached Items
            ItemCollection nonCachedItemCollection = GetNonCachedParameters(itemsToRead);

            // Every non-cached item that has a read command is grouped under that command name.
            // Duplicates are dropped, so each command is sent once with each name listed once.
            foreach (Item item in nonCachedItemCollection)
            {
                // The configuration is checked inside the loop, so an empty set of non-cached
                // items never reaches this check.
                if (_HartConfiguration == null)
                {
                    return StatusCode.Bad;
                }

                if (item == null)
                {
                    continue;
                }

                // An item with no read command is logged and skipped, and its result keeps the
                // state it had after seeding and cache filling.
                string readCommandName = _HartConfiguration.GetReadCommandNameForItem(item.Name);
                if (string.IsNullOrEmpty(readCommandName))
                {
                    Log.Debug(string.Format("HartDataSource::Read: ReadCommand is not available for the item {0}", item.Name));
                    continue;
                }
                // For example, items A and B on command X and item C on command Y give {X: [A, B],
                // Y: [C]}. X is then read once with two items and Y once with one.
                if (readCommandNameItemNamesMap.ContainsKey(readCommandName))
                {
                    if (!readCommandNameItemNamesMap[readCommandName].Contains(item.Name))
                    {
                        readCommandNameItemNamesMap[readCommandName].Add(item.Name);
                    }
                }
                else
                {
                    List<string> HARTVariableCollection = new List<string>();
                    HARTVariableCollection.Add(item.Name);
                    readCommandNameItemNamesMap.Add(readCommandName, HARTVariableCollection);
                }
            }
            foreach (string readCommandName in readCommandNameItemNamesMap.Keys)
            {
                if (_HartConfiguration == null)
                {
                    return StatusCode.Bad;
                }
                if (string.IsNullOrEmpty(readCommandName))
                {
                    continue;
                }

                // A command name with no HartCommand is logged at debug level. Its items are not
                // read and keep their earlier results.
                HartCommand hc = _HartConfiguration.GetCommandByName(readCommandName);

                if (hc == null)
                {
                    Log.Debug(string.Format("HartDataSource::Read:Unable to get HartCommand for the commandName {0}", readCommandName));
                    continue;
                }
                // The batch holds new Items built from the names alone, so each command sees only
                // the item names and nothing else from the caller's items.
                ItemCollection tempItemsToRead = new ItemCollection();

                foreach (string itemName in readCommandNameItemNamesMap[readCommandName])
                {
                    if (itemName == null)
                    {
                        continue;
                    }
                    tempItemsToRead.Add(new Item(itemName));
                }
                ItemValueResultCollection tempItemValueResultCollection;
                // diagnosticInfoCollection is replaced on each command. The caller sees only the
                // diagnostics of the last command read.
                StatusCode statusCode = hc.Read(context, tempItemsToRead, out tempItemValueResultCollection, out diagnosticInfoCollection);

                if (StatusCode.IsError(statusCode))
                {
                    result = statusCode;
                }

                // Update the cache
                foreach (Item item in tempItemsToRead)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (itemValueResultCollection.Contains(item.Name))
                    {
                        ItemValueResult ivr = itemValueResultCollection[item.Name];
                        // A value is copied only when the command returned a non-null entry for
                        // that name. Otherwise the earlier value stays.
                        if ((tempItemValueResultCollection != null)
                            && (tempItemValueResultCollection.Contains(item.Name))
                            && (tempItemValueResultCollection[item.Name] != null)
                            && (ivr != null))
                        {
                            ivr.Value = tempItemValueResultCollection[item.Name].Value;
                            // The cache is updated only on a good read. A failed read still copies
                            // whatever value came back and marks the item with the command's
                            // status.
                            if (StatusCode.IsGood(statusCode))
                            {
                                SetCachedParameterData(item.Name, ivr.Value);
                            }
                        }

                        // The status is set even when no value came back, so an item the command
                        // left out still shows the command's status over its earlier value.
                        ivr.StatusCode = statusCode;
                    }
                }
            }
            return result;
        }

        /// <inheritdoc />
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            // The result stays Bad unless a task object is actually created and started. An
            // unknown task name or a definition without a Type returns Bad at once.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

            TaskDefinition td = HartConfiguration.GetTaskDefinition(taskName);
            if (td == null || string.IsNullOrEmpty(td.Type))
                return diagnosticInfo;

            // The Type string from the task definition decides which class is instantiated.
            // Activator.CreateInstance passes the definition's Name and this data source as
            // constructor arguments.
            Type type = TypeLoader.LoadType(td.Type);
            // The task type must have a constructor that takes (name, this data source). A type
            // that is not a DPITask yields null, and the method returns Bad without starting
            // anything.
            DPITask task = Activator.CreateInstance(type, td.Name, this) as DPITask;
            if (task != null)
            {
                // The task is added to _Tasks before Start, so GetTask can find it by ID while it
                // runs. If Start throws, the task stays in the list.
                _Tasks.Add(task);
                task.Start();

                // The returned Data holds the task ID. Callers pass that ID back to GetData,
                // GetTaskStatus, StopTask and CloseTask.
                diagnosticInfo.Data = task.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return diagnosticInfo;
        }

        /// <inheritdoc />
        public override DiagnosticInfo ExecuteTask(string taskName, bool IsExtractDeviceInfo)
        {
            // Same steps as ExecuteTask(string). The only difference is that the flag is passed on
            // to the task's Start.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

            TaskDefinition td = HartConfiguration.GetTaskDefinition(taskName);
            if (td == null || string.IsNullOrEmpty(td.Type))
                return diagnosticInfo;

            Type type = TypeLoader.LoadType(td.Type);
            DPITask task = Activator.CreateInstance(type, td.Name, this) as DPITask;
            if (task != null)
            {
                _Tasks.Add(task);
                task.Start(IsExtractDeviceInfo);

                diagnosticInfo.Data = task.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return diagnosticInfo;
        }

        /// <inheritdoc />
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            // Same steps as ExecuteTask(string). The only difference is that the export file name
            // is passed on to the task's Start.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

            TaskDefinition td = HartConfiguration.GetTaskDefinition(taskName);
            if (td == null || string.IsNullOrEmpty(td.Type))
                return diagnosticInfo;

            Type type = TypeLoader.LoadType(td.Type);
            DPITask task = Activator.CreateInstance(type, td.Name, this) as DPITask;
            if (task != null)
            {
                _Tasks.Add(task);
                task.Start(exportFile);

                diagnosticInfo.Data = task.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return diagnosticInfo;
        }

        /// <inheritdoc />
        public override object GetData(string taskID)
        {
            // An unknown ID returns null rather than throwing.
            DPITask task = GetTask(taskID);
            return task == null ? null : task.GetData();
        }

        /// <inheritdoc />
        public override object GetData(string taskID, int startingIndex, int Length)
        {
            // The start index and length are passed to the task unchanged, so the task itself
            // applies any range rules.
            DPITask task = GetTask(taskID);
            return task == null ? null : task.GetData(startingIndex, Length);
        }

        /// <inheritdoc />
        public override int GetDataLength(string taskID)
        {
            // An unknown ID reports a length of 0, which a caller cannot tell apart from a task
            // that has no data.
            DPITask task = GetTask(taskID);
            return task == null ? 0 : task.GetDataLength();
        }

        /// <inheritdoc />
        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            // An unknown ID reports the Exception status, the same value a failed task could
            // return.
            DPITask task = GetTask(taskID);
            return task == null ? SOLRELIOTaskStatus.Exception : task.GetTaskStatus();
        }

        /// <inheritdoc />
        public override DPITask GetTask(string taskID)
        {
            // A linear scan that returns the first task with a matching ID. A null or empty ID, or
            // an empty list, returns null without scanning.
            if (!string.IsNullOrEmpty(taskID) && _Tasks != null && _Tasks.Count > 0)
            {
                foreach (DPITask t in _Tasks)
                {
                    if (t.ID == taskID)
                        return t;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public override bool StopTask(string taskID)
        {
            DPITask task = GetTask(taskID);
            // For an unknown ID, Stop is not called and the result is false. For a known ID, the
            // result is whatever Stop returns.
            return task != null && task.Stop();
        }

        /// <inheritdoc />
        public override bool CloseTask(string taskID)
        {
            // Closing a task stops it, whether or not Stop succeeds, and removes it from the task
            // list. Its ID can no longer be looked up afterward.
            DPITask task = GetTask(taskID);
            if (task != null)
            {
                task.Stop();
                _Tasks.Remove(task);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups items by the ReadCommand of each item's data item definition. This lookup differs
        /// from the one Read uses, and its keys are the handler names that GetModbusRegisters
        /// expects.
        /// </summary>
        public Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            Dictionary<string, ItemCollection> readCommandItemsMap = new Dictionary<string, ItemCollection>();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    // An exception for one item is logged and that item is skipped, so the other
                    // items are still grouped.
                    ModbusOverHartCommandDefinition cmdDefn = _HartConfiguration.GetDataItemDefinition(item.Name);
                    // An item without a definition is skipped silently and does not appear under
                    // any command.
                    if (cmdDefn == null)
                    {
                        continue;
                    }

                    ItemCollection dataItems = null;
                    // TryGetValue leaves dataItems null when the command has no entry yet, which
                    // is what triggers creating the list.
                    readCommandItemsMap.TryGetValue(cmdDefn.ReadCommand, out dataItems);
                    if (dataItems == null)
                    {
                        dataItems = new ItemCollection();
                        dataItems.Add(item);
                        // A definition whose ReadCommand is null makes Dictionary.Add throw. The
                        // catch below logs it and only that item is lost.
                        readCommandItemsMap.Add(cmdDefn.ReadCommand, dataItems);
                    }
                    else
                    {
                        if (!dataItems.Contains(item))
                        {
                            dataItems.Add(item);
                        }
                    }
                }
                catch (Exception genEx)
                {
                    Log.ErrorException("Error occurred at GetReadItemCollectionMap + " + genEx.Message, genEx);
                }

            }
            return readCommandItemsMap;
        }

        /// <summary>
        /// Turns the per-command item groups into one flat list of Modbus registers, ready for the
        /// register-level Read. Each registered read command handler expands its own items into
        /// register parameters.
        /// </summary>
        public ModbusOverHartItemCollection GetModbusRegisters(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            ModbusOverHartItemCollection itemsToRead = new ModbusOverHartItemCollection();
            // moved out of the below foreach just for a bit of performance gain
            IModbusOverHartReadCommand readCommand;
            ModbusOverHartItemCollection readCommandParameters;

            foreach (KeyValuePair<string, ItemCollection> keyValuePair in readCommandItemCollectionMap)
            {
                // Commands without a registered handler are logged at debug level and contribute
                // no registers.
                readCommand = GetReadCommand(keyValuePair.Key);
                if (readCommand != null)
                {
                    // A handler that returns null contributes nothing. The loop moves on to the
                    // next command.
                    readCommandParameters = readCommand.GetReadCommandParameters(keyValuePair.Value);
                    if (readCommandParameters == null)
                    {
                        continue;
                    }
                    foreach (ModbusOverHartItem readCommandParameter in readCommandParameters)
                    {
                        // Parameters are deduplicated by tag across all read commands, so
                        // registers shared by several commands are read only once.
                        if (itemsToRead.Find(p => p.Tag == readCommandParameter.Tag) == null)
                        {
                            if (!itemsToRead.Contains(readCommandParameter))
                            {
                                itemsToRead.Add(readCommandParameter);
                            }
                        }
                    }
                }
                else
                {
                    Log.Debug(string.Format("HartDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ", keyValuePair.Key));
                }
            }
            return itemsToRead;
        }


        /// <summary>
        /// Collects the items that read commands report as dependencies of the requested items,
        /// with duplicates removed. The read command grouping map is built only to know which
        /// commands to ask.
        /// </summary>
        public ItemCollection GetPreReadCommands(ItemCollection itemsToRead, Source source)
        {
            Dictionary<string, List<string>> readCommandNameItemNamesMap = new Dictionary<string, List<string>>();
            ItemCollection dependyParameterCollection = new ItemCollection();
            ItemCollection preReadCollection = new ItemCollection();
            foreach (Item item in itemsToRead)
            {

                if (item == null)
                {
                    continue;
                }
                // Items with no read command are not added to the map. Their dependencies are
                // still requested from the commands already collected.
                string readCommandName = _HartConfiguration.GetReadCommandNameForItem(item.Name);
                if (string.IsNullOrEmpty(readCommandName))
                {
                    continue;
                }
                if (readCommandNameItemNamesMap.ContainsKey(readCommandName))
                {
                    if (!readCommandNameItemNamesMap[readCommandName].Contains(item.Name))
                    {
                        readCommandNameItemNamesMap[readCommandName].Add(item.Name);
                    }
                }
                else
                {
                    List<string> HARTVariableCollection = new List<string>();
                    HARTVariableCollection.Add(item.Name);
                    readCommandNameItemNamesMap.Add(readCommandName, HARTVariableCollection);
                }

                // This loop runs over every command collected so far, not only the current item's
                // command. It asks each one for dependencies of the current item and merges them
                // without duplicates.
                foreach (string cmd in readCommandNameItemNamesMap.Keys)
                {
                    // For example, with item A on command X and item B on command Y, A is asked
                    // only of X. B is then asked of both X and Y, because X is already in the map.
                    HartCommand hc = _HartConfiguration.GetCommandByName(cmd);

                    if (hc != null)
                    {
                        dependyParameterCollection = hc.GetDependyParameterNameCollection(item.Name);
                        // Count is never negative, so only a null collection ends the scan early.
                        // It returns the dependencies gathered up to that point.
                        if ((dependyParameterCollection == null) || (dependyParameterCollection.Count < 0))
                        {
                            return preReadCollection;
                        }
                        foreach (Item i in dependyParameterCollection)
                        {
                            if (!preReadCollection.Contains(i))
                            {
                                preReadCollection.Add(i);
                            }
                        }
                    }
                }
            }
            return preReadCollection;
        }

        /// <summary>
        /// A name with no registered handler returns null, so callers must check the result.
        /// </summary>
        public IModbusOverHartReadCommand GetReadCommand(string name)
        {
            IModbusOverHartReadCommand readCommand = null;
            if (!_ReadCommandDictionary.Keys.Contains(name))
            {
                return readCommand;
            }
            readCommand = _ReadCommandDictionary[name];

            return readCommand;
        }
        /// <summary>
        /// Public, so code outside the configuration can add handlers as well. An existing name is
        /// overwritten.
        /// </summary>
        public void RegisterReadCommand(string name, IModbusOverHartReadCommand readCommand)
        {
            _ReadCommandDictionary[name] = readCommand;
        }

        /// <summary>
        /// When the configuration has no readCommandSection, no handlers are registered and nothing
        /// is logged, unlike the two converter sections.
        /// </summary>
        private void RegisterModbusReadHander()
        {
            Section readSection = _HartConfiguration.GetSection("readCommandSection");
            if (readSection != null)
            {
                foreach (ElementTypeDefinition readCommandElement in readSection.Children)
                {
                    RegisterReadHander(readCommandElement);
                }
            }
        }

        public void RegisterReadHander(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                CompactContainer compactContainer = new CompactContainer();
                // Each handler is resolved from a fresh container that holds this data source as
                // IHartDataSource, so its constructor can take it. A failure to resolve is logged,
                // and that entry is left unregistered.
                compactContainer.AddComponentInstance(this.ToString(), typeof(IHartDataSource), this);
                // The TargetType from the configuration element is registered under the key
                // "type", and that same key is used to resolve it on the next line.
                compactContainer.AddComponent("type", readCommandDefinition.TargetType);
                IModbusOverHartReadCommand modbusReadCommand = compactContainer.Resolve<IModbusOverHartReadCommand>("type");
                // The handler is stored under the element's Name. That name must match the
                // ReadCommand values in data item definitions for GetModbusRegisters to find it.
                RegisterReadCommand(readCommandDefinition.Name, modbusReadCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("RegisterReadHander ", ex);
            }
        }
        /// <summary>
        /// The indexer assignment replaces any converter already registered under the same name.
        /// </summary>
        public void RegisterDeviceToHostConverter(string name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }


        public void RegisterDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer compactContainer = new CompactContainer();
                compactContainer.AddComponentInstance(this.ToString(), typeof(IHartDataSource), this);
                // Resolution works the same way as for read handlers. The resolved type must
                // implement IDeviceToHostConverter.
                compactContainer.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConvertor = compactContainer.Resolve<IDeviceToHostConverter>("type");
                // A converter is registered only after it initializes without throwing.
                // Registering under an existing name replaces the earlier one.
                deviceToHostConvertor.Initialize();
                RegisterDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConvertor);
            }
            catch (Exception ex)
            {

                Log.ErrorException("Exception captured at DeviceTo Host Converters", ex);
            }

        }

        /// <summary>
        /// A missing section is logged as an error and nothing is registered.
        /// GetDeviceToHostConvertor then returns null for every name.
        /// </summary>
        private void RegisterDeviceToHostConverter()
        {
            Section section = _HartConfiguration.GetSection("deviceToHostConverterSection");
            if (section == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
            }
            else
            {
                foreach (ElementTypeDefinition deviceToHostConverterElement in section.Children)
                {
                    RegisterDeviceToHostConverter(deviceToHostConverterElement);
                }
            }
        }


        /// <summary>
        /// A missing section is logged as an error and nothing is registered.
        /// GetHostToDeviceConvertor then returns null for every name.
        /// </summary>
        private void RegisterHostToDeviceConvertor()
        {
            Section hostToDeviceConverterSection = _HartConfiguration.GetSection("hostToDeviceConverterSection");
            if (hostToDeviceConverterSection == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
            }
            else
            {
                foreach (ElementTypeDefinition hostToDeviceConverterElement in hostToDeviceConverterSection.Children)
                {
                    RegisterHostToDeviceConvertor(hostToDeviceConverterElement);
                }
            }

        }


        public void RegisterHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {

            try
            {
                CompactContainer compactContainer = new CompactContainer();
                compactContainer.AddComponentInstance(this.ToString(), typeof(IHartDataSource), this);
                compactContainer.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter convertor = compactContainer.Resolve<IHostToDeviceConverter>("type");
                // Initialize runs before registration, so a converter whose Initialize throws is
                // logged and never registered.
                convertor.Initialize();
                RegisterHostToDeviceConvertor(hostToDeviceDefinition.Name, convertor);
            }
            catch (Exception ex)
            {

                Log.ErrorException("Exception captured in HostToDeviceConvertor", ex);
            }
        }

        /// <summary>
        /// The indexer assignment replaces any converter already registered under the same name.
        /// </summary>
        public void RegisterHostToDeviceConvertor(string name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// A name that is not found returns null and is logged, so callers must check for null.
        /// </summary>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter hostToDeviceConvertor;
            // On a miss, TryGetValue sets the out value to null, which the next check turns into a
            // logged error. A null name makes TryGetValue throw ArgumentNullException.
            _HostToDeviceConvertorDictionay.TryGetValue(name, out hostToDeviceConvertor);
            if (hostToDeviceConvertor == null)
            {
                Log.Error("Host to Device Converter not found");
            }
            return hostToDeviceConvertor;
        }

        /// <summary>
        /// Works the same way as GetHostToDeviceConvertor. An unknown name is logged and returns
        /// null, so callers must check for null.
        /// </summary>
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter deviceToHostConverter;
            _DeviceToHostConvertorDictionay.TryGetValue(name, out deviceToHostConverter);
            if (deviceToHostConverter == null)
            {
                Log.Error("Device To Host Converter not found");
            }
            return deviceToHostConverter;
        }


        public StatusCode Read(OperationContext context, ModbusOverHartItemCollection itemCollection, out ModbusOverHartItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            // The status starts Bad, so an empty item collection returns Bad. The other collection
            // overload returns Good in that case.
            StatusCode retVal = StatusCode.Bad;
            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusOverHartItemValueResultCollection();
            List<ModbusOverHartItemCollection> readRequests;
            // Items are bucketed by location type, so coils, input bits and each kind of register
            // are always requested in separate frames.
            var itemClassification = new Dictionary<LocationType, List<ModbusOverHartItem>>();

            // Every requested item gets a Bad placeholder result and an empty diagnostic first.
            // Items that are never answered therefore report Bad rather than being missing.
            foreach (ModbusOverHartItem item in itemCollection)
            {
                resultCollection.Add(new ModbusOverHartItemValueResult(item.Tag, null, StatusCode.Bad.Code));
                infoCollection.Add(new DiagnosticInfo());
                try
                {
                    // An exception while classifying an item is logged. That item is then never
                    // sent, and its placeholder stays Bad with a null value.
                    if (!itemClassification.ContainsKey(item.Tag.LocationType))
                    {
                        itemClassification.Add(item.Tag.LocationType, new List<ModbusOverHartItem>());
                    }
                    itemClassification[item.Tag.LocationType].Add(item);
                }
                catch (Exception e)
                {

                    Log.ErrorException("Error in LocationDictionary", e);
                }
            }
            foreach (KeyValuePair<LocationType, List<ModbusOverHartItem>> kvp in itemClassification)
            {
                // Requests are rebuilt for each location type, so a run never continues across two
                // location types.
                readRequests = new List<ModbusOverHartItemCollection>();
                ModbusOverHartItemCollection readReq = null;
                int counter = -123;

                // Items are sorted by address so that consecutive registers end up in one request.
                // `counter` holds the next address that would continue the current run. Its start
                // value of -123 only has to differ from any real address, so that the first item
                // always opens a new request.
                List<ModbusOverHartItem> orderedList = kvp.Value.OrderBy(item => item.Tag.Address).ToList();
                foreach (ModbusOverHartItem item in orderedList)
                {
                    // A new request starts whenever an item's address does not continue the
                    // previous one. For example, word registers at 10 (Length 4) and 12 (Length 2)
                    // share one request, because 10 + 4/2 = 12. An item at 15 would then start
                    // another request, because the run would continue at 13.
                    if (counter != item.Tag.Address) 
                    {

                        readReq = new ModbusOverHartItemCollection();

                        readRequests.Add(readReq);
                    }
                    readReq.Add(item);

                    // Bit-type locations advance one address per item. Other locations advance by
                    // Tag.Length / 2, so Length is taken as a byte count of two-byte registers. An
                    // odd Length is truncated by the integer division.
                    if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                    {
                        // For example, coils at 3, 4, 5 and 9 give two requests, [3, 4, 5] and
                        // [9]. After 5 the run would continue at 6, and 9 does not match.
                        counter = item.Tag.Address + 1;

                    }
                    else
                    {
                        counter = item.Tag.Address + (item.Tag.Length / 2);
                    }
                }

                // Requests are sent one at a time in ascending address order within this location
                // type.
                foreach (ModbusOverHartItemCollection collection in readRequests)
                {
                    DiagnosticInfo info = null;
                    ModbusOverHartFrame readResponse = null;
                    ModbusOverHartFrame readRequest = null;
                    try
                    {
                        // The slave address is fixed at 254 here. The overload that returns
                        // ItemValueResultCollection reads it from the MODBUSSLAVEADDRESS
                        // connection property instead.
                        readRequest = _ReadFrameBuilder.BuildFrame(254, collection);

                        // The result of each request overwrites retVal. The method therefore
                        // returns the status of the last request it sent, or it returns early at
                        // the first bad one.
                        retVal = Read(context, readRequest, out readResponse, out info);

                        // With no channel, the frame-level Read returns Good and a null frame.
                        // This check then sends control to the early return, so the method returns
                        // Good while every result keeps its Bad placeholder.
                        if (StatusCode.IsGood(retVal) && readResponse != null && readResponse.Data != null)
                        {
                            // Both offsets restart at zero for each response, so they index only
                            // this request's Data.
                            int position = 0;
                            int bitIndex = 0;
                            foreach (ModbusOverHartItem tag in collection)
                            {
                                MemoryStream memStream = null;

                                // For bit locations, the bits come packed eight per byte, least
                                // significant bit first. Each item is unpacked to one byte holding
                                // 0 or 1. For example, the tenth item (bitIndex = 9) reads bit 1
                                // of Data[1].
                                if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                                {
                                    // The byte index comes from the item's place in the request,
                                    // not from its address. For example, the ninth item (bitIndex
                                    // 8) reads Data[1] with mask 1.
                                    position = bitIndex / 8;

                                    byte mask = 1;

                                    mask <<= (bitIndex % 8);

                                    byte res = 0;
                                    // If Data has fewer bytes than the bits requested, this
                                    // indexing throws IndexOutOfRangeException. Only
                                    // ConfigurationException is caught below, so that exception
                                    // leaves the method.
                                    if ((readResponse.Data[position] & mask) == mask)
                                    {
                                        res = 1;
                                    }
                                    memStream = new MemoryStream();
                                    memStream.WriteByte(res);
                                    memStream.Position = 0;

                                    bitIndex++;
                                }
                                else
                                {
                                    // For register locations, each item takes the next Tag.Length
                                    // bytes of the response in request order. If the response is
                                    // shorter than that, the MemoryStream constructor throws. That
                                    // item is then logged and keeps a null value.
                                    try
                                    {
                                        memStream = new MemoryStream(readResponse.Data, position, tag.Tag.Length);
                                        position += tag.Tag.Length;
                                    }
                                    catch (Exception memExc)
                                    {

                                        Log.ErrorException("Item Tag : " + tag.Tag, memExc);
                                    }
                                }
                                // The result is found by tag name. Two items that share a name
                                // update the same result.
                                ModbusOverHartItemValueResult mdit = resultCollection[resultCollection.IndexOf(tag.Tag.Name)];
                                // MemoryStream.ToArray returns a copy of just the stream's bytes,
                                // so the result never shares the response buffer. A failed slice
                                // leaves the value null.
                                mdit.Value = (memStream == null) ? null : memStream.ToArray();
                                // Every item in a good response gets the Good code from retVal,
                                // including items whose slice failed and whose value is therefore
                                // null.
                                mdit.StatusCode = retVal.Code;
                            }
                        }
                        else
                        {
                            // The first failed request ends the whole read. Results not yet filled
                            // keep their initial Bad status and null value.
                            return retVal;
                        }
                    }
                    catch (ConfigurationException configException)
                    {
                        // A ConfigurationException from building or sending is logged, and the
                        // loop moves on to the next request. retVal keeps whatever the last
                        // completed Read returned.
                        Log.ErrorException("Failed to Read Data:", configException);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// This does the same grouping and unpacking as the overload that returns
        /// ModbusOverHartItemValueResultCollection. Unlike that one, it takes the slave address
        /// from MODBUSSLAVEADDRESS and starts with a Good status, so an empty item collection
        /// returns Good.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusOverHartItemCollection itemCollection, out ItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagInfoCollection)
        {
            StatusCode retVal = StatusCode.Good;
            diagInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemValueResultCollection();
            List<ModbusOverHartItemCollection> readRequests;
            var itemClassification = new Dictionary<LocationType, List<ModbusOverHartItem>>();

            foreach (ModbusOverHartItem item in itemCollection)
            {
                // Results are created with the tag's name and a Bad code. They are found by that
                // name once the response arrives.
                resultCollection.Add(new ItemValueResult(item.Tag.Name, StatusCode.Bad.Code));
                diagInfoCollection.Add(new DiagnosticInfo());
                try
                {
                    if (!itemClassification.ContainsKey(item.Tag.LocationType))
                    {
                        itemClassification.Add(item.Tag.LocationType, new List<ModbusOverHartItem>());
                    }
                    itemClassification[item.Tag.LocationType].Add(item);
                }
                catch (Exception e)
                {

                    Log.ErrorException("Error in LocationDictionary ", e);
                }
            }
            foreach (KeyValuePair<LocationType, List<ModbusOverHartItem>> kvp in itemClassification)
            {
                readRequests = new List<ModbusOverHartItemCollection>();
                ModbusOverHartItemCollection readReq = null;
                int counter = -123;

                List<ModbusOverHartItem> orderedList = kvp.Value.OrderBy(item => item.Tag.Address).ToList();
                foreach (ModbusOverHartItem item in orderedList)
                {
                    if (counter != item.Tag.Address)
                    {
                        readReq = new ModbusOverHartItemCollection();
                        readRequests.Add(readReq);
                    }
                    readReq.Add(item);

                    if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                    {
                        counter = item.Tag.Address + 1;
                    }
                    else
                    {
                        counter = item.Tag.Address + (item.Tag.Length / 2);
                    }
                }

                foreach (ModbusOverHartItemCollection collection in readRequests)
                {
                    DiagnosticInfo info = null;
                    ModbusOverHartFrame readResponse = null;
                    ModbusOverHartFrame readRequest = null;
                    try
                    {
                        // MODBUSSLAVEADDRESS must be present and convertible to Int16. Otherwise
                        // the lookup or the conversion throws, and only ConfigurationException is
                        // caught here.
                        readRequest = _ReadFrameBuilder.BuildFrame(Convert.ToInt16(ConnectionProperties["MODBUSSLAVEADDRESS"]), collection);
                        // For the ItemValueResultCollection overload this Read call is the same
                        // frame-level Read, so its no-channel case likewise ends the method with
                        // Good and leaves all placeholders Bad.
                        retVal = Read(context, readRequest, out readResponse, out info);

                        if (StatusCode.IsGood(retVal) && readResponse != null && readResponse.Data != null)
                        {
                            int position = 0;
                            int bitIndex = 0;
                            foreach (ModbusOverHartItem tag in collection)
                            {
                                MemoryStream memStream = null;

                                if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                                {
                                    position = bitIndex / 8;

                                    byte mask = 1;

                                    mask <<= (bitIndex % 8);

                                    byte res = 0;
                                    if ((readResponse.Data[position] & mask) == mask)
                                    {
                                        res = 1;
                                    }
                                    memStream = new MemoryStream();
                                    memStream.WriteByte(res);
                                    memStream.Position = 0;

                                    bitIndex++;
                                }
                                else
                                {
                                    try
                                    {
                                        memStream = new MemoryStream(readResponse.Data, position, tag.Tag.Length);
                                        position += tag.Tag.Length;
                                    }
                                    catch (Exception memExc)
                                    {
                                        Log.ErrorException("Item Tag : " + tag.Tag, memExc);
                                    }

                                }

                                ItemValueResult mdit = resultCollection[resultCollection.IndexOf(tag.Tag.Name)];
                                mdit.Value = (memStream == null) ? null : memStream.ToArray();
                                // The numeric code is cast back to a StatusCode, because
                                // ItemValueResult stores the type rather than the raw code that
                                // the other overload stores.
                                mdit.StatusCode = (StatusCode)retVal.Code;
                            }
                        }
                        else
                        {
                            return retVal;
                        }
                    }
                    catch (ConfigurationException configException)
                    {
                        Log.ErrorException("Failed to Read Data:", configException);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// This sends one Modbus frame wrapped in HART command 170 and polls until the query
        /// completes, the timer expires, or the channel stops. With no channel it returns Good and
        /// a null frame, so callers also check resFrame or its Data.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusOverHartFrame reqFrame, out ModbusOverHartFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // The status starts Good, and that is what the method returns when there is no channel
            // or no read message builder.
            var statusCode = StatusCode.Good;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            if ((_Channel == null) || _ReadMessageBuilder == null)
            {
                return statusCode;
            }

            // The query carries the configured read delay and retry delay. Data is the HART
            // message built from the Modbus frame, the device identity and this data source.
            ChannelQuery query = new ChannelQuery
            {
                Context = context,
                Delay = ReadDelay,
                RetryDelay = RetryDelay,
                CommandNumber = 170,
                Data = _ReadMessageBuilder.BuildMessage(reqFrame, Identity, this),
                ConnectionProperties = ConnectionProperties
            };

            if (CurrentApplicationType.ISDTM && ConnectionProperties != null && ConnectionProperties.Count > 0
                 && ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
            {
                // The DTM communication reference is attached only when running as a DTM and the
                // property is present. Otherwise the query has none.
                query.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
            }

            var timer = new HiPerfTimer();
            // The timeout comes from the channel definition for CONNECTIONTYPE. 40000 is used only
            // when there are no connection properties. If the definition has no TimeoutDelay, the
            // timer is never started.
            if (ConnectionProperties != null)
            {
                ChannelDefinition cd = DeviceRegistry.Configuration.GetChannelDefinition(ConnectionProperties["CONNECTIONTYPE"]);
                if (cd != null && !string.IsNullOrEmpty(cd.TimeoutDelay))
                {
                    // Int32.Parse throws FormatException if TimeoutDelay is not an integer. That
                    // exception is not caught here.
                    timer.Start(Int32.Parse(cd.TimeoutDelay));
                }
            }
            else
            {
                timer.Start(40000);
            }

            AsyncQueryResult queryResult = _Channel.ExecuteQuery(query) as AsyncQueryResult;
            // This polls every 10 ms instead of blocking, so that a stopped channel also ends the
            // wait.
            while (!queryResult.IsCompleted && !timer.IsExpired && _Channel.IsRunning)
            {
                Thread.Sleep(10);
            }
            // A timeout counts as a failure only when no response data arrived. If data arrived
            // just as the timer ran out, it is still processed.
            if (timer.IsExpired && (queryResult.Response == null || queryResult.Response.Data == null))
            {
                // Failure paths in this method set the communication status to 1, and a parsed
                // reply sets it to 0. The switch below updates the status, or leaves it unchanged,
                // according to the response code.
                SetCommunicationStatus(1);
                if (queryResult.Response == null || queryResult.Response.Data == null)
                {
                    statusCode.Message = "No Response from the device";
                    // Inside this block the response or its data is known to be missing, so the
                    // conditional yields StatusCode.Bad, and that is what is returned.
                    statusCode = ((queryResult.Response != null) && (queryResult.Response.Data != null)) ? (StatusCode)queryResult.Response.StatusCode.Code : StatusCode.Bad;
                    return statusCode;
                }
                else
                {
                    statusCode = StatusCode.Bad;
                    statusCode.Message = "Timeout error occurred";
                    queryResult.IsCompleted = true;
                    return statusCode;
                }
            }
            // Status 0x23 marks a busy device. The communication status is set to 1 here, and the
            // switch below logs it.
            if ((queryResult.Response != null) && queryResult.Response.StatusCode != null && queryResult.Response.StatusCode.Code == 0x23)
            {
                SetCommunicationStatus(1);
            }
            // A response without a status is treated as Good, so that the switch can rely on Code.
            if (queryResult.Response.StatusCode == null)
            {
                queryResult.Response.StatusCode = StatusCode.Good;
            }
            // The returned status is first taken from the response's own code. Only the Good case
            // below can downgrade it to Bad. The other cases keep the device's code and just log
            // it.
            statusCode = (StatusCode)queryResult.Response.StatusCode.Code;
            // The response's diagnostic is passed out as it stands. When it has none, a new
            // diagnostic is built from the status.
            diagnosticInfo = queryResult.Response.DiagnosticInfo;
            if (queryResult.Response.DiagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo(statusCode);
            }

            switch (queryResult.Response.StatusCode.Code)
            {
                case 0://Good
                    if (queryResult.Response.Data == null)
                    {
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                        SetCommunicationStatus(1);
                        statusCode = (StatusCode)StatusCode.Bad.Code;
                    }
                    else if ((queryResult.Response.Data != null) && (queryResult.Response.Data.Length <= 3))
                    {
                        SetCommunicationStatus(1);
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + queryResult.Response.Data.Length.ToString());
                        statusCode = (StatusCode)StatusCode.Bad.Code;
                    }
                    else
                    {
                        // Parse the repsonse frame
                        try
                        {
                            // resFrame is assigned before the checks below, so a caller can
                            // receive a parsed frame together with a Bad status when the addresses
                            // differ or the frame is an error frame.
                            resFrame = _MessageParser.Parse(queryResult.Response.Data);
                            statusCode = (StatusCode)StatusCode.Good.Code;
                            // The reply must echo the request's slave address and function code.
                            // Otherwise it belongs to a different request.
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress ||
                                reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Debug("Failed to get data from device.. Invalid response");
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }

                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error("Invalid modbus over hart response");
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }
                            // The communication status is reset to 0 whenever a reply parses, even
                            // one rejected above. This is because the device did answer.
                            SetCommunicationStatus(0);
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), exception);
                            statusCode = (StatusCode)StatusCode.Bad.Code;
                        }
                    }
                    break;

                // The non-zero cases only log and set the communication status. The returned
                // status stays the response's code as assigned above.
                case FDAStatusCodes.BadCommunicationError:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + queryResult.Response.StatusCode);
                    break;

                case FDAStatusCodes.BadTimeout:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x809D0000: //InsuffiecientData
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x23://Device Busy
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x9://Hart Comm Error
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " Internal PeriPheral Communication error.. Error Code " + queryResult.Response.StatusCode);
                    break;

                // Codes not listed above are logged, but the communication status is left
                // unchanged.
                default://Error
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + queryResult.Response.StatusCode);
                    break;
            }
            return statusCode;
        }

        /// <summary>
        /// This matches the overload without the flag, except that ignoreSettingCommunicationStatus
        /// suppresses the failure updates to the communication status. The reset to 0 after a
        /// parsed reply still happens.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusOverHartFrame reqFrame, out ModbusOverHartFrame resFrame, out DiagnosticInfo diagnosticInfo, bool ignoreSettingCommunicationStatus)
        {
            var statusCode = StatusCode.Good;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            if ((_Channel == null) || _ReadMessageBuilder == null)
            {
                return statusCode;
            }

            ChannelQuery query = new ChannelQuery
            {
                Context = context,
                Delay = ReadDelay,
                RetryDelay = RetryDelay,
                CommandNumber = 170,
                Data = _ReadMessageBuilder.BuildMessage(reqFrame, Identity, this),
                ConnectionProperties = ConnectionProperties
            };

            if (CurrentApplicationType.ISDTM && ConnectionProperties != null && ConnectionProperties.Count > 0
                 && ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
            {
                query.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
            }

            var timer = new HiPerfTimer();
            if (ConnectionProperties != null)
            {
                ChannelDefinition cd = DeviceRegistry.Configuration.GetChannelDefinition(ConnectionProperties["CONNECTIONTYPE"]);
                if (cd != null && !string.IsNullOrEmpty(cd.TimeoutDelay))
                {
                    timer.Start(Int32.Parse(cd.TimeoutDelay));
                }
            }
            else
            {
                timer.Start(40000);
            }

            AsyncQueryResult queryResult = _Channel.ExecuteQuery(query) as AsyncQueryResult;
            while (!queryResult.IsCompleted && !timer.IsExpired && _Channel.IsRunning)
            {
                Thread.Sleep(10);
            }
            if (timer.IsExpired && (queryResult.Response == null || queryResult.Response.Data == null))
            {
                // The flag guards every failure-path update in this overload, including the
                // timeout and busy cases.
                if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                if (queryResult.Response == null || queryResult.Response.Data == null)
                {
                    statusCode.Message = "No Response from the device";
                    statusCode = ((queryResult.Response != null) && (queryResult.Response.Data != null)) ? (StatusCode)queryResult.Response.StatusCode.Code : StatusCode.Bad;
                    return statusCode;
                }
                else
                {
                    statusCode = StatusCode.Bad;
                    statusCode.Message = "Timeout error occurred";
                    queryResult.IsCompleted = true;
                    return statusCode;
                }
            }
            if ((queryResult.Response != null) && queryResult.Response.StatusCode != null && queryResult.Response.StatusCode.Code == 0x23)
            {
                if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
            }
            if (queryResult.Response.StatusCode == null)
            {
                queryResult.Response.StatusCode = StatusCode.Good;
            }

            statusCode = (StatusCode)queryResult.Response.StatusCode.Code;
            diagnosticInfo = queryResult.Response.DiagnosticInfo;
            if (queryResult.Response.DiagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo(statusCode);
            }

            switch (queryResult.Response.StatusCode.Code)
            {
                case 0://Good
                    if (queryResult.Response.Data == null)
                    {
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                        if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                        statusCode = (StatusCode)StatusCode.Bad.Code;
                    }
                    else if ((queryResult.Response.Data != null) && (queryResult.Response.Data.Length <= 3))
                    {
                        if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + queryResult.Response.Data.Length.ToString());
                        statusCode = (StatusCode)StatusCode.Bad.Code;
                    }
                    else
                    {
                        // Parse the repsonse frame
                        try
                        {
                            resFrame = _MessageParser.Parse(queryResult.Response.Data);
                            statusCode = (StatusCode)StatusCode.Good.Code;
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress ||
                                reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Debug("Failed to get data from device.. Invalid response");
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }

                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error("Invalid modbus over hart response");
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }
                            SetCommunicationStatus(0);
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), exception);
                            statusCode = (StatusCode)StatusCode.Bad.Code;
                        }
                    }
                    break;

                case FDAStatusCodes.BadCommunicationError:
                    if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + queryResult.Response.StatusCode);
                    break;

                case FDAStatusCodes.BadTimeout:
                    if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x809D0000: //InsuffiecientData
                    if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x23://Device Busy
                    if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x9://Hart Comm Error
                    if (!ignoreSettingCommunicationStatus) SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " Internal PeriPheral Communication error.. Error Code " + queryResult.Response.StatusCode);
                    break;

                default://Error
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + queryResult.Response.StatusCode);
                    break;
            }
            return statusCode;
        }



        /// <summary>
        /// A single item is resolved through its read command into the Modbus registers that
        /// command needs, and these are read as a batch. Only this item's value is copied out.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusOverHartItem item, out ModbusOverHartItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The status starts Good, so an item that maps to no registers returns Good with a
            // null value.
            StatusCode retVal = StatusCode.Good;
            result = new ModbusOverHartItemValueResult(item.Tag);
            // The diagnostic output of this overload is always null. The per-register diagnostics
            // from the batch read are not passed on.
            diagnosticInfo = null;
            ItemCollection itemCollection = new ItemCollection();
            // The item is wrapped as a plain Item carrying its tag name, because the configuration
            // lookups are keyed by name.
            itemCollection.Add(new Item(item.Tag.Name));
            ItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection diagInfoCollection = null;
            Dictionary<string, ItemCollection> keyValuePair = GetReadCommandItemsMap(itemCollection);
            ModbusOverHartItemCollection itemsToRead = GetModbusRegisters(keyValuePair);

            // If no registers map to the item, nothing is read. The result then has a null value
            // and a Good status.
            if (itemsToRead != null && itemsToRead.Count > 0)
            {
                // This calls the overload that returns ItemValueResultCollection, so the slave
                // address comes from the MODBUSSLAVEADDRESS connection property.
                retVal = Read(context, itemsToRead, out resultCollection, out diagInfoCollection);
            }

            // The value is copied only when one of the registers read carries this item's tag
            // name. Otherwise Value stays null while the status still reflects the batch read.
            if (resultCollection != null && resultCollection.Contains(item.Tag.Name))
            {
                if (resultCollection[item.Tag.Name] != null)
                {
                    result.Value = resultCollection[item.Tag.Name].Value;
                }
            }
            result.StatusCode = retVal.Code;

            return retVal;
        }

        /// <summary>
        /// Items are grouped by write command, and each command is sent once with all of its items.
        /// Every item that command covers gets that command's status. The overall result is the
        /// last non-good status seen.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] itemResultCollection, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            // The overall result starts Good. A write command that cannot be found leaves it
            // unchanged, so the method can return Good while some items stay Bad.
            StatusCode result = StatusCode.Good;

            #region Group the Items by cmds

            Dictionary<string, List<string>> writeCommandNameItemNamesMap = new Dictionary<string, List<string>>();
            foreach (ItemValue itemValue in itemsToWrite)
            {
                int position = itemsToWrite.IndexOf(itemValue);
                // Results are placed at the same index as their item in itemsToWrite. The caller's
                // array must be at least that long, or the extra entries are skipped.
                if (itemResultCollection != null && position < itemResultCollection.Length)
                {
                    ItemResult itemResult = new ItemResult();
                    itemResult.Name = itemValue.Name;
                    // Each in-range slot is first filled with a Bad result. Items are only ever
                    // raised from this by a command's status below.
                    itemResult.StatusCode = StatusCode.Bad;
                    itemResultCollection[position] = itemResult;
                }
            }

            foreach (ItemValue itemValue in itemsToWrite)
            {
                string commandName = _HartConfiguration.GetWriteCommandNameForItem(itemValue.Name);
                if (string.IsNullOrEmpty(commandName))
                {
                    // If no write command is configured for an item, the item's own name is used
                    // as the command name. That name must then resolve through GetCommandByName,
                    // or the item stays Bad.
                    commandName = itemValue.Name;
                }

                // For example, items P and Q both mapped to command W give {W: [P, Q]}, and W
                // writes both in one call.
                if (writeCommandNameItemNamesMap.ContainsKey(commandName))
                {
                    if (!(writeCommandNameItemNamesMap[commandName].Contains(itemValue.Name)))
                    {
                        writeCommandNameItemNamesMap[commandName].Add(itemValue.Name);
                    }
                }
                else
                {
                    List<string> HARTVariableCollection = new List<string>();
                    HARTVariableCollection.Add(itemValue.Name);
                    writeCommandNameItemNamesMap.Add(commandName, HARTVariableCollection);
                }
            }

            #endregion
            foreach (string writecmd in writeCommandNameItemNamesMap.Keys)
            {
                if (string.IsNullOrEmpty(writecmd))
                {
                    continue;
                }
                HartCommand wc = _HartConfiguration.GetCommandByName(writecmd);

                // An unknown command is logged and skipped. Its items keep their Bad placeholders,
                // and the overall result is not changed by the skip.
                if (wc == null)
                {
                    Log.Error(string.Format("HartDataSource::Write:Unable to get HartCommand for the commandName {0}", writecmd));
                    continue;
                }
                ItemValueCollection tempItemsToWrite = new ItemValueCollection();
                foreach (string itemName in writeCommandNameItemNamesMap[writecmd])
                {
                    // The name indexer returns the first item with that name, and names were
                    // deduplicated during grouping. So only one value per name is written.
                    tempItemsToWrite.Add(itemsToWrite[itemName]);
                }
                ItemResultCollection tempItemResultCollection = null;
                DiagnosticInfoCollection tempdiagInfoCollection = null;
                // Only the returned status is used to mark the items. The per-item results and
                // diagnostics that the command produces are not copied to the caller.
                StatusCode statusCode = wc.Write(context, tempItemsToWrite, out tempItemResultCollection, out tempdiagInfoCollection);

                // Update the cache
                foreach (ItemValue tempItem in tempItemsToWrite)
                {
                    ItemValue item = itemsToWrite[tempItem.Name];
                    if (item != null)
                    {
                        int index = itemsToWrite.IndexOf(item);
                        int tempIndex = tempItemsToWrite.IndexOf(item);
                        if (tempIndex == -1 || index == -1)
                        {
                            continue;
                        }

                        if (itemResultCollection != null && index < itemResultCollection.Length)
                        {
                            ItemResult resultValue = itemResultCollection[index];
                            resultValue.StatusCode = statusCode;
                        }
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                {
                    result = statusCode;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike Read, this puts the build and the send inside a try block. A
        /// ConfigurationException is turned into the status and diagnostic info it carries.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusOverHartFrame reqFrame, out ModbusOverHartFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // The status starts Bad. Every path below replaces it before returning.
            var statusCode = StatusCode.Bad;
            resFrame = null;

            diagnosticInfo = new DiagnosticInfo();

            // The query uses the write delay instead of the read delay. Its Data is built inside
            // the try block below, so a ConfigurationException from building is caught.
            ChannelQuery cq = new ChannelQuery
            {
                Context = context,
                Delay = WriteDelay,
                RetryDelay = RetryDelay,
                CommandNumber = 170,
                ConnectionProperties = ConnectionProperties
            };

            if (CurrentApplicationType.ISDTM && ConnectionProperties != null && ConnectionProperties.Count > 0
                && ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
            {
                cq.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
            }

            AsyncQueryResult queryResult = null;
            try
            {
                cq.Data = _WriteMessageBuilder.BuildMessage(reqFrame, Identity, this);

                var timer = new HiPerfTimer();
                if (ConnectionProperties != null)
                {
                    ChannelDefinition cd = DeviceRegistry.Configuration.GetChannelDefinition(ConnectionProperties["CONNECTIONTYPE"]);
                    if (cd != null && !string.IsNullOrEmpty(cd.TimeoutDelay))
                    {
                        timer.Start(Int32.Parse(cd.TimeoutDelay));
                    }
                }
                else
                {
                    timer.Start(40000);
                }

                // Unlike Read, there is no early return for a missing channel or message builder.
                // The channel is used directly here.
                queryResult = _Channel.ExecuteQuery(cq) as AsyncQueryResult;
                while (!queryResult.IsCompleted && !timer.IsExpired && _Channel.IsRunning)
                {
                    Thread.Sleep(10);
                }
                if (timer.IsExpired && (queryResult.Response == null || queryResult.Response.Data == null))
                {
                    SetCommunicationStatus(1);
                    if (queryResult.Response == null || queryResult.Response.Data == null)
                    {
                        statusCode.Message = "No Response from the device";
                        statusCode = ((queryResult.Response != null) && (queryResult.Response.Data != null)) ? (StatusCode)queryResult.Response.StatusCode.Code : StatusCode.Bad;
                        return statusCode;
                    }
                    else
                    {
                        statusCode = StatusCode.Bad;
                        statusCode.Message = "Timeout error occurred";
                        queryResult.IsCompleted = true;
                        return statusCode;
                    }
                }
                // Busy is flagged here only on the rs485 multiplexer connection, by comparing
                // against that driver's busy code. There is no separate check for 0x23 as in Read.
                if ((queryResult.Response != null) && queryResult.Response.StatusCode != null && ConnectionProperties["CONNECTIONTYPE"] == "solrelio.multiplexer.rs485" && queryResult.Response.StatusCode == MuxErrors.eDrvErrDeviceBusy)
                {
                    SetCommunicationStatus(1);
                }
                if (queryResult.Response.StatusCode == null)
                {
                    queryResult.Response.StatusCode = StatusCode.Good;
                }
                statusCode = (StatusCode)queryResult.Response.StatusCode.Code;
                diagnosticInfo = queryResult.Response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(statusCode.Code);
                }
            }
            catch (ConfigurationException ex)
            {
                // The exception's own status and diagnostic are returned in place of any channel
                // result.
                Log.Debug(ex.ToString() + reqFrame.Address.ToString());
                diagnosticInfo = ex.DiagnosticInfo;
                return (StatusCode)ex.StatusCode;
            }

            switch (queryResult.Response.StatusCode.Code)
            {
                case 0:
                    if (queryResult.Response.Data == null)
                    {
                        Log.Error("Device returned null data during write");
                        statusCode = (StatusCode)StatusCode.Bad.Code;
                    }
                    else if ((queryResult.Response.Data != null) && (queryResult.Response.Data.Length <= 3))
                    {
                        Log.Error("Device returned insufficient data during write Response length : " + queryResult.Response.Data.Length.ToString());
                        // A short write reply is reported with the same code that the switch below
                        // labels as insufficient data.
                        statusCode = (StatusCode)0x809D0000;
                    }
                    else
                    {
                        try
                        {
                            // Parse the repsonse frame
                            resFrame = _MessageParser.Parse(queryResult.Response.Data);
                            // Unlike Read, a parsed write reply does not reset the communication
                            // status to 0, and the failure cases below do not set it to 1.
                            statusCode = (StatusCode)StatusCode.Good.Code;
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress ||
                                reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Error("Failed to get data from device.. Invalid response");
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }

                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error("We got an modbus exception " + reqFrame.Address.ToString());
                                statusCode = (StatusCode)StatusCode.Bad.Code;
                            }
                        }
                        catch (ConfigurationException ex)
                        {
                            diagnosticInfo = ex.DiagnosticInfo;
                            return (StatusCode)ex.StatusCode;
                        }
                    }

                    break;

                // As in Read, the non-zero cases only log, and the returned status stays the
                // response's code.
                case FDAStatusCodes.BadCommunicationError:
                    Log.Error("Failed to write data to device.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case FDAStatusCodes.BadTimeout:
                    Log.Error("Failed to write data to device due to timeout.. Error Code " + queryResult.Response.StatusCode);
                    break;

                case 0x809D0000: //Insuffiecient Data
                    Log.Error("Failed to write data to device due to insufficient data.. Error Code " + queryResult.Response.StatusCode);
                    break;

                default://Error
                    Log.Error("Failed to write data to device.. Error Code " + queryResult.Response.StatusCode);
                    break;
            }

            return statusCode;
        }

        /// <summary>
        /// Writes the values of contiguous registers (or coils) in one Modbus-over-HART frame;
        /// every item gets the status of that write.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ModbusOverHartItemValueCollection itemCollection, out ModbusOverHartItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            resultCollection = new ModbusOverHartItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ModbusOverHartFrame responseFrame;
            DiagnosticInfo diagnosticInfo;
            // The slave address comes from Identity.ModbusSlaveAddress, not from the connection
            // property and not a fixed number. Convert.ToInt16 throws OverflowException for values
            // above 32767 and FormatException for non-numeric text.
            ModbusOverHartFrame requestFrame = _WriteFrameBuilder.BuildFrame((int)Convert.ToInt16(Identity.ModbusSlaveAddress), itemCollection);
            StatusCode result = Write(context, requestFrame, out responseFrame, out diagnosticInfo);

            // One write covers all the items, so each result and each diagnostic carries the same
            // code. The diagnostic returned by the frame write is not passed on.
            foreach (ModbusOverHartItemValue itemValue in itemCollection)
            {
                resultCollection.Add(new ModbusOverHartItemResult(itemValue.Tag, result.Code));
                diagnosticInfoCollection.Add(new DiagnosticInfo(result.Code));
            }

            return result;
        }

        /// <summary>
        /// Writes the value of one register item.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ModbusOverHartItemValue itemValue, out ModbusOverHartItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            ModbusOverHartFrame responseFrame;
            // The frame is built for a single value, with the same Identity-based slave address as
            // the collection overload.
            ModbusOverHartFrame requestFrame = _WriteFrameBuilder.BuildFrame((int)Convert.ToInt16(Identity.ModbusSlaveAddress), itemValue);
            StatusCode result = Write(context, requestFrame, out responseFrame, out diagnosticInfo);
            itemResult = new ModbusOverHartItemResult(itemValue.Tag, result.Code);
            return result;
        }

        /// <summary>
        /// The polled value of a HART item; this data source polls nothing, so it has none.
        /// </summary>
        public virtual HartParameter GetHartParameter(string name)
        {
            return null;
        }

        /// <summary>
        /// Groups item names by read or write command name, dropping duplicate names. Unlike Write,
        /// an item with no command is logged and left out rather than grouped under its own name.
        /// </summary>
        public override Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection itemCollection, CommandType cmdType)
        {
            Dictionary<string, List<string>> commandNameVariableNamesMap = new Dictionary<string, List<string>>();
            // A null collection returns an empty map instead of throwing.
            if (itemCollection == null)
            {
                return commandNameVariableNamesMap;
            }
            foreach (Item item in itemCollection)
            {
                // A null configuration returns the map as it stands instead of throwing.
                if (_HartConfiguration == null)
                {
                    return commandNameVariableNamesMap;
                }
                // Any CommandType other than Read takes the write command lookup.
                string commandName = (cmdType.Equals(CommandType.Read)) ? _HartConfiguration.GetReadCommandNameForItem(item.Name) : _HartConfiguration.GetWriteCommandNameForItem(item.Name);
                if (string.IsNullOrEmpty(commandName))
                {
                    Log.Error(string.Format("HartDataSource::GroupItemsByCommand:Command is not available for the item {0}", item.Name));
                    continue;
                }

                if (commandNameVariableNamesMap.ContainsKey(commandName))
                {
                    if (!commandNameVariableNamesMap[commandName].Contains(item.Name))
                    {
                        commandNameVariableNamesMap[commandName].Add(item.Name);
                    }
                }
                else
                {
                    List<string> HARTVariableCollection = new List<string>();
                    HARTVariableCollection.Add(item.Name);
                    commandNameVariableNamesMap.Add(commandName, HARTVariableCollection);
                }
            }
            return commandNameVariableNamesMap;
        }





        #endregion

        #region Destructor

        /// <summary>
        /// Dispose Data Source
        /// </summary>
        /// <param name="isDisposable">Is Disposable</param>
        protected override void Dispose(bool isDisposable)
        {

            // The owned builders, configuration and lookups are dropped, so any use after Dispose
            // meets null fields.
            if (isDisposable)
            {
           
                // The configuration and both frame builders are disposed. The message builders and
                // parser are only set to null at the end.
                if (_HartConfiguration != null)
                {
                    _HartConfiguration.Dispose();
                    _HartConfiguration = null;
                }

                if (_ReadFrameBuilder != null)
                {
                    _ReadFrameBuilder.Dispose();
                    _ReadFrameBuilder = null;
                }

                if (_WriteFrameBuilder != null)
                {
                    _WriteFrameBuilder.Dispose();
                    _WriteFrameBuilder = null;
                }

                if (_HostToDeviceConvertorDictionay != null)
                {
                    _HostToDeviceConvertorDictionay.Clear();
                    _HostToDeviceConvertorDictionay = null;
                }

                if (_DeviceToHostConvertorDictionay != null)
                {
                    _DeviceToHostConvertorDictionay.Clear();
                    _DeviceToHostConvertorDictionay = null;
                }

                if (_ReadCommandDictionary != null)
                {
                    _ReadCommandDictionary.Clear();
                    _ReadCommandDictionary = null;
                }

                // With the read message builder set to null, a later frame-level Read takes its
                // early return of Good with a null frame.
                _MessageParser = null;
                _ReadMessageBuilder = null;
                _WriteMessageBuilder = null;
            }
            // The base Dispose is called whether or not isDisposable is true, and it runs after
            // this class has released its own members.
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
