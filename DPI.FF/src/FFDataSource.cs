/*
 * Connects to a device over a channel, loads a device configuration file chosen from the
 * connection properties, and serves item reads, writes and tasks through the commands that
 * configuration defines. Initialize or InitializeFF must run first: they obtain _Channel, load
 * _FFDeviceConfiguration, create the frame builders and fill the read-command and converter maps
 * that the other methods use. The item-level Read answers cached names from the parameter cache,
 * groups the rest by read command and hands each group to its FFCommand. The register-level Read
 * overloads sort items by location type and address into contiguous blocks, send one frame per
 * block through the frame-level Read, and slice the reply bytes back into per-item values. Writes
 * follow the same command grouping and update the cache on success, and ExecuteTask creates
 * configured task objects kept in _Tasks for the data and status queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using SOLRELIO.UI;
using SOLRELIO;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
using System.Reflection;
using System.Diagnostics;
using SOLRELIO.Definitions;
using SOLRELIO.Util;
using System.Runtime.Remoting.Messaging;
using System.IO;
using InversionOfControl;
using SOLRELIO.Configuration;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Besides the members declared here, the class relies on inherited state such as _Channel,
    /// ConnectionProperties, Identity, ConfigurationPath, _Tasks, the read, write and retry delays
    /// and the parameter cache; one instance owns one channel and one loaded device configuration,
    /// and every read, write and task call goes through them.
    /// </summary>
    public class FFDataSource : DataSource, IFFDataSource
    {
        #region objects

        #region Protected Variables

        /// <summary>
        /// Frame builders for the register-level paths: the read builder serves the Read overloads
        /// that take a ModbusOverFFItemCollection, the write builder the Write overloads that take
        /// ModbusOverFFItemValue items. Both stay null until InitializeData runs, or InitializeFF
        /// gets a channel, so those paths need initialization first.
        /// </summary>
        protected IModbusOverFFReadRequestFrameBuilder  _ReadFrameBuilder;
        protected IModbusOverFFWriteRequestFrameBuilder _WriteFrameBuilder;
        /// <summary>
        /// Holds the parsed device configuration that maps item names to read and write commands
        /// and supplies the sections used for handler registration. The third constructor fills it
        /// through an as-cast, which yields null for any object that is not an
        /// FFDeviceConfiguration; InitializeData and InitializeFF replace it with a new instance
        /// bound to this data source.
        /// </summary>
        protected IFFDeviceConfiguration _FFDeviceConfiguration;

        /// <summary>
        /// Read-only view of the configuration; ExecuteTask looks up task definitions through it,
        /// so it has to be set before any task is started.
        /// </summary>
        public IFFDeviceConfiguration FFDeviceConfiguration
        {
            get
            {
                return _FFDeviceConfiguration;
            }
        }
        
        #endregion

        #region Private Variables
        
        /// <summary>
        /// Read-command handlers keyed by the name of their readCommandSection entry, filled by
        /// RegisterModbusReadHander and RegisterReadCommand and looked up by GetReadCommand. The
        /// item-level Read and GetPreReadCommands declare locals with this same name, which hide
        /// this field inside those methods.
        /// </summary>
        private Dictionary<string, IModbusOverFFReadCommand> _ReadCommandDictionary      = new Dictionary<string, IModbusOverFFReadCommand>();
        /// <summary>
        /// Converters keyed by their configuration entry name, filled from
        /// deviceToHostConverterSection and read by GetDeviceToHostConvertor; a later registration
        /// under an existing name replaces the earlier one.
        /// </summary>
        private Dictionary<string, IDeviceToHostConverter>   _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        /// <summary>
        /// Same scheme as the device-to-host map, filled from hostToDeviceConverterSection and read
        /// by GetHostToDeviceConvertor.
        /// </summary>
        private Dictionary<string, IHostToDeviceConverter>   _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();
        /// <summary>
        /// Reads and writes turn frames into channel messages through separate builders, while the
        /// one parser below handles the replies of both.
        /// </summary>
        private IModbusOverFFMessageBuilder _ReadMessageBuilder  = new ModbusOverFFReadRequestMessageBuilder();
        private IModbusOverFFMessageBuilder _WriteMessageBuilder = new ModbusOverFFWriteRequestMessageBuilder();
        private IModbusOverFFMessageParser _MessageParser = new ModbusOverFFResponseMessageParser();
        
        #endregion
        #endregion
        #region Constructor
        
        /// <summary>
        /// Leaves ConnectionProperties, Identity and the configuration unset; they have to be
        /// assigned before Initialize, whose channel lookup and message building use them.
        /// </summary>
        public FFDataSource()
        { }

        /// <summary>
        /// Identity is derived from the same connection properties and marked as a physical device;
        /// no channel is opened and no configuration is loaded until Initialize is called.
        /// </summary>
        public FFDataSource(NamedProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            Identity = new DeviceIdentity(connectionProperties);
            Identity.DeviceType = "PhysicalDevice";

        }

        /// <summary>
        /// Only Identity and the configuration are set here, ConnectionProperties stays unset; the
        /// log line joins deviceIdentifier by string concatenation, so a null identity logs an
        /// empty name instead of throwing.
        /// </summary>
        public FFDataSource(IFFDeviceConfiguration ffDeviceConfiguration, DeviceIdentity deviceIdentifier)
        {
            Log.Info("Data Source created for " + deviceIdentifier);
            Identity = deviceIdentifier;
            _FFDeviceConfiguration = ffDeviceConfiguration as FFDeviceConfiguration;
        }

        #endregion

        #region Public Methods

        // Function to initialize configuration.
        public override DiagnosticInfo Initialize()
        {
            // Gets a channel for the connection properties, registers with it and then loads
            // everything through InitializeData. The factory's diagnostic is returned as it is;
            // when no channel comes back, InitializeData is skipped and the configuration,
            // builders and handler maps keep whatever they held before.
            DiagnosticInfo diagnosticInfo = null;
            _Channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnosticInfo);
            if (_Channel != null)
            {
                _Channel.RequestChannel(this);//Request freqency connection
                InitializeData();
            }
            return diagnosticInfo;
           
        }
        
        /// <summary>
        /// Chooses the configuration file from the channel's connection properties, loads and
        /// initializes it, and then creates the frame builders and registers read handlers and
        /// converters. The registrations read sections of the loaded configuration, so they must
        /// come after Initialize on it. Each call edits the current ConfigurationPath in place, so
        /// a repeated call starts from the already rewritten path, not from the first one.
        /// </summary>
        public override void InitializeData()
        {
            // The new configuration object is created before any check, so Load and the
            // registrations below still run when there is no channel or no connection properties;
            // in that case the path is used unchanged.
            this._FFDeviceConfiguration = new FFDeviceConfiguration(this);
            if ((this._Channel != null) && (this._Channel.ConnectionProperties != null))
            {
                // based on the Software revision version, we need to read the appropriate DD.
                if(this._Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID"))
                {
                    // For the software version id 361 the file name from FFV0.xml onward has its
                    // 0. replaced by the id and a dot. Example: a path ending in FFV0.xml becomes
                    // one ending in FFV361.xml, since str is FFV0.xml, Remove cuts it off and the
                    // rewritten str, FFV361.xml, is appended.
                    if (this._Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("361"))
                    {
                        int initIndex = this.ConfigurationPath.IndexOf("FFV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                        if (initIndex != -1)
                        {
                            // str runs from the match to the end of the path, so any text after
                            // FFV0.xml is cut and appended again, and every 0. inside it is
                            // replaced as well.
                            string str = this.ConfigurationPath.Substring(initIndex);
                            this.ConfigurationPath = this.ConfigurationPath.Remove(initIndex, str.Length);
                            this.ConfigurationPath = this.ConfigurationPath + str.Replace("0.", this._Channel.ConnectionProperties["SOFTWAREVERSIONID"].ToString() + ".");
                        }
                    }
                }

                if (this._Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID"))
                {
                    // For version id 32771 with a PARAMETERSETVERSION property, FFV0.xml is
                    // swapped for one of four files chosen by the parameter set version; the 361
                    // rewrite above cannot also apply, since it needs a different id.
                    if ((this._Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("32771")) && (this._Channel.ConnectionProperties.ContainsKey("PARAMETERSETVERSION")))
                    {
                        int initIndex = this.ConfigurationPath.IndexOf("FFV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                        string parameterSetVersion = this._Channel.ConnectionProperties.GetValueAsString("PARAMETERSETVERSION");
                        // With an empty version or no FFV0.xml in the path the file name is left
                        // as it is; the Replace calls below change every occurrence of FFV0.xml,
                        // not only the one located here.
                        if (!String.IsNullOrEmpty(parameterSetVersion) && (initIndex != -1))
                        {
                            // This throws for a string that is not a dotted version. The checks
                            // below read the minor revision from Build, the third dotted field; a
                            // string of two fields such as 1.19 has it as its second field, so it
                            // is read as 1.0.19.
                            Version ParameterSetVersion = new Version(parameterSetVersion);
                            // A three-field string keeps its own Build: 2.0.25 is read with Build
                            // 25 and its Minor is ignored by the checks below, while 3.0 becomes
                            // 3.0.0.
                            if (ParameterSetVersion.Build < 0)
                                ParameterSetVersion = new Version(ParameterSetVersion.Major, 0, ParameterSetVersion.Minor);
                            // Worked cases: 1.18 and 2.5 pick FFV2_3.xml, as does any 3.x; 1.19
                            // and 2.25 pick FFV2_2.xml; 4.0 picks FFV2_4.xml; 4.3, read as 4.0.3,
                            // picks FFV2_5.xml. A major version of 0 or above 4 matches no branch
                            // and keeps FFV0.xml.
                            if (((ParameterSetVersion.Major == 1 && ParameterSetVersion.Build < 19) /*1.0-1.18*/
                                || (ParameterSetVersion.Major == 2 && ParameterSetVersion.Build < 20) /*2.0-2.19*/
                                || (ParameterSetVersion.Major == 3))/*3.0*/)
                            {
                                this.ConfigurationPath = this.ConfigurationPath.Replace("FFV0.xml", "FFV2_3.xml");

                            }else if ((ParameterSetVersion.Major == 1 && ParameterSetVersion.Build >= 19) /*1.19*/
                                || (ParameterSetVersion.Major == 2 && ParameterSetVersion.Build >= 20)/*2.20-2.49*/)
                            {
                                this.ConfigurationPath = this.ConfigurationPath.Replace("FFV0.xml", "FFV2_2.xml");
                            }
                            else if (ParameterSetVersion.Major == 4 && ParameterSetVersion.Build == 0)/*4.0*/
                            {
                                this.ConfigurationPath = this.ConfigurationPath.Replace("FFV0.xml", "FFV2_4.xml");
                            }
                            else if (ParameterSetVersion.Major == 4 && ParameterSetVersion.Build > 0)/*4.1-4.9*/
                            {
                                this.ConfigurationPath = this.ConfigurationPath.Replace("FFV0.xml", "FFV2_5.xml");
                            }
                        }
                    }
                }

                int nDevRevision;
                // A numeric device revision above 1 is added to the file name: with DEVREVISION 2,
                // FFV2_3.xml becomes FFV2_3_2.xml. Revisions 0 and 1, and values that do not parse
                // as an integer, keep the path; every .xml in the path is rewritten, not only the
                // last one.
                if (this._Channel.ConnectionProperties.ContainsKey("DEVREVISION") && int.TryParse(this._Channel.ConnectionProperties["DEVREVISION"], out nDevRevision) && nDevRevision > 1)
                {
                    this.ConfigurationPath = this.ConfigurationPath.Replace(".xml", "_" + nDevRevision.ToString() + ".xml");
                }
            }
            // Load runs on the final path; the log line after it records which file was used, and
            // Initialize on the configuration follows before anything reads its sections.
            this._FFDeviceConfiguration.Load(this.ConfigurationPath);

            Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId,
                     Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                     "Loading FF Configuration " + this.ConfigurationPath);
            
            this._FFDeviceConfiguration.Initialize();
            // The builders are created only after the configuration is initialized and receive
            // this data source; the Read and Write overloads that build frames depend on them.
            this._ReadFrameBuilder = new ModbusOverFFReadRequestFrameBuilder(this);
            this._WriteFrameBuilder = new ModbusOverFFWriteRequestFrameBuilder(this);

            // After LoadFDAConfiguration, the three registrations fill the read-command and
            // converter maps from readCommandSection, deviceToHostConverterSection and
            // hostToDeviceConverterSection; entries that fail to resolve are logged and left out,
            // so a partly broken configuration still loads.
            this.LoadFDAConfiguration();
            RegisterModbusReadHander();
            RegisterDeviceToHostConverter();
            RegisterHostToDeviceConvertor();
        }

        /// <summary>
        /// Function to initialialize the ffdevice configuration
        /// </summary>
        /// <returns> DiagnosticInfo</returns>
        public DiagnosticInfo InitializeFF()
        {
            // Unlike Initialize, the channel comes from GetFFChannel and ConfigurationPath is
            // loaded as it stands, without the version-based file selection of InitializeData. A
            // fresh configuration object is assigned before the channel check, so without a
            // channel _FFDeviceConfiguration is a new, unloaded instance and nothing else is set
            // up; the factory's diagnostic is returned either way.
            DiagnosticInfo diagnosticInfo = null;
            _FFDeviceConfiguration = new FFDeviceConfiguration(this);

            _Channel = ChannelFactory.GetFFChannel(new OperationContext(), ConnectionProperties, out diagnosticInfo);
            if (_Channel != null)
            {
                _Channel.RequestChannel(this);//Request freqency connection
                _FFDeviceConfiguration.Load(ConfigurationPath);
                _FFDeviceConfiguration.Initialize();
                // The device search reads registers through this data source, so it needs the
                // frame builders, read handlers and converters as InitializeData sets them up.
                this._ReadFrameBuilder = new ModbusOverFFReadRequestFrameBuilder(this);
                this._WriteFrameBuilder = new ModbusOverFFWriteRequestFrameBuilder(this);
                this.LoadFDAConfiguration();
                RegisterModbusReadHander();
                RegisterDeviceToHostConverter();
                RegisterHostToDeviceConvertor();
            }
            return diagnosticInfo;
        }
        
        // Function to read datas from the channel and copy the value to the ItemCollection
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Every requested name first gets a result entry, so names that cannot be resolved are
            // still returned with the status a new ItemValueResult carries. Cached names are
            // answered from the parameter cache with status Good and no device traffic; the rest
            // are grouped by read command in a local map that hides the field of the same name.
            // Each group is read through its FFCommand, and the first group whose status is not
            // good ends the call with that status, leaving later groups unread and their entries
            // untouched.
            StatusCode      statusCode  = StatusCode.Good;
            diagnosticInfoCollection    = new DiagnosticInfoCollection();
            itemValueResultCollection   = new ItemValueResultCollection();
            Dictionary<string, List<string>> _ReadCommandDictionary = new Dictionary<String, List<String>>(); // list of items belongs to each read command

            foreach (Item dataItem in itemsToRead)
            {
                ItemValueResult _itemvalueResult = new ItemValueResult(new ItemIdentifier(dataItem.Name));
                if (!itemValueResultCollection.Contains(_itemvalueResult)) itemValueResultCollection.Add(_itemvalueResult);
            }

            // GetCachedParameters and GetNonCachedParameters split the request; the cached part
            // may be null, which skips this step, and a cached name that has no result entry is
            // ignored.
            ItemCollection cached = GetCachedParameters(itemsToRead);

            if (cached != null)
            {
                foreach (Item dataItem in cached)
                {
                    if (dataItem != null)
                    {
                        if (itemValueResultCollection.Contains(dataItem.Name))
                        {
                            ItemValueResult resultItem = itemValueResultCollection[dataItem.Name];
                            resultItem.Value = GetCachedParameterData(dataItem.Name);
                            resultItem.StatusCode = StatusCode.Good.Code;
                        }
                    }
                }
            }

            foreach (Item dataItem in GetNonCachedParameters(itemsToRead))
            {
                // A missing configuration ends the call with Bad as soon as there is one
                // non-cached entry, with the cached values already filled in; a request served
                // wholly from the cache never reaches this check.
                if (_FFDeviceConfiguration == null)
                {
                    return StatusCode.Bad;
                }
                if (dataItem != null)
                {
                    // Names without a read command are only logged; their entries keep the initial
                    // status because they join no group. Example: names A and B on command R and C
                    // on command S give the groups R: A, B and S: C, and a repeated A is added to
                    // R once.
                    string readCommand = _FFDeviceConfiguration.GetReadCommandName(dataItem.Name);
                    if (String.IsNullOrEmpty(readCommand))
                    {
                        Log.Debug(String.Format("FFDataSource::Read: ReadCommand is not available for the item {0}", dataItem.Name));
                    }
                    else if (_ReadCommandDictionary.ContainsKey(readCommand))//If same command is read previously
                    {
                        if (!_ReadCommandDictionary[readCommand].Contains(dataItem.Name))
                        {
                            _ReadCommandDictionary[readCommand].Add(dataItem.Name);
                        }
                    }
                    else//Create a new command
                    {
                        List<String> items = new List<String>();
                        items.Add(dataItem.Name);
                        _ReadCommandDictionary.Add(readCommand, items);
                    }
                }
            }

            // Groups are visited in Dictionary key order, which the language does not tie to the
            // order of the request.
            foreach (string eachReadCommand in _ReadCommandDictionary.Keys)
            {
                if (_FFDeviceConfiguration == null)
                {
                    return StatusCode.Bad;
                }
                if (!String.IsNullOrEmpty(eachReadCommand))
                {
                    // get the Read Command from the configuration file and keep it in the FF Command.
                    FFCommand pCommand = _FFDeviceConfiguration.GetCommandByName(eachReadCommand);
                    // A command name the configuration cannot resolve skips its whole group apart
                    // from the log entry, leaving those entries at their initial status.
                    if (pCommand == null)
                    {
                        Log.Debug(String.Format("FFDataSource::Read:Unable to get FFCommand for the commandName {0}", eachReadCommand));
                    }
                    else
                    {
                        ItemCollection itemCollelctionForEachCommand = new ItemCollection();
                        foreach (string tag in _ReadCommandDictionary[eachReadCommand])
                        {
                            if (tag != null)
                            {
                                itemCollelctionForEachCommand.Add(new Item(tag));
                            }
                        }
                        // for that command name read the commands from the file.
                        ItemValueResultCollection InnerCollection;
                        // The out diagnosticInfoCollection is handed straight to each command, so
                        // after several groups it holds only what the last command returned.
                        StatusCode tmpStatusCode = pCommand.Read(context, itemCollelctionForEachCommand, out InnerCollection, out diagnosticInfoCollection);
                       
                        // Exit immediately if the read fails
                        if (!StatusCode.IsGood(tmpStatusCode))
                        {
                            statusCode = tmpStatusCode;
                            return statusCode;
                        }

                        foreach (Item dataItem in itemCollelctionForEachCommand)
                        {
                            if (dataItem != null)
                            {
                                if (itemValueResultCollection.Contains(dataItem.Name))
                                {
                                    ItemValueResult resultItem = itemValueResultCollection[dataItem.Name];
                                    // Only a value present in the command's own result collection
                                    // is copied, but the group's status is set on every entry of
                                    // the group either way, so an entry can report good with no
                                    // value.
                                    if ((InnerCollection != null) && (InnerCollection.Contains(dataItem.Name)) && (InnerCollection[dataItem.Name] != null))
                                    {
                                        if (resultItem != null)
                                        {
                                            resultItem.Value = InnerCollection[dataItem.Name].Value;

                                            // setting the cached data value
                                            if (StatusCode.IsGood(tmpStatusCode))
                                            {
                                                SetCachedParameterData(dataItem.Name, resultItem.Value);
                                            }
                                        }
                                    }
                                    resultItem.StatusCode = tmpStatusCode;
                                }
                            }
                        }
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Read Function
        /// </summary>
        /// <param name="context"> context in which the fucntion is called</param>
        /// <param name="itemCollection"> ModobusOverFFItemCollection </param>
        /// <param name="resultCollection"> ModbusOverFFItemValueResultCollection</param>
        /// <param name="infoCollection"> DiagnosticInfoCollection</param>
        /// <returns> StatusCode </returns>
        public StatusCode Read(OperationContext context, ModbusOverFFItemCollection itemCollection, out ModbusOverFFItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            // Register-level read: items are bucketed by location type, each bucket is sorted by
            // address and cut into contiguous blocks, and each block is fetched with one request
            // frame whose reply bytes are sliced back into per-item values. Results are created in
            // input order with status Bad, so entries of items never read stay Bad; because
            // statusCode starts as Bad, an empty collection also returns Bad. The returned status
            // is that of the last block handled.
            StatusCode statusCode   = StatusCode.Bad;

            infoCollection          = new DiagnosticInfoCollection();
            resultCollection        = new ModbusOverFFItemValueResultCollection();
            Dictionary<LocationType, List<ModbusOverFFItem>> _LocationDictionary = new Dictionary<LocationType, List<ModbusOverFFItem>>();

            //To keep the same order as in ItemCollection
            foreach (ModbusOverFFItem item in itemCollection)
            {
                resultCollection.Add(new ModbusOverFFItemValueResult(item.Tag, null, StatusCode.Bad.Code));
                // One DiagnosticInfo per item is added here and none is changed later, so the info
                // collection matches the items in count and order but carries no detail of the
                // reads.
                infoCollection.Add(new DiagnosticInfo());

                // An item whose grouping throws is logged and left out of every block, while its
                // result stays Bad.
                try
                {
                    // Add into the corresponding location.
                    if (!_LocationDictionary.ContainsKey(item.Tag.LocationType))
                    {
                        _LocationDictionary.Add(item.Tag.LocationType, new List<ModbusOverFFItem>());
                    }
                    _LocationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception exception)
                {
                    Log.ErrorException("Error in LocationDictionary", exception);
                }
            }

            foreach (KeyValuePair<LocationType, List<ModbusOverFFItem>> keyValuePair in _LocationDictionary)
            {
                // It is a List of listes containg for each type of Location_type.
                List<ModbusOverFFItemCollection> pCollections = new List<ModbusOverFFItemCollection>();
                // address holds the next address that would continue the current block; its start
                // value -123 differs from any item address other than -123, so the first item
                // opens the first block.
                int address = -123;
                ModbusOverFFItemCollection moic = null;
                //To sort by the property address. Create a sorting List in an ascending order.
                // contiguous items are grouped into one block.
                List<ModbusOverFFItem> translations = keyValuePair.Value.OrderBy(item => item.Tag.Address).ToList();
                foreach (ModbusOverFFItem item in translations)
                {
                    // Example for registers, where Length counts two per address step: items at
                    // address 10 length 4, 12 length 2 and 20 length 2 give the expected addresses
                    // 12 and then 13, so 10 and 12 share a block and 20 starts another. For coils
                    // at 0, 1, 2 and 5 the blocks are 0-2 and 5. Two items at the same address
                    // share a block only when the first has a Length below 2; OrderBy is stable,
                    // so equal addresses keep their input order.
                    if ((address != item.Tag.Address))
                    {
                        moic = new ModbusOverFFItemCollection();
                        pCollections.Add(moic);
                    }
                    moic.Add(item);

                    //bit locations start at value 0, which is converted to NULL in the ModbusOverFFTag(when lengtih is 0).
                    //So excluding that case.
                    if (keyValuePair.Key == LocationType.Coil || keyValuePair.Key == LocationType.InputBit)
                    {
                        address = item.Tag.Address + 1;
                    }
                    else
                    {
                        address = item.Tag.Address + (item.Tag.Length / 2);
                    }
                }
                foreach (ModbusOverFFItemCollection pItemCollection in pCollections)
                {
                    DiagnosticInfo pDiagnosticInfo = null;

                    //Response
                    ModbusOverFFFrame responseFrame = null;
                    ModbusOverFFFrame requestFrame = null;

                    // Request 
                    try
                    {
                        // build the modbus Frame
                        requestFrame = _ReadFrameBuilder.BuildFrame(254, pItemCollection);

                        // statusCode is overwritten for every block, so the method returns the
                        // status of the last block handled; a ConfigurationException thrown while
                        // building or reading is caught below and the loop goes on with the next
                        // block.
                        statusCode = Read(context, requestFrame, out responseFrame, out pDiagnosticInfo);

                        if (StatusCode.IsGood(statusCode))
                        {
                            // A good status without reply data, or a bad status, returns at once:
                            // later blocks are not requested and their results stay Bad, while
                            // results filled by earlier blocks are kept.
                            if (responseFrame != null && responseFrame.Data != null)
                            {
                                // byteIndex is the byte offset into the response data for register
                                // items. bitIndex is the position of a bit item within the block.
                                int byteIndex = 0;
                                int bitIndex = 0;
                                foreach (ModbusOverFFItem item in pItemCollection)
                                {
                                    MemoryStream data = null;
                                    //Getting individual value from data received for bit-mapped type
                                    if (keyValuePair.Key == LocationType.Coil || keyValuePair.Key == LocationType.InputBit)
                                    {
                                        // Bit items are packed eight per byte, lowest bit first,
                                        // in block order. The tenth item (bitIndex = 9) is read
                                        // from byte 1 with mask 0x02.
                                        byteIndex = bitIndex / 8;
                                        byte mask = 1;
                                        mask = (byte)(mask << (bitIndex % 8));
                                        byte parameterValue = 0x00;
                                        // responseFrame.Data must hold at least bitIndex / 8 + 1
                                        // bytes; an index beyond it throws an exception that the
                                        // ConfigurationException handler below does not catch.
                                        if ((responseFrame.Data[byteIndex] & mask) == mask)
                                        {
                                            parameterValue = 0x01;
                                        }
                                        data = new MemoryStream();
                                        data.WriteByte(parameterValue);
                                        data.Position = 0;
                                        bitIndex++;
                                    }
                                    else //Copy value for other types
                                    {
                                        try
                                        {
                                            // Register values are taken in block order: items of
                                            // length 4 and 2 get bytes 0-3 and 4-5 of the reply
                                            // data. When the data is too short the MemoryStream
                                            // constructor throws, the item is logged and keeps a
                                            // null value, and byteIndex does not advance, so the
                                            // next item starts at the same offset.
                                            data = new MemoryStream(responseFrame.Data, byteIndex, item.Tag.Length); 
                                            byteIndex += item.Tag.Length;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.ErrorException("Item Tag : " + item.Tag.ToString(), ex);
                                        }
                                    }
                                    // The entry is found by tag name, so values land in the
                                    // caller's order whatever the block order; the block's status
                                    // is written even when the value is null.
                                    ModbusOverFFItemValueResult resultItem = resultCollection[resultCollection.IndexOf(item.Tag.Name)];
                                    resultItem.Value = (data == null ? null : data.ToArray());
                                    resultItem.StatusCode = statusCode.Code;
                                }
                            }
                            else
                            {
                                return statusCode;
                            }
                        }
                        else
                        {
                            return statusCode;
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);

                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Read Function
        /// </summary>
        /// <param name="context"> context in which the function is called</param>
        /// <param name="itemCollection"> ModbusOverFFItemCollection</param>
        /// <param name="resultCollection"> ItemValueResultCollection</param>
        /// <param name="diagInfoCollection"> DiagnosticInfoCollection</param>
        /// <returns> StatusCode </returns>
        public StatusCode Read(OperationContext context, ModbusOverFFItemCollection itemCollection, out ItemValueResultCollection resultCollection, out DiagnosticInfoCollection diagInfoCollection)
        {
            // Same blocking and slicing as the ModbusOverFFItemValueResultCollection overload, but
            // results are plain ItemValueResult entries named after each tag, and statusCode
            // starts as Good, so an empty collection returns Good. The single-item Read uses this
            // overload to read all registers of a command.
            StatusCode statusCode   = StatusCode.Good;

            diagInfoCollection      = new DiagnosticInfoCollection();
            resultCollection        = new ItemValueResultCollection();
            Dictionary<LocationType, List<ModbusOverFFItem>> _LocationDictionary = new Dictionary<LocationType, List<ModbusOverFFItem>>();
            foreach (ModbusOverFFItem item in itemCollection)
            {
                resultCollection.Add(new ItemValueResult(item.Tag.Name, StatusCode.Bad.Code));
                diagInfoCollection.Add(new DiagnosticInfo());

                try
                {
                    // Add into the corresponding location.
                    if (!_LocationDictionary.ContainsKey(item.Tag.LocationType))
                    {
                        _LocationDictionary.Add(item.Tag.LocationType, new List<ModbusOverFFItem>());
                    }
                    _LocationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception e)
                {
                    Log.ErrorException("Error in LocationDictionary ", e);
                }
            }

            foreach (KeyValuePair<LocationType, List<ModbusOverFFItem>> keyValuePair in _LocationDictionary)
            {
                List<ModbusOverFFItemCollection> lmoict = new List<ModbusOverFFItemCollection>();
                int address = -123;
                ModbusOverFFItemCollection moic = null;
                List<ModbusOverFFItem> translations = keyValuePair.Value.OrderBy(item => item.Tag.Address).ToList();
                foreach (ModbusOverFFItem item in translations)
                {
                    //a new block is started whenever the address is not contiguous, so that each block is read in one chunk.
                    if ((address != item.Tag.Address))
                    {
                        moic = new ModbusOverFFItemCollection();
                        lmoict.Add(moic);
                    }
                    moic.Add(item);

                    //bit locations start at value 0, which is converted to NULL in the ModbusOverFFTag(when lengtih is 0).
                    //So excluding that case.
                    if (keyValuePair.Key == LocationType.Coil || keyValuePair.Key == LocationType.InputBit)
                    {
                        address = item.Tag.Address + 1;
                    }
                    else
                    {
                        address = item.Tag.Address + (item.Tag.Length / 2);
                    }
                }

                foreach (ModbusOverFFItemCollection pItemCollection in lmoict)
                {
                    DiagnosticInfo pDiagnosticInfo = null;

                    //Response
                    ModbusOverFFFrame responseFrame = null;
                    ModbusOverFFFrame requestFrame = null;

                    // Request 
                    try
                    {
                        // build the modbus Frame
                        requestFrame = _ReadFrameBuilder.BuildFrame(254, pItemCollection);

                        statusCode = Read(context, requestFrame, out responseFrame, out pDiagnosticInfo);

                        if (StatusCode.IsGood(statusCode))
                        {
                            if (responseFrame != null && responseFrame.Data != null)
                            {
                                // byteIndex and bitIndex restart at 0 for every block, because
                                // each reply frame carries only that block's data; a register
                                // slice that runs past the data leaves the value null and the
                                // offset unchanged, as in the other overload.
                                int byteIndex = 0;
                                int bitIndex = 0;
                                foreach (ModbusOverFFItem item in pItemCollection)
                                {
                                    MemoryStream data = null;
                                    //Getting individual value from data received for bit-mapped type
                                    if (keyValuePair.Key == LocationType.Coil || keyValuePair.Key == LocationType.InputBit)
                                    {
                                        byteIndex = bitIndex / 8;
                                        byte mask = 1;
                                        mask = (byte)(mask << (bitIndex % 8));
                                        byte parameterValue = 0x00;
                                        if ((responseFrame.Data[byteIndex] & mask) == mask)
                                        {
                                            parameterValue = 0x01;
                                        }
                                        data = new MemoryStream();
                                        data.WriteByte(parameterValue);
                                        data.Position = 0;
                                        bitIndex++;
                                    }
                                    else //Copy value for other types
                                    {
                                        try
                                        {
                                            data = new MemoryStream(responseFrame.Data, byteIndex, item.Tag.Length);
                                            byteIndex += item.Tag.Length;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.ErrorException("Item Tag : " + item.Tag.ToString(), ex);
                                        }
                                    }

                                    ItemValueResult resultElement = resultCollection[resultCollection.IndexOf(item.Tag.Name)];
                                    resultElement.Value = (data == null ? null : data.ToArray());
                                    resultElement.StatusCode = statusCode.Code;

                                }
                            }
                            else
                            {
                                return statusCode;
                            }
                        }
                        else
                        {
                            return statusCode;
                        }

                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);

                    }
                }
            }
            return statusCode;
        }
        
        /// <summary>
        /// Read Function
        /// </summary>
        /// <param name="context"> OperationContext in which the fucntion is called</param>
        /// <param name="reqFrame"> ModbusOverFFFrame</param>
        /// <param name="resFrame"> ModbusOverFFFrame </param>
        /// <param name="diagnosticInfo"> DiagnosticInfo</param>
        /// <returns> StatusCode </returns>
        public StatusCode Read(OperationContext context, ModbusOverFFFrame reqFrame, out ModbusOverFFFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // Sends one read frame and waits for the reply: the frame becomes a channel message
            // through the read message builder, the query goes out with the read delay and fixed
            // Transducer addressing fields, and the result is polled every 10 ms until it
            // completes or FFConstants.TransactionTimeOut expires. It returns Bad without sending
            // when the message builder or the channel is missing; otherwise the communication
            // status is set to 1 for the failures listed below and to 0 after a successful parse.
            StatusCode statusCode   = StatusCode.Bad;
            resFrame                = null;
            diagnosticInfo          = new DiagnosticInfo();

            ChannelQuery query = new ChannelQuery { Context = context, Delay = ReadDelay, RetryDelay = RetryDelay, Type = "Transducer", ParameterName = "RESERVED_A", DirectoryIndex = 1200, ConnectionProperties = ConnectionProperties };
            
            // Only in a DTM application does the query carry the COMMUNICATIONREFERENCE connection
            // property; elsewhere that field of the query is left unset.
            if (CurrentApplicationType.ISDTM)
            {
              if(( ConnectionProperties != null) && (ConnectionProperties.Count > 0) && (ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE")))
              {
                  query.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
              }
            }
            
            // get the read Message. building the modbus ff message
            // message is framed based on requestframe.
            if (_ReadMessageBuilder == null)
            {
                Log.Debug("FFDataSource :: Read : fail to build read message");
                return statusCode;
            }
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame, Identity , this);
            if (_Channel == null)
            {
                return statusCode;
            }
            HiPerfTimer timerTimeOut = new HiPerfTimer();
            timerTimeOut.Start(FFConstants.TransactionTimeOut);
            AsyncQueryResult result = _Channel.ExecuteQuery(query) as AsyncQueryResult;

            // The calling thread blocks in this loop for up to the transaction timeout.
            while (result.IsCompleted == false && !timerTimeOut.IsExpired)
            {
                Thread.Sleep(10);
            }
            //We have to exit immediately here since, the query is locked in a while loop inside Query().
            if (timerTimeOut.IsExpired)
            {
                if ((result.Response == null) || (result.Response.Data == null))//Response = null;
                {

                    SetCommunicationStatus(1);
                    if ((result.Response == null) || (result.Response.Data == null))
                    {
                        statusCode.Message = "No Response from the device";
                        statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                        return statusCode;
                    }
                    statusCode = StatusCode.Bad;
                    statusCode.Message = "Timeout error occured";
                    result.IsCompleted = true;
                    return statusCode;

                }
            }

            // A completed query without data marks the communication as failed and returns Bad,
            // with only the fresh DiagnosticInfo created at the start as diagnostic.
            if ((result.Response == null) || (result.Response.Data == null))
            {

                SetCommunicationStatus(1);
                statusCode.Message = "No Response from the device";
                statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                return statusCode;
            }
                       
            // From here the reply's status is copied into the result, and the diagnostic comes
            // from the reply or, if it has none, is built from that status.
            statusCode.Code = result.Response.StatusCode.Code;
            if (result.Response.DiagnosticInfo != null)
            {
                diagnosticInfo = result.Response.DiagnosticInfo;
            }
            else
            {
                diagnosticInfo = new DiagnosticInfo(statusCode);
            }
            // Code 0 is the only case that can yield success. A reply of 3 bytes or fewer fails
            // without parsing, while a 4-byte reply is parsed; an error frame then turns the
            // result into 0x80000000 though the communication status is still set to 0, and a
            // parse exception gives 0x80000000 with the communication status unchanged. The other
            // listed codes set the communication status to 1 and return the code copied above; any
            // unlisted code is only logged and returned.
            switch (result.Response.StatusCode.Code)
            {
                case 0:
                    if (result.Response.Data == null)
                    {
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                        SetCommunicationStatus(1);
                        statusCode = new StatusCode(0x80000000);
                    }
                    //if data length <= 3
                    else if ((result.Response.Data != null) && (result.Response.Data.Length <= 3))
                    {
                        SetCommunicationStatus(1);
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + result.Response.Data.Length.ToString());
                        statusCode = new StatusCode(0x80000000);
                    }
                    else
                    {
                        //parse data received
                        try
                        {
                            resFrame = _MessageParser.Parse(result.Response.Data ) ;
                            statusCode = new StatusCode(0u);

                            // here if the framme is an error frame then we have to indicate in stausocde
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error("Invalid modbus over FF response");
                                statusCode = new StatusCode(0x80000000); 
                            }
                            SetCommunicationStatus(0);

                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException(String.Format("Exception while parsing Modbus frame data, for address {0}"
                                                            , reqFrame.Address), exception);
                            statusCode = new StatusCode(0x80000000);
                        }
                    }
                    break;

                case 0x80050000:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + result.Response.StatusCode);
                    break;

                case 0x800A0000:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + result.Response.StatusCode);
                    break;

                case 0x809D0000:
                    SetCommunicationStatus(1);
                    //FF Layer Should rescan in this case
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + result.Response.StatusCode);
                    break;

                case 9:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " Internal PeriPheral Communication error.. Error Code " + result.Response.StatusCode);
                    break;

                default:
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + result.Response.StatusCode);
                    break;
            }
            return statusCode;
        }

        /// <summary>
        /// Read Function
        /// </summary> 
        /// <param name="context"> OperationContext from which the functon is called</param>
        /// <param name="reqFrame"> ModbusOverFFFrame</param>
        /// <param name="resFrame"> ModbusOverFFFrame </param>
        /// <param name="diagnosticInfo"> DiagnosticInfo</param>
        /// <param name="ignoreSettingCommunicationStatus"> bool</param>
        /// <returns> StatusCode</returns>
        public StatusCode Read(OperationContext context, ModbusOverFFFrame reqFrame, out ModbusOverFFFrame resFrame, out DiagnosticInfo diagnosticInfo, bool ignoreSettingCommunicationStatus)
        {
            // Same exchange as the four-argument frame Read, except that when
            // ignoreSettingCommunicationStatus is true no failure path sets the communication
            // status to 1, and an error frame is only logged, so its status stays 0 and the caller
            // has to check resFrame.IsErrorFrame itself.
            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery query = new ChannelQuery { Context = context, Delay = ReadDelay, RetryDelay = RetryDelay, Type = "Transducer", ParameterName = "RESERVED_A", DirectoryIndex = 1200, ConnectionProperties = ConnectionProperties };
            if (CurrentApplicationType.ISDTM)
            {
                if ((ConnectionProperties != null) && (ConnectionProperties.Count > 0) && (ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE")))
                {
                    query.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
                }
            }
            if (_ReadMessageBuilder == null)
            {
                Log.Debug("FFDataSource :: Read : fail to build read message");
                return statusCode;
            }
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame, Identity, this);
            if (_Channel == null)
            {
                return statusCode;
            }
            HiPerfTimer timerTimeOut = new HiPerfTimer();
            timerTimeOut.Start(FFConstants.TransactionTimeOut);
            AsyncQueryResult result = _Channel.ExecuteQuery(query) as AsyncQueryResult;

            while (result.IsCompleted == false && !timerTimeOut.IsExpired)
            {
                Thread.Sleep(10);
            }
            //We have to exit immediately here since, the query is locked in a while loop inside Query().
            if (timerTimeOut.IsExpired)
            {
                if ((result.Response == null) || (result.Response.Data == null))//Response = null;
                {
                    if (ignoreSettingCommunicationStatus == false)
                    {
                        SetCommunicationStatus(1);
                    }
                    if ((result.Response == null) || (result.Response.Data == null))
                    {
                        statusCode.Message = "No Response from the device";
                        statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                        return statusCode;
                    }
                    statusCode = StatusCode.Bad;
                    statusCode.Message = "Timeout error occured";
                    result.IsCompleted = true;
                    return statusCode;

                }
            }
            if ((result.Response == null) || (result.Response.Data == null))
            {
                if (ignoreSettingCommunicationStatus == false)
                {
                    SetCommunicationStatus(1);
                }
                statusCode.Message = "No Response from the device";
                statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                return statusCode;
            }
            
            statusCode.Code = result.Response.StatusCode.Code;
            if (result.Response.DiagnosticInfo != null)
            {
                diagnosticInfo = result.Response.DiagnosticInfo;
            }
            else
            {
                diagnosticInfo = new DiagnosticInfo(statusCode);
            }
            switch (result.Response.StatusCode.Code)
            {
                case 0:
                    if (result.Response.Data == null)
                    {
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                        if (ignoreSettingCommunicationStatus == false)
                        {
                            SetCommunicationStatus(1);
                        }

                        statusCode = new StatusCode(0x80000000);
                    }
                    //if data length <= 3
                    else if ((result.Response.Data != null) && (result.Response.Data.Length <= 3))
                    {
                        if (ignoreSettingCommunicationStatus == false)
                        {
                            SetCommunicationStatus(1);
                        }
                        Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + result.Response.Data.Length.ToString());
                        statusCode = new StatusCode(0x80000000);
                    }
                    else
                    {
                        //parse data received
                        try
                        {
                            resFrame = _MessageParser.Parse(result.Response.Data);
                            statusCode = new StatusCode(0u);

                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error("Invalid modbus over FF response");
                            }

                            // This call does not look at the flag, so a parsed reply always resets
                            // the communication status to 0.
                            SetCommunicationStatus(0);
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException(String.Format("Exception while parsing Modbus frame data, for address {0}"
                                                           , reqFrame.Address), exception);
                            statusCode = new StatusCode(0x80000000);
                        }
                    }
                    break;

                case 0x80050000:
                    if (ignoreSettingCommunicationStatus == false)
                    {
                        SetCommunicationStatus(1);
                    }
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + result.Response.StatusCode);
                    break;

                case 0x800A0000:
                    if (ignoreSettingCommunicationStatus == false)
                    {
                        SetCommunicationStatus(1);
                    }
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + result.Response.StatusCode);
                    break;

                case 0x809D0000:
                    if (ignoreSettingCommunicationStatus == false)
                    {
                        SetCommunicationStatus(1);
                    }
                    //FF Layer Should rescan in this case
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + result.Response.StatusCode);
                    break;

                case 9:
                    if (ignoreSettingCommunicationStatus == false)
                    {
                        SetCommunicationStatus(1);
                    }
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " Internal PeriPheral Communication error.. Error Code " + result.Response.StatusCode);
                    break;

                default:
                    Log.Debug("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + result.Response.StatusCode);
                    break;
            }
            return statusCode;
        }

        /// <summary>
        /// Read Function
        /// </summary>
        /// <param name="context"> OperationContext from which the function is called</param>
        /// <param name="item">ModbusOverFFItem </param>
        /// <param name="result"> ModbusOverFFItemValueResult </param>
        /// <param name="diagnosticInfo"> DiagnosticInfo </param>
        /// <returns> Statuscode</returns>
        public StatusCode Read(OperationContext context, ModbusOverFFItem item, out ModbusOverFFItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Reads one item by reading every register of its read command: the item's name is
            // mapped to its command through GetDataItemDefinition, GetModbusRegisters asks that
            // command's handler for its registers, and the register-level Read fetches them all.
            // Only a register whose tag name equals item.Tag.Name gives the result its value. When
            // no command or register is found nothing is sent and the status stays Good with the
            // value the constructor gave; diagnosticInfo is always null on return.
            StatusCode statusCode = StatusCode.Good;
            result = new ModbusOverFFItemValueResult(item.Tag);
            diagnosticInfo = null;

            // which command has to be applied for the given item is being checked.
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item(item.Tag.Name));

            ItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection diagInfoCollection = null;

            Dictionary<String, ItemCollection> readCommandItemCollectionMap = GetReadCommandItemsMap(itemCollection);

            // the registers of the read commands found for the item are read.
            ModbusOverFFItemCollection modbusRegisters = GetModbusRegisters(readCommandItemCollectionMap);

            if (modbusRegisters != null && modbusRegisters.Count > 0)
            {
                statusCode = Read(context, modbusRegisters, out resultCollection, out diagInfoCollection);
            }
            if (resultCollection != null)
            {
                if (resultCollection.Contains(item.Tag.Name))
                {
                    if (resultCollection[item.Tag.Name] != null)
                    {
                        result.Value = resultCollection[item.Tag.Name].Value;
                    }
                }
            }
            result.StatusCode = statusCode.Code;

            return statusCode;

        }


        // Function to Execute the Task
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            // Starts a task named in the device configuration: the definition's Type is loaded and
            // instantiated with the task name and this data source as constructor arguments, the
            // object is kept in _Tasks and started, and its ID is returned in Data with status
            // Good. Each call creates and keeps a new task, even for a name that already has one;
            // tasks leave _Tasks only through CloseTask.
            DiagnosticInfo diag = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition def = FFDeviceConfiguration.GetTaskDefinition(taskName);
            // Bad is returned when the task is not configured or has no type, and also when the
            // created object is not a DPITask.
            if (def == null || String.IsNullOrEmpty(def.Type))
            {
                return diag;
            }
            DPITask task = Activator.CreateInstance(TypeLoader.LoadType(def.Type), new object[] { def.Name, this }) as DPITask;
            if (task != null)
            {
                _Tasks.Add(task);
                task.Start();
                diag.Data = task.ID;
                diag.StatusCode = StatusCode.Good;
            }
            return diag;
        }
        
        // this function will enable the export of DDItems while uploading the particular device.
        public override DiagnosticInfo ExecuteTask(String taskName, Boolean IsExtractDeviceInfo)
        {
            // Identical to the single-argument ExecuteTask apart from passing IsExtractDeviceInfo
            // to Start.
            DiagnosticInfo diag = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition def = FFDeviceConfiguration.GetTaskDefinition(taskName);
            if (def == null || String.IsNullOrEmpty(def.Type))
            {
                return diag;
            }
            DPITask task = Activator.CreateInstance(TypeLoader.LoadType(def.Type), new object[] { def.Name, this }) as DPITask;
            if (task != null)
            {
                _Tasks.Add(task);
                task.Start(IsExtractDeviceInfo);
                diag.Data = task.ID;
                diag.StatusCode = StatusCode.Good;
            }
            return diag;
        }

        // Function to Execute the Task
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            // Identical to the single-argument ExecuteTask apart from passing exportFile to Start;
            // an instance that is not a DPITask is dropped and Bad is returned.
            DiagnosticInfo diag = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition def = FFDeviceConfiguration.GetTaskDefinition(taskName);
            if (def == null || String.IsNullOrEmpty(def.Type))
            {
                return diag;
            }
            DPITask task = Activator.CreateInstance(TypeLoader.LoadType(def.Type), new object[] { def.Name, this }) as DPITask;
            if (task != null)
            {
                _Tasks.Add(task);
                task.Start(exportFile);
                diag.Data = task.ID;
                diag.StatusCode = StatusCode.Good;
            }
            return diag;
        }
        
        // Function to Get the data
        public override object GetData(String taskID)
        {    
            // An unknown or empty task ID yields null, the same value a task may return when it
            // has no data.
            DPITask task = GetTask(taskID);   
            if (task != null) return task.GetData();
            return null;
            
        }

        // Function to Get the specific set of data from the TaskID
        public override object GetData(String taskID, Int32 startingIndex, Int32 Length)
        {
            // Forwards the range to the task unchanged, so checking startingIndex and Length is up
            // to the task; an unknown ID yields null.
            DPITask task = GetTask(taskID);
            if (task != null) return task.GetData(startingIndex, Length);
            return null;
        }

        // Function to get the length of the data from Task

        public override Int32 GetDataLength(String taskID)
        {
            // An unknown ID reports a length of 0.
            DPITask task = GetTask(taskID);
            if (task != null) return task.GetDataLength();
            return 0;
            
        }

        // Function to get the Status of the Task
        public override SOLRELIOTaskStatus GetTaskStatus(String taskID)
        {
            // An unknown ID reports Inactive, so a closed task and one that never existed look the
            // same.
            DPITask task = GetTask(taskID);
            if (task != null) return task.GetTaskStatus();
            return SOLRELIOTaskStatus.Inactive;
        }

        // Function to get the file based on the TaskID.
        public override DPITask GetTask(String taskID)
        {
            // Linear search of _Tasks by ID; the first task with a matching ID wins, and an empty
            // ID or empty task list returns null.
            if (!String.IsNullOrEmpty(taskID) && _Tasks != null && _Tasks.Count > 0)
            {
                foreach (DPITask task in _Tasks)
                {
                    if (task.ID == taskID) return task;
                }
            }
            return null;
        }

        // To stop the task based on the TaskID
        public override Boolean StopTask(string taskID)
        {
            // Stopping keeps the task in _Tasks, so its data and status can still be queried;
            // false means either no such task or a false result from the task's Stop.
            DPITask task = GetTask(taskID);
            if (task != null)
            {
                return task.Stop();
            }
            return false;
        }

        // Function to close the task based on the TaskID
        public override Boolean CloseTask(string taskID)
        {
            // Stops the task, ignoring what Stop returns, and removes it from _Tasks; afterwards
            // GetTask no longer finds the ID.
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
        /// Writes items by grouping their names under write commands and writing each group through
        /// its FFCommand. Results start at status 0x80000000 and change only for items whose
        /// command is found and run. A failing command does not stop the other groups; the returned
        /// status is the last one StatusCode.IsError reports as an error, or Good. diagnosticInfo
        /// is always null on return, and _FFDeviceConfiguration must be set before the call.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfo = null;
            results = new ItemResultCollection();

            Dictionary<String, List<String>> _WriteCommandDictionary = new Dictionary<String, List<String>>();

            // every result is initialised as bad until its command has been written.
            foreach (ItemValue dataItem in itemsToWrite)
            {
                ItemResult resultItem = new ItemResult();
                resultItem.Name = dataItem.Name;
                resultItem.StatusCode = new StatusCode(0x80000000);
                results.Add(resultItem);
            }
            foreach (ItemValue dataItem in itemsToWrite)
            {
                String writeCommand = _FFDeviceConfiguration.GetWriteCommandName(dataItem.Name);
                if (String.IsNullOrEmpty(writeCommand))
                {
                    Log.Error(String.Format("FFDataSource::Write: Item {0} not available", dataItem.Name));
                    // A name without a write command keeps its initial result status and takes
                    // part in no group.
                    continue;
                }
                else if (_WriteCommandDictionary.ContainsKey(writeCommand))
                {
                    if (!_WriteCommandDictionary[writeCommand].Contains(dataItem.Name))
                    {
                        _WriteCommandDictionary[writeCommand].Add(dataItem.Name);
                    }
                }
                else
                {
                    List<String> items = new List<String>();
                    items.Add(dataItem.Name);
                    _WriteCommandDictionary.Add(writeCommand, items);
                }

            }
            foreach (String eachWriteCommand in _WriteCommandDictionary.Keys)
            {

                // A write command name the configuration cannot resolve is passed over without a
                // log entry, and its items keep their initial status.
                FFCommand pCommand = _FFDeviceConfiguration.GetCommandByName(eachWriteCommand);
                if (pCommand != null)
                {
                    ItemValueCollection eachItemValueCollection = new ItemValueCollection();

                    foreach (String tag in _WriteCommandDictionary[eachWriteCommand])
                    {
                        eachItemValueCollection.Add(itemsToWrite[tag]);
                    }

                    ItemResultCollection eachResultCollection = null;
                    DiagnosticInfoCollection diagInfoCollection = null;
                    // The command's per-item results and diagnostics are discarded; every item of
                    // the group receives the single status the command returns.
                    StatusCode statusCode1 = pCommand.Write(context, eachItemValueCollection, out eachResultCollection, out diagInfoCollection);

                    foreach (ItemValue dataItem in eachItemValueCollection)
                    {
                        results[dataItem.Name].StatusCode = statusCode1;

                        if (StatusCode.IsGood(statusCode1))
                        {
                            // A good write stores the written value in the parameter cache, as the
                            // item-level Read does with values it fetches.
                            SetCachedParameterData(dataItem.Name, dataItem.Value);
                        }
                    }

                    if (StatusCode.IsError(statusCode1)) statusCode = statusCode1;
                }

            }
            return statusCode;
        }

        /// <summary>
        /// Fills caller-supplied arrays by position in itemsToWrite instead of building
        /// collections; grouping and per-command writing match the other Write, and diagnosticInfos
        /// is never changed. Example: with three items and a results array of length 2, the third
        /// item gets no result slot, yet it is still grouped and written, though its cache entry is
        /// not updated because that step also needs a slot.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode statusCode = StatusCode.Good;

            Dictionary<String, List<String>> _WriteCommandDictionary = new Dictionary<String, List<String>>();

            foreach (ItemValue dataItem in itemsToWrite)
            {
                // IndexOf gives the position of the first matching entry, the same slot the later
                // status update looks up.
                int itemIndex = itemsToWrite.IndexOf(dataItem);
                if (itemIndex < results.Length)
                {
                    ItemResult resultItem = new ItemResult();
                    resultItem.Name = dataItem.Name;
                    resultItem.StatusCode = new StatusCode(0x80000000);
                    results[itemIndex] = resultItem;
                }
            }
            foreach (ItemValue dataItem in itemsToWrite)
            {
                String writeCommand = _FFDeviceConfiguration.GetWriteCommandName(dataItem.Name);
                if (String.IsNullOrEmpty(writeCommand))
                {
                    Log.Error(String.Format("FFDataSource::Write: Item {0} not available", dataItem.Name));
                    continue;
                }
                else if (_WriteCommandDictionary.ContainsKey(writeCommand))
                {
                    if (!_WriteCommandDictionary[writeCommand].Contains(dataItem.Name))
                    {
                        _WriteCommandDictionary[writeCommand].Add(dataItem.Name);
                    }
                }
                else
                {
                    List<String> items = new List<String>();
                    items.Add(dataItem.Name);
                    _WriteCommandDictionary.Add(writeCommand, items);
                }
            }
            foreach (String eachWriteCommand in _WriteCommandDictionary.Keys)
            {
                FFCommand pCommand = _FFDeviceConfiguration.GetCommandByName(eachWriteCommand);
                if (pCommand != null)
                {
                    ItemValueCollection eachItemValueCollection = new ItemValueCollection();

                    foreach (String tag in _WriteCommandDictionary[eachWriteCommand])
                    {
                        eachItemValueCollection.Add(itemsToWrite[tag]);
                    }

                    ItemResultCollection eachResultCollection = null;
                    DiagnosticInfoCollection diagInfoCollection = null;
                    StatusCode statusCode1 = pCommand.Write(context, eachItemValueCollection, out eachResultCollection, out diagInfoCollection);

                    foreach (ItemValue dataItem in eachItemValueCollection)
                    {
                        //FF and modbus will have different result collection and hence
                        //its important to map the results with the right items.
                        ItemValue dataItem1 = itemsToWrite[dataItem.Name];
                        int indx = itemsToWrite.IndexOf(dataItem1);
                        if(indx != -1 && indx < results.Length)
                        {
                            results[indx].StatusCode = statusCode1;
                            if (StatusCode.IsGood(statusCode1))
                            {
                                SetCachedParameterData(dataItem.Name, dataItem.Value);
                            }
                        }                        
                    }
                    if (StatusCode.IsError(statusCode1)) statusCode = statusCode1;
                }
            }
            return statusCode;

        }



         // This function loads the read commands with its items. 
        public Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            // Groups items by the ReadCommand of their data item definition, whereas Read asks the
            // configuration for a read command name. Items without a definition are skipped; an
            // exception for one item, such as a null ReadCommand used as key, is logged and only
            // that item skipped. Example: A and B defined under R and C under S give R: A, B and
            // S: C.
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = new Dictionary<string, ItemCollection>();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusOverFFCommandDefinition definition = _FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                    if (definition == null) continue;
                    ItemCollection commandItems = null;
                    readCommandItemCollectionMap.TryGetValue(definition.ReadCommand, out commandItems);
                    if (commandItems == null)
                    {
                        commandItems = new ItemCollection();
                        commandItems.Add(item);
                        readCommandItemCollectionMap.Add(definition.ReadCommand, commandItems);
                    }
                    else if (!commandItems.Contains(item))
                    {
                        commandItems.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error occured at GetReadItemCollectionMap + " + ex.Message, ex);
                }
            }
            return readCommandItemCollectionMap;
        }
       
        /// <summary>
        /// Collects, for each command in the map, the registers its registered read handler reports
        /// for those items, in order of first appearance. A register is added only when no earlier
        /// entry has an equal Tag by == and the collection does not already contain it, so
        /// registers shared by several commands are read once. Commands without a handler in
        /// _ReadCommandDictionary are logged and add nothing.
        /// </summary>
        public ModbusOverFFItemCollection GetModbusRegisters(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            ModbusOverFFItemCollection ffItemCollection = new ModbusOverFFItemCollection();
            foreach (KeyValuePair<string, ItemCollection> pair in readCommandItemCollectionMap)
            {
                IModbusOverFFReadCommand readCommand = GetReadCommand(pair.Key);
                if (readCommand != null)
                {
                    ModbusOverFFItemCollection ffParameters = readCommand.GetReadCommandParameters(pair.Value);
                    if (ffParameters != null)
                    {
                        foreach (ModbusOverFFItem readCommandParameter in ffParameters)
                        {
                            if (ffItemCollection.Find(p => p.Tag == readCommandParameter.Tag) == null && !ffItemCollection.Contains(readCommandParameter))
                            {
                                ffItemCollection.Add(readCommandParameter);
                            }
                        }
                    }
                }
                else
                {
                    Log.Debug(String.Format("FFDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ", pair.Key));
                }
            }
            return ffItemCollection;
        }

        /// <summary>
        /// Gathers the dependency parameters that items need read beforehand: each item with a read
        /// command joins a local command map, and then every command gathered so far is asked for
        /// that item's dependencies. Example: A on command X then B on command Y queries X for A,
        /// then X and Y for B. Contains keeps duplicates out, and a null dependency collection from
        /// any command ends the scan and returns what was gathered up to then.
        /// </summary>
        public ItemCollection GetPreReadCommands(ItemCollection itemsToRead, Source source)
        {
            Dictionary<string, List<String>> _ReadCommandDictionary = new Dictionary<String, List<String>>(); // list of items belongs to each read command
            ItemCollection preReadCollection = new ItemCollection();
            ItemCollection preReadCommandCollection = new ItemCollection();

            foreach (Item currentItem in itemsToRead)
            {
                if (currentItem != null)
                {
                    string readCommand = _FFDeviceConfiguration.GetReadCommandName(currentItem.Name);

                    if (!String.IsNullOrEmpty(readCommand))
                    {
                        if (_ReadCommandDictionary.ContainsKey(readCommand))//If same command is read previously
                        {
                            if (!_ReadCommandDictionary[readCommand].Contains(currentItem.Name))
                            {
                                _ReadCommandDictionary[readCommand].Add(currentItem.Name);
                            }
                        }
                        else//Create a new command
                        {
                            List<String> items = new List<String>();
                            items.Add(currentItem.Name);
                            _ReadCommandDictionary.Add(readCommand, items);
                        }

                        foreach (string eachReadCommand in _ReadCommandDictionary.Keys)
                        {
                            FFCommand pCommand = _FFDeviceConfiguration.GetCommandByName(eachReadCommand);
                            if (pCommand != null)
                            {
                                preReadCollection = pCommand.GetDependyParameterNameCollection(currentItem.Name);
                                if (preReadCollection == null || preReadCollection.Count < 0)
                                {
                                    return preReadCommandCollection;
                                }

                                foreach (Item it in preReadCollection)
                                {
                                    if (!preReadCommandCollection.Contains(it))
                                    {
                                        preReadCommandCollection.Add(it);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return preReadCommandCollection;
        }

        /// <summary>
        /// Returns null for a name with no registered handler; a null name makes the dictionary
        /// lookup throw.
        /// </summary>
        public IModbusOverFFReadCommand GetReadCommand(string name)
        {
            IModbusOverFFReadCommand readCommand = null;
            if (!_ReadCommandDictionary.ContainsKey(name))
            {
                return readCommand;
            }
            readCommand = _ReadCommandDictionary[name];
            return readCommand;
        }
        /// <summary>
        /// Registering under an existing name replaces the earlier handler.
        /// </summary>
        public void RegisterReadCommand(string name, IModbusOverFFReadCommand readCommand)
        {
            _ReadCommandDictionary[name] = readCommand;
        }

        /// <summary>
        /// Without a readCommandSection no handler is registered and nothing is logged, unlike the
        /// converter sections; each child of the section is cast to ElementTypeDefinition by the
        /// foreach.
        /// </summary>
        private void RegisterModbusReadHander()
        {
            Section pSection = _FFDeviceConfiguration.GetSection("readCommandSection");
            if (pSection != null)
            {
                foreach (ElementTypeDefinition typeDefinition in pSection.Children)
                {
                    RegisterReadHander(typeDefinition);
                }
            }
        }
        /// <summary>
        /// Creates the handler through a new container per definition: this data source is added
        /// under IFFDataSource before TargetType, so the resolved handler can be given it, and the
        /// result is stored under the definition's Name. A null definition is ignored, and a type
        /// that fails to resolve is logged and left unregistered, so later reads of that command
        /// find no handler.
        /// </summary>
        public void RegisterReadHander(ElementTypeDefinition readCommandDefinition)
        {
            if (readCommandDefinition == null) return;
            try
            {
                CompactContainer _InversionOfControl = new CompactContainer();
                _InversionOfControl.AddComponentInstance(ToString(), typeof(IFFDataSource), this);
                _InversionOfControl.AddComponent("type", readCommandDefinition.TargetType);
                IModbusOverFFReadCommand _Reader = _InversionOfControl.Resolve<IModbusOverFFReadCommand>("type");
                RegisterReadCommand(readCommandDefinition.Name, _Reader);
            }
            catch (Exception e)
            {
                Log.ErrorException("RegisterReadHandler for : " + readCommandDefinition.Name, e);
            }
        }

        /// <summary>
        /// Stores or replaces the converter under name.
        /// </summary>
        public void RegisterDeviceToHostConverter(string name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }
        /// <summary>
        /// Builds the converter the same way as RegisterReadHander and calls its Initialize before
        /// storing it, so a converter whose type cannot be resolved or whose Initialize throws is
        /// logged and never registered. There is no null check here, so a null definition also ends
        /// up in the catch and is only logged.
        /// </summary>
        public void RegisterDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer _InversionOfControl = new CompactContainer();
                _InversionOfControl.AddComponentInstance(ToString(), typeof(IFFDataSource), this);
                _InversionOfControl.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConvertor = _InversionOfControl.Resolve<IDeviceToHostConverter>("type");
                deviceToHostConvertor.Initialize();
                RegisterDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConvertor);
            }

            catch (Exception e)
            {
                Log.ErrorException("Exception captured at DeviceTo Host Converters", e);
            }
        }

        /// <summary>
        /// A missing deviceToHostConverterSection is logged at debug level and registers nothing.
        /// </summary>
        private void RegisterDeviceToHostConverter()
        {
            Section pSection = _FFDeviceConfiguration.GetSection("deviceToHostConverterSection");
            if (pSection == null)
            {
                Log.Debug("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition pType in pSection.Children)
            {
                RegisterDeviceToHostConverter(pType);
            }
        }
        /// <summary>
        /// Mirrors the device-to-host registration for hostToDeviceConverterSection.
        /// </summary>
        private void RegisterHostToDeviceConvertor()
        {
            Section pSection = _FFDeviceConfiguration.GetSection("hostToDeviceConverterSection");
            if (pSection == null)
            {
                Log.Debug("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition pType in pSection.Children)
            {
                RegisterHostToDeviceConvertor(pType);
            }
        }

        /// <summary>
        /// Same construction, Initialize call and error handling as the device-to-host definition
        /// overload.
        /// </summary>
        public void RegisterHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer _InversionOfControl = new CompactContainer();
                _InversionOfControl.AddComponentInstance(ToString(), typeof(IFFDataSource), this);
                _InversionOfControl.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConvertor = _InversionOfControl.Resolve<IHostToDeviceConverter>("type");
                hostToDeviceConvertor.Initialize();
                RegisterHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConvertor);
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception captured in HostToDeviceConvertor", e);
            }
        }

        /// <summary>
        /// Stores or replaces the converter under name.
        /// </summary>
        public void RegisterHostToDeviceConvertor(string name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// An unknown name logs an error and returns null, so callers have to handle a null
        /// converter; a null name makes TryGetValue throw.
        /// </summary>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter pConvertor;
            _HostToDeviceConvertorDictionay.TryGetValue(name, out pConvertor);
            if (pConvertor == null)
            {
                Log.Error("Host to Device Converter not found");
            }
            return pConvertor;
        }
        /// <summary>
        /// Same lookup as GetHostToDeviceConvertor, for device-to-host converters.
        /// </summary>
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter pConvertor;
            _DeviceToHostConvertorDictionay.TryGetValue(name, out pConvertor);
            if (pConvertor == null)
            {
                Log.Error("Device To Host Converter not found");
            }
            return pConvertor;
        }
        

        /// <summary>
        /// Sends one write frame and waits for the reply like the frame Read, but with the write
        /// delay and the write message builder, and marks the query as a write for the Modbus write
        /// function codes 5, 6, 15 and 16. On success the reply must echo the request's slave
        /// address and function code, or the status becomes 0x80000000. This path sets the
        /// communication status to 1 only when no reply data arrives and never sets it to 0.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusOverFFFrame reqFrame, out ModbusOverFFFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery query = new ChannelQuery { Context = context, Delay = WriteDelay, RetryDelay = RetryDelay, Type = "Transducer", ParameterName = "RESERVED_A", DirectoryIndex = 1200, ConnectionProperties = ConnectionProperties };

            if (CurrentApplicationType.ISDTM)
            {
                if ((ConnectionProperties != null) && (ConnectionProperties.Count > 0) && (ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE")))
                {
                    query.DTMCommunicaitonReference = ConnectionProperties["COMMUNICATIONREFERENCE"];
                }
            }

            if (reqFrame.FunctionCode == 5 || reqFrame.FunctionCode == 6 || reqFrame.FunctionCode == 15 || reqFrame.FunctionCode == 16)
            {
                query.IsWriteRequest = true;
            }

            AsyncQueryResult result = null;
            // Only ConfigurationException is handled for this block, whether from building the
            // message, running the query or waiting; it returns the exception's status and
            // diagnostic.
            try
            {
                query.Data = _WriteMessageBuilder.BuildMessage(reqFrame, Identity, this);
                HiPerfTimer timerTimeOut = new HiPerfTimer();
                timerTimeOut.Start(FFConstants.TransactionTimeOut);
                result = _Channel.ExecuteQuery(query) as AsyncQueryResult;
                while (result.IsCompleted == false && !timerTimeOut.IsExpired)
                {
                    Thread.Sleep(10);
                }
                if (timerTimeOut.IsExpired)
                {
                    if ((result.Response == null) || (result.Response.Data == null))
                    {

                        SetCommunicationStatus(1);
                        if ((result.Response == null) || (result.Response.Data == null))
                        {
                            statusCode.Message = "No Response from the device";
                            statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                            return statusCode;
                        }
                        statusCode = StatusCode.Bad;
                        statusCode.Message = "Timeout error occured";
                        result.IsCompleted = true;
                        return statusCode;
                    }
                }
                if ((result.Response == null) || (result.Response.Data == null))
                {

                    SetCommunicationStatus(1);
                    statusCode.Message = "No Response from the device";
                    statusCode = ((result.Response == null) || (result.Response.Data == null)) ? StatusCode.Bad : result.Response.StatusCode;
                    return statusCode;
                }
                


                // A reply without a status is treated as Good, and that value is written back into
                // the reply before its code is copied.
                if (result.Response.StatusCode == null)
                {
                    result.Response.StatusCode = StatusCode.Good;
                }

                statusCode.Code = result.Response.StatusCode.Code;
                diagnosticInfo = result.Response.DiagnosticInfo;

                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(statusCode.Code);
                }
            }
            catch (ConfigurationException e)
            {
                Log.Debug(e.ToString() + reqFrame.Address);
                diagnosticInfo = e.DiagnosticInfo;
                return (StatusCode)e.StatusCode;
            }
            // Code 0 with 3 bytes or fewer gives 0x809D0000 and a longer reply is parsed; the
            // other codes are only logged and returned as copied above.
            switch (result.Response.StatusCode.Code)
            {
                case 0:
                    if (result.Response.Data == null)
                    {
                        Log.Error("Device returned null data during write");
                        statusCode = new StatusCode(0x80000000);
                    }
                    else if ((result.Response.Data != null) && (result.Response.Data.Length <= 3))
                    {
                        Log.Error("Device returned insufficient data during write Response length : " + result.Response.Data.Length.ToString());
                        //This error has been swicthed here to suit stack errors too instead of lonely Modbus errors.
                        statusCode = new StatusCode(0x809D0000);
                    }
                    else
                    {

                        //parse the data received.
                        try
                        {
                            resFrame = _MessageParser.Parse(result.Response.Data);
                            statusCode = new StatusCode(0u);
                            
                            //Check for correct parse result .
                            if ((reqFrame.SlaveAddress != resFrame.SlaveAddress) ||
                                (reqFrame.FunctionCode != resFrame.FunctionCode))
                            {
                                Log.Error("Failed to get data from device.. Invalied response");
                                statusCode = new StatusCode(0x80000000);   
                            }
                            // An error frame whose slave address and function code match the
                            // request is only logged and leaves the status as set above.
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an modbus exception"+ reqFrame.Address);
                            }



                        }
                        catch (ConfigurationException e)
                        {
                            diagnosticInfo = e.DiagnosticInfo;
                            return (StatusCode)e.StatusCode;
                        }
                    }
                    break;

                case 0x80050000:
                    Log.Error("Failed to write data to device.. Error Code " + result.Response.StatusCode);
                    break;

                case 0x800A0000:
                    Log.Error("Failed to write data to device due to timeout.. Error Code " + result.Response.StatusCode);
                    break;

                case 0x809D0000:
                    Log.Error("Failed to write data to device due to insufficient data.. Error Code " + result.Response.StatusCode);
                    break;

                default:
                    Log.Error("Failed to write data to device.. Error Code " + result.Response.StatusCode);
                    break;
            }
            return statusCode;
        }
                      
        // this is used in PREREAD and POSTREAD mthods. ( MODBUS and FF).
        public override Dictionary<string, List<string>> GroupVariablesByCommand(ItemCollection itemCollection, CommandType cmdType)
        {
            // Groups item names by command name, taking the read command for CommandType.Read and
            // the write command for any other type. Example: A and B on command R and C on W give
            // R: A, B and W: C; a repeated name is listed once. A null collection or missing
            // configuration returns an empty map, and names without a command are logged as errors
            // and left out.
            Dictionary<string, List<string>> readCommandDictionary = new Dictionary<string, List<string>>(); // list of items belongs to each read command

            if(itemCollection == null)
            {
                return readCommandDictionary;
            }

            foreach(Item item in itemCollection)
            {
                if (_FFDeviceConfiguration == null)
                {
                    return readCommandDictionary;
                }

                string readCommand = cmdType.Equals(CommandType.Read) ? _FFDeviceConfiguration.GetReadCommandName(item.Name) : _FFDeviceConfiguration.GetWriteCommandName(item.Name);
                if (String.IsNullOrEmpty(readCommand))
                {
                    Log.Error(String.Format("FFDataSource::GroupItemsByCommand: Command is not available for the item {0}", item.Name));
                }
                else if (readCommandDictionary.ContainsKey(readCommand))//If same command is read previously
                {
                    if (!readCommandDictionary[readCommand].Contains(item.Name))
                    {
                        readCommandDictionary[readCommand].Add(item.Name);
                    }
                }
                else//Create a new command
                {
                    List<String> items = new List<String>();
                    items.Add(item.Name);
                    readCommandDictionary.Add(readCommand, items);
                }

            }
            return readCommandDictionary;
        }
        protected override void Dispose(bool isDisposable)
        {
            // Disposes the channel before the base class, so the base dispose runs after this
            // source's channel has been released.
            if (_Channel != null)
            {
                _Channel.Dispose();
            }
            base.Dispose(isDisposable);
        }

        #endregion

        #region Modbus-over-FF Write

        /// <summary>
        /// Writes the values of contiguous registers (or coils) in one Modbus-over-FF frame;
        /// every item gets the status of that write.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ModbusOverFFItemValueCollection itemCollection, out ModbusOverFFItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // All items go into one frame addressed to Identity.ModbusSlaveAddress, which must
            // convert to a 16-bit integer; each item then gets a result and a new DiagnosticInfo
            // carrying the frame's status code, and the frame-level diagnostic is dropped.
            resultCollection = new ModbusOverFFItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ModbusOverFFFrame responseFrame;
            DiagnosticInfo diagnosticInfo;
            ModbusOverFFFrame requestFrame = _WriteFrameBuilder.BuildFrame((int)Convert.ToInt16(Identity.ModbusSlaveAddress), itemCollection);
            StatusCode result = Write(context, requestFrame, out responseFrame, out diagnosticInfo);

            foreach (ModbusOverFFItemValue itemValue in itemCollection)
            {
                resultCollection.Add(new ModbusOverFFItemResult(itemValue.Tag, result.Code));
                diagnosticInfoCollection.Add(new DiagnosticInfo(result.Code));
            }

            return result;
        }

        /// <summary>
        /// Writes the value of one register item.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ModbusOverFFItemValue itemValue, out ModbusOverFFItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // Builds a frame for the single item at Identity.ModbusSlaveAddress and passes the
            // frame-level diagnostic straight to the caller, unlike the collection overload.
            ModbusOverFFFrame responseFrame;
            ModbusOverFFFrame requestFrame = _WriteFrameBuilder.BuildFrame((int)Convert.ToInt16(Identity.ModbusSlaveAddress), itemValue);
            StatusCode result = Write(context, requestFrame, out responseFrame, out diagnosticInfo);
            itemResult = new ModbusOverFFItemResult(itemValue.Tag, result.Code);
            return result;
        }

        /// <summary>
        /// The polled value of an FF item; this data source polls nothing, so it has none.
        /// </summary>
        public virtual FFParameter GetFFParameter(string name)
        {
            // Derived classes can override this; callers must expect null from this class.
            return null;
        }

        #endregion

        #region Explicit Methods

        /// <summary>
        /// The interface property forwards to the inherited Address, so both names read and write
        /// the same value.
        /// </summary>
        int IFFDataSource.Address
        {
            get
            {
                return this.Address;
            }
            set
            {
                this.Address = value;
            }
        }
        #endregion
    }
}
