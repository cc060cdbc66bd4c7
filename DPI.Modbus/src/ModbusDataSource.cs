/*
 * Connects a host's item reads and writes to a Modbus device over a channel. Initialize picks a
 * register-map configuration from the channel's version properties and loads it. It then fills
 * four name-keyed dictionaries with read commands, write commands and converters built from types
 * named in that configuration. A host read maps items to read commands, gathers their Modbus
 * items, reads them in frames of consecutive addresses, and lets each command turn the raw bytes
 * into values. Writes either go through the item's configured write command or reach frame-level
 * Write methods that send one frame and check the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.UI;
using InversionOfControl;


namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Besides the item read and write paths, the class starts, tracks, queries and closes tasks
    /// kept in the inherited _Tasks list, where each task is found again by its ID string.
    /// </summary>
    public class ModbusDataSource : DataSource, IModbusDataSource
    {
        /// <summary>
        /// Each message builder turns a frame into the bytes put on the channel. The read builder
        /// serves both Read(frame) overloads, and the write builder serves Write(frame) and
        /// WriteFC100. These three objects exist from construction, so unlike the frame builders
        /// they do not depend on Initialize, and Dispose sets them to null.
        /// </summary>
        private IModbusMessageBuilder _ReadMessageBuilder = new ModbusReadRequestMessageBuilder();
        private IModbusMessageBuilder _WriteMessageBuilder = new ModbusWriteRequestMessageBuilder();
        /// <summary>
        /// Turns the raw bytes of a channel reply into a frame. Read(frame) and Write(frame) use
        /// Parse and WriteFC100 uses ParseFC100, and each caller then compares the reply's fields
        /// with its own request frame.
        /// </summary>
        private IModbusMessageParser _MessageParser = new ModbusResponseMessageParser();

        /// <summary>
        /// Both frame builders stay null until Initialize gets past its channel check. Every
        /// item-level Read and Write goes through them to build frames, so calling those paths
        /// before a successful Initialize raises NullReferenceException.
        /// </summary>
        protected IModbusReadRequestFrameBuilder _ReadFrameBuilder;
        protected IModbusWriteRequestFrameBuilder _WriteFrameBuilder;
        /// <summary>
        /// May be set by the configuration constructor, but Initialize always replaces it with a
        /// new ModbusDeviceConfiguration before loading a file, so only the instance built there is
        /// used after Initialize.
        /// </summary>
        protected IModbusDeviceConfiguration _ModbusConfiguration;

        /// <summary>
        /// Every registry is keyed by the Name of its configuration element. Registration uses
        /// indexer assignment, so a later element with the same Name replaces the earlier one
        /// instead of raising an error. Dispose clears these and sets them to null.
        /// </summary>
        private Dictionary<String, IReadCommand> _ReadCommandDictionay = new Dictionary<string, IReadCommand>();
        private Dictionary<String, IWriteCommand> _WriteCommandDictionay = new Dictionary<string, IWriteCommand>();
        private Dictionary<String, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();
        private Dictionary<String, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        /// <summary>
        /// Starts at 1 and changes only when SetConnectionParameters receives a USER_LEVEL
        /// property.
        /// </summary>
        private byte _UserLevel = 1;

        /// <summary>
        /// Leaves connection properties, identity and configuration unset; Initialize reads
        /// ConnectionProperties and Identity, so they have to be supplied some other way before it
        /// runs.
        /// </summary>
        public ModbusDataSource()
        {
        }

        public ModbusDataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            // Rejects a null or empty property set before the identity is built from it.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            ConnectionProperties = connectionProperties;
            // The identity is built from the same connection properties, then its DeviceType is
            // fixed to PhysicalDevice for any device made through this constructor.
            Identity = new ModbusDeviceIdentity(connectionProperties);
            Identity.DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// Takes a ready configuration and identity instead of connection properties, so
        /// ConnectionProperties is not set here.
        /// </summary>
        public ModbusDataSource(IModbusDeviceConfiguration modbusDeviceConfiguration, DeviceIdentity deviceIdentifier)
        {
            Guard.ArgumentNotNull(modbusDeviceConfiguration, "modbusDeviceConfiguration");
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");

            Log.Info("Data Source created for " + deviceIdentifier);
            Identity = deviceIdentifier;
            // The as cast keeps the argument only when it is a ModbusDeviceConfiguration; any
            // other implementation of the interface is stored as null. Initialize replaces this
            // value in either case.
            _ModbusConfiguration = modbusDeviceConfiguration as ModbusDeviceConfiguration;
        }

        /// <summary>
        /// Returns the channel factory's diagnostic on success, a Bad diagnostic when any step
        /// throws, or DeviceRegisterMapReadingNotWorking when the register map cannot be read from
        /// the device. When the channel check fails, the factory's diagnostic is returned as it
        /// came, which can be null, and no builders or registries are set up.
        /// </summary>
        public override DiagnosticInfo Initialize()
        {
            DiagnosticInfo diagnosticInfo = null;
            // Creating the configuration here, before the try, means it exists even when channel
            // setup fails, so the ModbusConfiguration property never returns null after Initialize
            // has run.
            _ModbusConfiguration = new ModbusDeviceConfiguration();

            try
            {
                // The factory reports its result through diagnosticInfo; both a channel and a Good
                // status are needed below before this source claims the channel.
                _Channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnosticInfo);

                if (_Channel != null && diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    // Claims the channel for this data source before anything below sends a
                    // message, including the register-map read done through RTSModbusMemoryClone.
                    _Channel.RequestChannel(this);

                    // For the three listed SOFTWAREVERSIONID values, the file name is renamed
                    // after the version ID. Example: a path ending in ModbusV0.xml with ID 354
                    // ends in ModbusV354.xml. This branch and the one for 32771 test different
                    // IDs, so at most one of them changes the path.
                    if (_Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID") &&
                        (_Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("354") ||
                         _Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("352") ||
                         _Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals("361")))
                    {
                        // The search ignores case, so a path ending in modbusv0.xml is also found;
                        // everything from the match to the end of the string is treated as the
                        // file name.
                        int indexStart = ConfigurationPath.IndexOf("ModbusV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                        if (indexStart != -1)
                        {
                            string substr = ConfigurationPath.Substring(indexStart);
                            ConfigurationPath = ConfigurationPath.Remove(indexStart, substr.Length);
                            // Only the cut-off tail is edited, so a "0." earlier in the directory
                            // part of the path is left as it is. Replace acts on every "0." in the
                            // tail, and in ModbusV0.xml there is one.
                            ConfigurationPath += substr.Replace("0.", _Channel.ConnectionProperties["SOFTWAREVERSIONID"].ToString() + ".");
                        }
                    }
                    // For software version 32771, the register map is chosen from the
                    // parameter-set version. The version string must parse as System.Version,
                    // otherwise the constructor throws and Initialize returns Bad through the
                    // outer catch. A version with only two parts, such as 1.19, is read as 1.0.19.
                    if (_Channel.ConnectionProperties.ContainsKey("SOFTWAREVERSIONID") && _Channel.ConnectionProperties["SOFTWAREVERSIONID"].Equals((32771).ToString()))
                        if (_Channel.ConnectionProperties.ContainsKey("PARAMETERSETVERSION"))
                        {
                            // The same case-insensitive search guards the rename below, which is
                            // skipped when PARAMETERSETVERSION is empty or the path does not
                            // contain ModbusV0.xml.
                            int indexStart = ConfigurationPath.IndexOf("ModbusV0.xml", 0, StringComparison.CurrentCultureIgnoreCase);
                            string paramsetversion = _Channel.ConnectionProperties.GetValueAsString("PARAMETERSETVERSION");

                            if (!string.IsNullOrEmpty(paramsetversion) && indexStart != -1)
                            {
                                System.Version param = new System.Version(paramsetversion);
                                // After this rewrite, Build holds the number typed after the dot.
                                // For example, 2.20 becomes 2.0.20 and picks ModbusV2_2.xml, 1.18
                                // becomes 1.0.18 and picks ModbusV2_3.xml, and 4.1 becomes 4.0.1
                                // and picks ModbusV2_5.xml. A three-part version keeps its own
                                // Build, so 2.5.21 picks ModbusV2_2.xml and its minor part is
                                // ignored.
                                if (param.Build < 0)
                                    param = new System.Version(param.Major, 0, param.Minor);
                                // The order of these checks matters, because every major 1, 2 or 3
                                // version is taken by the first two branches. Major 4 with Build 0
                                // maps to V2_4, and major 4 with Build above 0 maps to V2_5. Any
                                // other major version leaves ConfigurationPath unchanged.
                                if (param.Major == 1 && param.Build < 19 || param.Major == 2 && param.Build < 20 || param.Major == 3)
                                {
                                    //If RTS has paramsetversion below 1.19 or 2.20, or 3.x
                                    ConfigurationPath = ConfigurationPath.Replace("ModbusV0.xml", "ModbusV2_3.xml");
                                }
                                else if (param.Major == 1 && param.Build >= 19 || param.Major == 2 && param.Build >= 20)
                                {
                                    //If RTS has paramsetversion of 1.19 or 2.20 and above
                                    ConfigurationPath = ConfigurationPath.Replace("ModbusV0.xml", "ModbusV2_2.xml");
                                }
                                else if (param.Major == 4 && param.Build == 0)
                                {
                                    //If RTS has paramsetversion of 4.0 
                                    ConfigurationPath = ConfigurationPath.Replace("ModbusV0.xml", "ModbusV2_4.xml");
                                }
                                else if (param.Major == 4 && param.Build > 0)
                                {
                                    //If RTS has paramsetversion greater than 4.0 

                                    ConfigurationPath = ConfigurationPath.Replace("ModbusV0.xml", "ModbusV2_5.xml");
                                }
                            }
                        }

                    // If loading fails, the register-map steps are skipped, but the logging,
                    // configuration Initialize and handler registration below still run against
                    // the unloaded configuration.
                    if (_ModbusConfiguration.Load(ConfigurationPath))
                    {
                        // The device definition is looked up by this source's identity; without
                        // one, or without a mapping ConfigurationPath, no register-map file is
                        // read or edited.
                        DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(Identity);


                        if (deviceDefinition != null && deviceDefinition.DeviceRegistryMappingDefinition != null && ConnectionProperties != null &&
                            !string.IsNullOrEmpty(deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath))
                        {

                            // The base file name comes from the device definition; only an RTS
                            // device using Modbus prefixes it with the port and tag below.
                            string RegisterMapingFileName = deviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingFileName;

                            //check for RTS Protocol Device
                            if (Identity.DeviceModel.Equals("RTS") && Identity.ProtocolType.Equals("Modbus") && ConnectionProperties.ContainsKey("PORT") && ConnectionProperties.ContainsKey("DEVICETAG"))
                            {
                                // The prefix gives each port and device tag its own map file. For
                                // example, PORT COM3, DEVICETAG A1 and map.xml give
                                // COM3_A1_map.xml.
                                RegisterMapingFileName = ConnectionProperties["PORT"] + "_" + ConnectionProperties["DEVICETAG"] + "_" + RegisterMapingFileName;
                            }

                            // The file path joins the assembly directory, the mapping
                            // ConfigurationPath and the file name with no separators added, so the
                            // mapping path has to begin and end with a directory separator for the
                            // file check to find the file.
                            if (ConnectionProperties.ContainsKey("PORT"))
                            {
                                //Check whether the register map file exists or not
                                if (!System.IO.File.Exists(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath + RegisterMapingFileName))
                                {
                                    //if doesnt exist:
                                    RTSModbusMemoryClone rtsModbusMemoryClone = new RTSModbusMemoryClone();
                                    // When no map file exists yet, the clone reads the register
                                    // map from the device over this data source's channel and
                                    // writes the XML. It runs before the frame builders and
                                    // handler registries below have been created.
                                    bool success = rtsModbusMemoryClone.ReadAndUpdateXML(this, ConnectionProperties);

                                    // A failed read ends Initialize early with
                                    // DeviceRegisterMapReadingNotWorking, and the frame builders
                                    // and registries stay unset.
                                    if (!success)
                                    {
                                        diagnosticInfo = new DiagnosticInfo();
                                        diagnosticInfo.StatusCode = StatusCode.DeviceRegisterMapReadingNotWorking;
                                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("Failed To Read Register Map."));
                                        return diagnosticInfo;

                                    }
                                    else
                                    {
                                        //If the read is success, modify the attribute values.

                                        ModifyRTSModbusXML modbusxml = new ModifyRTSModbusXML(_ModbusConfiguration, deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath, RegisterMapingFileName, deviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingSchemaFileName);
                                        // The map file now exists, so the attribute values in the
                                        // loaded configuration are updated from it, the same as
                                        // the branch used for an existing file.
                                        modbusxml.ModifyAttributes();
                                    }

                                }
                                else
                                {
                                    //Read the existing XML and update the attribute values for the existing file.
                                    ModifyRTSModbusXML modbusxml = new ModifyRTSModbusXML(_ModbusConfiguration, deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath, RegisterMapingFileName, deviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingSchemaFileName);
                                    // An existing map file is used directly, so the device
                                    // register map is not read again on later initializations for
                                    // the same port and tag.
                                    modbusxml.ModifyAttributes();
                                }
                            }

                        }
                    }

                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Loading Modbus Configuration " + ConfigurationPath);
                    // The configuration is initialized only after any attribute edits made from
                    // the register map, so those edits are part of what it sets up.
                    _ModbusConfiguration.Initialize();
                    // Both frame builders get this data source, and they read its Address when
                    // building frames for the item-level Read and Write paths.
                    _ReadFrameBuilder = new ModbusReadRequestFrameBuilder(this);
                    _WriteFrameBuilder = new ModbusWriteRequestFrameBuilder(this);
                    // Registration order is read commands, write commands, device-to-host
                    // converters, then host-to-device converters. A missing section only logs and
                    // leaves that registry empty, while a type that cannot be created throws,
                    // which the catch below turns into a Bad result.
                    RegisterReadHander();
                    RegisterWriteHander();
                    RegisterDeviceToHostConverter();
                    RegisterHostToDeviceConvertor();
                    // Runs after the registries are filled; any exception it throws ends up in the
                    // catch below like the other steps.
                    LoadFDAConfiguration();
                }
            }
            catch (Exception ex)
            {
                // Any exception from channel setup, version parsing, configuration loading or
                // registration ends here; the message is logged with its thread and method, and a
                // Bad diagnostic is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                diagnosticInfo = new DiagnosticInfo();
                diagnosticInfo.StatusCode = StatusCode.Bad;

                return diagnosticInfo;
            }

            // On the normal path this is still the diagnostic that came from the channel factory.
            return diagnosticInfo;
        }

        /// <summary>
        /// Writes into the same read-command dictionary as RegisterReadCommand, so a command stored
        /// here can be fetched by GetReadCommand.
        /// </summary>
        public void ObjectReadCommand(String name, IReadCommand readCommand)
        {
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// Resolves the configured TargetType through a container that holds only this source and
        /// that type, so the new command can receive this data source as its IModbusDataSource
        /// dependency.
        /// </summary>
        public void ObjectReadHandler(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                InversionOfControl.CompactContainer compactContainer = new InversionOfControl.CompactContainer();

                // The instance is registered under this.ToString(), while the target type always
                // uses the key "type", which is the key Resolve asks for.
                compactContainer.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                compactContainer.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand readCommand = compactContainer.Resolve<IReadCommand>("type");
                ObjectReadCommand(readCommandDefinition.Name, readCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("ObjectReadHandler ", ex);
                // The original exception is logged first, and the new exception carries only the
                // element name, not the original as inner exception.
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);

            }
        }

        /// <summary>
        /// Walks every child of readCommandSection in order; each child has to be an
        /// ElementTypeDefinition, because the foreach casts it to that type.
        /// </summary>
        private void ObjectReadHandler()
        {
            Section section = _ModbusConfiguration.GetSection("readCommandSection");

            if (section == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                ObjectReadHandler(elementDefinition);
            }
        }

        /// <summary>
        /// Writes into the same write-command dictionary used by RegisterWriteCommand and
        /// GetWriteCommand.
        /// </summary>
        public void ObjectWriteCommand(String name, IWriteCommand writeCommand)
        {
            _WriteCommandDictionay[name] = writeCommand;
        }

        /// <summary>
        /// Builds the write command the same way as the read path: a fresh container holds this
        /// source and the configured type, and the resolved command is stored under the element
        /// Name.
        /// </summary>
        public void ObjectWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand writeHandler = tmpCC.Resolve<IWriteCommand>("type");
                ObjectWriteCommand(writeCommandDefinition.Name, writeHandler);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in ObjectWriteHander", ex);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);
            }
        }

        /// <summary>
        /// A missing writeCommandSection is logged and leaves the write registry as it was; it is
        /// not an error for the caller.
        /// </summary>
        private void ObjectWriteHander()
        {
            Section section = _ModbusConfiguration.GetSection("writeCommandSection");

            if (section == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                ObjectWriteHander(elementDefinition);
            }
        }

        /// <summary>
        /// Shares its dictionary with RegisterHostToDeviceConvertor and GetHostToDeviceConvertor.
        /// </summary>
        public void ObjectHostToDeviceConvertor(String name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// Unlike commands, a converter gets Initialize called before it is stored, so a converter
        /// whose Initialize throws is never registered and the wrapped exception names the element.
        /// </summary>
        public void ObjectHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConvertor = tmpCC.Resolve<IHostToDeviceConverter>("type");
                hostToDeviceConvertor.Initialize();
                ObjectHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConvertor);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in HostToDeviceConvertor", ex);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);
            }
        }

        /// <summary>
        /// Adds one converter for each child of hostToDeviceConverterSection; the first child that
        /// fails stops the loop, so later children are not registered.
        /// </summary>
        private void ObjectHostToDeviceConvertor()
        {
            Section section = _ModbusConfiguration.GetSection("hostToDeviceConverterSection");

            if (section == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                ObjectHostToDeviceConvertor(elementDefinition);
            }
        }

        public void ObjectDeviceToHostConverter(String name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// Resolved converters are initialized, then stored under the element Name, where
        /// GetRegisterValue and read commands can look them up by data type name.
        /// </summary>
        public void ObjectDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConvertor = tmpCC.Resolve<IDeviceToHostConverter>("type");
                deviceToHostConvertor.Initialize();
                ObjectDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConvertor);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured at DeviceTo Host Converters", ex);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);
            }

        }

        /// <summary>
        /// Walks deviceToHostConverterSection the same way as the other section loops, and stops at
        /// the first element that throws.
        /// </summary>
        private void ObjectDeviceToHostConverter()
        {
            Section section = _ModbusConfiguration.GetSection("deviceToHostConverterSection");

            if (section == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                ObjectDeviceToHostConverter(elementDefinition);
            }
        }

        /// <summary>
        /// Looks the converter up by its configured Name; a name that is registered with a null
        /// value raises ConfigurationException with BadConfigurationError.
        /// </summary>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter hostToDeviceConvertor = _HostToDeviceConvertorDictionay[name];

            if (hostToDeviceConvertor == null)
            {
                throw new ConfigurationException((uint)StatusCode.BadConfigurationError, name + " Host to Device Converter not found");
            }

            return hostToDeviceConvertor;

        }

        /// <summary>
        /// Used by GetRegisterValue with a data type name, which therefore has to match the Name of
        /// a configured device-to-host converter.
        /// </summary>
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter deviceToHostConvertor = _DeviceToHostConvertorDictionay[name];

            if (deviceToHostConvertor == null)
            {
                throw new ConfigurationException((uint)StatusCode.BadConfigurationError, name + " Device To Host Converter not found");
            }

            return deviceToHostConvertor;

        }

        /// <summary>
        /// GetModbusItemsFromReadCommands and the host Read both look up commands here by the
        /// ReadCommand name from an item's definition.
        /// </summary>
        public IReadCommand GetReadCommand(String name)
        {
            IReadCommand readCommand = _ReadCommandDictionay[name];

            if (readCommand == null)
            {
                throw new ConfigurationException((uint)StatusCode.BadConfigurationError, name + " Read handler not found");
            }

            return readCommand;
        }

        /// <summary>
        /// An item without a data item definition or a registered write command raises a
        /// ConfigurationException. An unknown item name gives a null definition here.
        /// </summary>
        protected IWriteCommand GetWriteCommandForItem(string itemName)
        {
            ModbusCommandDefinition itemDefinition = _ModbusConfiguration.GetDataItemDefinition(itemName);
            if (itemDefinition == null || itemDefinition.WriteCommand == null || !_WriteCommandDictionay.ContainsKey(itemDefinition.WriteCommand))
            {
                throw new ConfigurationException((uint)StatusCode.BadConfigurationError, itemName + " Write handler not found");
            }
            // After the ContainsKey check, the lookup goes through GetWriteCommand, which still
            // raises ConfigurationException if the name was registered with a null command.
            return GetWriteCommand(itemDefinition.WriteCommand);
        }

        public IWriteCommand GetWriteCommand(String name)
        {
            IWriteCommand writeCommand = _WriteCommandDictionay[name];

            if (writeCommand == null)
            {
                throw new ConfigurationException((uint)StatusCode.BadConfigurationError, name + " Write handler not found");
            }

            return writeCommand;
        }

        /// <summary>
        /// Wraps the item in a one-element collection and returns the first result and diagnostic.
        /// The collection Read adds a new DiagnosticInfo for each item and does not copy frame
        /// diagnostics into it, so the returned diagnostic is that fresh object.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode ret_value = new StatusCode(FDAStatusCodes.Bad);

            result = null;
            diagnosticInfo = null;
            ModbusItemCollection itemCollection = new ModbusItemCollection();
            DiagnosticInfoCollection diagnosticInfos = null;
            ModbusItemValueResultCollection resultCollection = null;
            itemCollection.Add(item);

            ret_value = Read(context, itemCollection, out resultCollection, out diagnosticInfos);
            diagnosticInfo = diagnosticInfos[0];
            result = resultCollection[0];
            return ret_value;
        }

        /// <summary>
        /// Returns the status of the last frame read, or Bad for an empty collection; a failed
        /// group earlier on shows only as null values. Each result is created up front with the
        /// item's tag, so every input item has a result, and items whose bytes are not filled keep
        /// a null Value.
        /// </summary>
        public virtual StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            StatusCode returnValue = StatusCode.Bad;
            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusItemValueResultCollection();

            //Modbus abstracts the physical nature of the storage and views it in a logical sense. 
            //Registers are addresses to where the device looks for data that is living in the device. 
            //They are wired to different physical locations within the device, such as coils, digital inputs, analog inputs, etc. 
            //These physical locations may be scattered anywhere throughout the device. For example, a register could be wired to a physical location such as a coil or a digital input, 
            //or a number of other places. But the Modbus master sees them as addresses in the device for data that is available to read or write.

            //The two most common communication mode of Modbus protocol, ModbusRTU and Modbus ASCII, do not specify the underlying data types carried in Modbus frames, 

            //They only checksum the raw byte streams.

            //Hence care to be taken while decoding 
            //Hence convert Bit to byte
            Dictionary<LocationType, List<ModbusItem>> locationBasedDictionary = new Dictionary<LocationType, List<ModbusItem>>();
            // Results and diagnostics are added in input order before grouping, so later lookups
            // by tag name still find each item even after the sort changes the order.
            foreach (ModbusItem modbusItem in itemCollection)
            {
                resultCollection.Add(new ModbusItemValueResult(modbusItem.Tag));
                infoCollection.Add(new DiagnosticInfo());
                try
                {
                    //Separate Modbus items based on location of it's source
                    if (!locationBasedDictionary.ContainsKey(modbusItem.Tag.LocationType))
                    {
                        locationBasedDictionary.Add(modbusItem.Tag.LocationType, new List<ModbusItem>());
                    }

                    locationBasedDictionary[modbusItem.Tag.LocationType].Add(modbusItem);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary", ex);
                }
            }
            // Each location type is read on its own, because one Modbus request addresses only one
            // kind of location.
            foreach (KeyValuePair<LocationType, List<ModbusItem>> groupByLocation in locationBasedDictionary)
            {
                

                List<ModbusItemCollection> listCollection = new List<ModbusItemCollection>();
                ModbusItemCollection collection = null;
                // The start value only has to differ from the first address, so that the first
                // item after sorting opens a new group.
                int tempId = -123;//will have some garbage value
                foreach (ModbusItem item in groupByLocation.Value.OrderBy(item => item.Tag.Address).ToList())
                {
                    // An item joins the current group only when its address is exactly the next
                    // address expected after the previous item. A gap, or a repeat of the same
                    // address, starts a new group and therefore a separate request.
                    if (tempId != item.Tag.Address)
                    {
                        collection = new ModbusItemCollection();
                        listCollection.Add(collection);
                    }
                    collection.Add(item);
                    if (groupByLocation.Key == default(LocationType) || groupByLocation.Key == LocationType.InputBit)
                    {
                        // Bit locations advance one address per item. Example: bits at 7, 8 and 9
                        // form one group, and a bit at 11 starts another.
                        tempId = item.Tag.Address + 1;
                    }
                    else
                    {
                        // Tag.Length counts bytes and each register holds two, so a 4-byte item at
                        // 100 expects the next item at 102. Integer division makes a 3-byte item
                        // advance by only one register.
                        tempId = item.Tag.Address + item.Tag.Length / 2;
                    }
                }
                foreach (var listItemByCollection in listCollection)
                {
                    DiagnosticInfo diagnosticInfo = null;
                    ModbusFrame responseFrame = null;
                    ModbusFrame requestFrame = null;
                    try
                    {
                        // The frame builder receives the whole contiguous group. The decoding
                        // below assumes the reply lists values in the same sorted order, with no
                        // gaps.
                        requestFrame = _ReadFrameBuilder.BuildFrame(this.Address, listItemByCollection);
                        // Only ConfigurationException is caught for each group; any other
                        // exception from building, reading or decoding leaves this Read and skips
                        // the groups after it.
                        returnValue = Read(context, requestFrame, out responseFrame, out diagnosticInfo);

                        if (StatusCode.IsGood(returnValue) && responseFrame != null && responseFrame.Data != null)
                        {
                            //Get index of a response byte belonging to an ModbusItem 
                            int responsefFrameDataIndex = 0;
                            // Counts the bits taken so far in this group; it is only used for bit
                            // locations.
                            int index = 0;
                            foreach (ModbusItem item in listItemByCollection)
                            {
                                MemoryStream data = null;
                                if (groupByLocation.Key == default(LocationType) || groupByLocation.Key == LocationType.InputBit)
                                {
                                    // Bits are packed eight to a byte with the lowest bit first.
                                    // Example: the item at index 10 reads Data[1] with mask 1 <<
                                    // 2, which is 4, and gives 1 when that bit is set and 0
                                    // otherwise.
                                    responsefFrameDataIndex = index / 8;
                                    Byte fileByte = 1;
                                    fileByte <<= index % 8;
                                    Byte fileResult = 0;
                                    if ((responseFrame.Data[responsefFrameDataIndex] & fileByte) == fileByte)
                                    {
                                        fileResult = 1;
                                    }

                                    data = new MemoryStream();
                                    data.WriteByte(fileResult);
                                    data.Position = 0;
                                    index += 1;
                                }
                                else
                                {
                                    try
                                    {
                                    // Takes Tag.Length bytes from the running offset, then moves
                                    // the offset past them. If the reply is too short, the
                                    // constructor throws, the error is logged, data stays null,
                                    // and the offset is not advanced for the items that follow.
                                    data = new MemoryStream(responseFrame.Data, responsefFrameDataIndex, item.Tag.Length);
                                    responsefFrameDataIndex += item.Tag.Length;
                                    }
                                    catch(Exception ex)
                                    {
                                        Log.ErrorException("Item Tag : "+item.Tag.ToString(), ex);
                                    }
                                }

                                // The result is found by the tag's name, so two input items with
                                // the same tag name both write into the first matching result.
                                resultCollection[(resultCollection.IndexOf(item.Tag.Name))].Value = (data == null) ? null : data.ToArray();
                            }
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);
                    }
                }
            }
                return returnValue;
        }

        /// <summary>
        /// Sends one read frame and waits for the reply. The status is Bad when there is no
        /// channel, or when the channel returns no StatusCode; otherwise it starts as the channel's
        /// code and the Good case may lower it to Bad. resFrame is set only when a Good reply
        /// parses.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnValue = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            IChannelQuery query = new ChannelQuery();
            query.Context = context;
            query.Delay = ReadDelay;
            query.RetryDelay = RetryDelay;
            diagnosticInfo = new DiagnosticInfo();

            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame);

            // The message is built before this check, so a frame the builder cannot encode throws
            // even when there is no channel.
            if (_Channel == null)
                return returnValue;
            IChannelResponse response = _Channel.ExecuteQuerySync(query);

            if (response.StatusCode != null)
            {
                // The channel's code is copied onto the status first, so every case except Good
                // returns the channel's own failure code unchanged.
                returnValue.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo; ;
                if (response.DiagnosticInfo == null)
                {
                    // When the channel gives no diagnostic, one is built from the status code so
                    // that callers never receive null from a reply that had a status.
                    diagnosticInfo = new DiagnosticInfo(returnValue);
                }
                switch (response.StatusCode.Code)
                {
                    case FDAStatusCodes.Good:
                        {
                            if (response.Data == null)
                            {
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                                SetCommunicationStatus(1);
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                                break;
                            }

                            // A reply of three bytes or fewer is marked Bad without parsing it,
                            // and communication status is set to 1.
                            if (response.Data != null && response.Data.Length <= 3)
                            {
                                SetCommunicationStatus(1);
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + response.Data.Length);
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                                break;
                            }

                            try
                            {
                                resFrame = _MessageParser.Parse(response.Data);
                                returnValue = new StatusCode(0u);
                                // A slave address or function code that differs from the request
                                // sets Bad but does not throw, so communication status is still
                                // set to 0 below. Only an error frame jumps to the catch.
                                if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                                {
                                    Log.Error("Failed to get data from device.. Invalid response");
                                    returnValue = new StatusCode(FDAStatusCodes.Bad);
                                }
                                if (resFrame.IsErrorFrame)
                                {
                                    // Thrown only to reach the catch below, which turns the
                                    // device's exception reply into Bad; the Modbus error code
                                    // appears only in the log.
                                    throw new ModbusException(resFrame.ErrorCode);
                                }
                                SetCommunicationStatus(0);
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorException(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), ex);
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                            }
                            break;
                        }
                    // A communication error, timeout or the 0x809D0000 code sets communication
                    // status 1; any other channel code only logs and leaves communication status
                    // unchanged.
                    case FDAStatusCodes.BadCommunicationError:
                        {
                            SetCommunicationStatus(1);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + response.StatusCode);
                            break;
                        }
                    case FDAStatusCodes.BadTimeout:
                        {
                            SetCommunicationStatus(1);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + response.StatusCode);
                            break;
                        }
                    case 0x809D0000u:
                        {
                            SetCommunicationStatus(1);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + response.StatusCode);
                            break;
                        }
                    default:
                        {
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + response.StatusCode);
                            break;
                        }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Works like the read above, but skips every SetCommunicationStatus(1) when
        /// ignoreSettingCommunicationStatus is true and logs failures at debug level. A successful
        /// parse still sets communication status 0.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusFrame reqFrame, bool ignoreSettingCommunicationStatus, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnValue = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            IChannelQuery query = new ChannelQuery();
            query.Context = context;
            query.Delay = ReadDelay;
            query.RetryDelay = RetryDelay;
            diagnosticInfo = new DiagnosticInfo();

            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame);

            if (_Channel == null)
                return returnValue;
            IChannelResponse response = _Channel.ExecuteQuerySync(query);

            if (response.StatusCode != null)
            {
                returnValue.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo; ;
                if (response.DiagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(returnValue);
                }
                // Each reply that has a status adds a fixed 30 ms pause before it is decoded, so
                // reads made through this overload take at least that long.
                Thread.Sleep(30);
                switch (response.StatusCode.Code)
                {
                    case FDAStatusCodes.Good:
                        {
                            if (response.Data == null)
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                                if (!ignoreSettingCommunicationStatus)
                                {
                                    SetCommunicationStatus(1);
                                }
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                                break;
                            }

                            if (response.Data != null && response.Data.Length <= 3)
                            {
                                if (!ignoreSettingCommunicationStatus)
                                {
                                    SetCommunicationStatus(1);
                                }
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + response.Data.Length);
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                                break;
                            }

                            try
                            {
                                resFrame = _MessageParser.Parse(response.Data);
                                returnValue = new StatusCode(0u);
                                // The reply check is the same as in the other read: a mismatched
                                // slave or function code logs an error and sets Bad, while only an
                                // error frame reaches the catch.
                                if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                                {
                                    Log.Error("Failed to get data from device.. Invalid response");
                                    returnValue = new StatusCode(FDAStatusCodes.Bad);
                                }
                                if (resFrame.IsErrorFrame)
                                {
                                    throw new ModbusException(resFrame.ErrorCode);
                                }

                                SetCommunicationStatus(0);
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), ex);
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                            }
                            break;
                        }
                    case FDAStatusCodes.BadCommunicationError:
                        {
                            if (!ignoreSettingCommunicationStatus)
                            {
                                SetCommunicationStatus(1);
                            }
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + response.StatusCode);
                            break;
                        }
                    case FDAStatusCodes.BadTimeout:
                        {
                            if (!ignoreSettingCommunicationStatus)
                            {
                                SetCommunicationStatus(1);
                            }
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + response.StatusCode);
                            break;
                        }
                    case 0x809D0000u:
                        {
                            if (!ignoreSettingCommunicationStatus)
                            {
                                SetCommunicationStatus(1);
                            }
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + response.StatusCode);
                            break;
                        }
                    default:
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + response.StatusCode);
                            break;
                        }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the frame-level write status, while result.StatusCode carries a per-item code.
        /// The frame is built before the try, so a frame-builder exception reaches the caller
        /// instead of being turned into a Bad result.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info)
        {
            StatusCode returnValue = StatusCode.Good;
            info = null;

            result = new ModbusItemResult(item.Tag, FDAStatusCodes.Bad);
            ModbusFrame frame = _WriteFrameBuilder.BuildFrame((short)this.Address, item);
            result.RequestFrame = frame;
            try
            {
                ModbusFrame response = null;

                returnValue = Write(context, frame, out response, out info);
                result.ResponseFrame = response;

                // Later checks override earlier ones: an error frame sets 0x80430000, a busy
                // status sets 0x40910002, and a good status sets 0. When none of them applies, the
                // result keeps the Bad code it was created with.
                if (result.ResponseFrame != null && result.ResponseFrame.IsErrorFrame)
                {
                    result.StatusCode = 0x80430000u;
                }
                if (StatusCode.IsDeviceBusy(returnValue))
                {
                    result.StatusCode = 0x40910002u;
                }
                if (StatusCode.IsGood(returnValue))
                {
                    result.StatusCode = 0u;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception while writing ", ex);
                result.StatusCode = StatusCode.Bad.Code;
            }
            return returnValue;
        }

        /// <summary>
        /// Creates the task type named in the configuration. Its constructor must take the task
        /// name and this data source. The task is tracked until CloseTask and is found again by its
        /// ID.
        /// </summary>
        /// <summary>
        /// Writes the items in one frame (see IModbusWriteRequestFrameBuilder): the items must be
        /// consecutive. Every item gets the status of that one write.
        /// </summary>
        public virtual StatusCode Write(OperationContext context, ModbusItemValueCollection itemCollection, out ModbusItemResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            // Builds one frame for all items and sends it in one write. If building or sending
            // throws, the status stays Bad and a Bad diagnostic is created.
            resultCollection = new ModbusItemResultCollection();
            infoCollection = new DiagnosticInfoCollection();
            StatusCode returnValue = StatusCode.Bad;
            DiagnosticInfo info = null;
            ModbusFrame request = null;
            ModbusFrame response = null;
            try
            {
                request = _WriteFrameBuilder.BuildFrame(this.Address, itemCollection);
                returnValue = Write(context, request, out response, out info);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception while writing ", ex);
                info = new DiagnosticInfo(StatusCode.Bad.Code);
            }

            foreach (ModbusItemValue item in itemCollection)
            {
                // Each item result shares the same request frame, response frame and diagnostic
                // object. A good write gives 0, and any other status gives that status's code to
                // every item.
                ModbusItemResult result = new ModbusItemResult(item.Tag, StatusCode.IsGood(returnValue) ? 0u : returnValue.Code);
                result.RequestFrame = request;
                result.ResponseFrame = response;
                resultCollection.Add(result);
                infoCollection.Add(info);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns Bad when taskName has no definition or no type. A type that does not derive from
        /// DPITask also gives Bad, but is not stored. Activator throws, out to the caller, when the
        /// type has no constructor taking a name and this data source.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Bad;

            TaskDefinition taskDefinition = ModbusConfiguration.GetTaskDefinition(taskName);

            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
            {
                return diagnosticInfo;
            }

            DPITask task = Activator.CreateInstance(TypeLoader.LoadType(taskDefinition.Type), taskDefinition.Name, this) as DPITask;

            if (task != null)
            {
                // The task is stored before it starts, so GetTask can find it by ID as soon as
                // Start returns.
                _Tasks.Add(task);

                task.Start(exportFile);
                // The caller gets the task ID in Data and passes it back to GetData,
                // GetTaskStatus, StopTask and CloseTask.
                diagnosticInfo.Data = task.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }

            return diagnosticInfo;
        }

        /// <summary>
        /// Sends an FC100 frame through the write builder and checks the reply with ParseFC100.
        /// Unlike Write(frame), the reply is checked against the request's function code and four
        /// unlock keys, but not its slave address.
        /// </summary>
        public StatusCode WriteFC100(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnValue = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            IChannelQuery query = new ChannelQuery();
            query.Context = context;
            query.Delay = WriteDelay;
            query.RetryDelay = RetryDelay;
            IChannelResponse response = null;
            try
            {
                query.Data = _WriteMessageBuilder.BuildMessage(reqFrame);
                response = _Channel.ExecuteQuerySync(query);
                returnValue.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(returnValue.Code);
                }
            }
            catch (ConfigurationException confException)
            {
                Log.Debug(confException + reqFrame.Address.ToString());
                diagnosticInfo = confException.DiagnosticInfo;
                return (StatusCode)confException.StatusCode;
            }

            switch (response.StatusCode.Code)
            {
                case FDAStatusCodes.Good:
                    {
                        if (response.Data == null)
                        {
                            Log.Error("Device returned null data during write");
                            returnValue = new StatusCode(FDAStatusCodes.Bad);
                            break;
                        }

                        if (response.Data != null && response.Data.Length <= 3)
                        {
                            Log.Error("Device returned insufficient data during write Response length : " + response.Data.Length.ToString());
                            // A short reply gives 0x809D0000 instead of Bad, which is the same
                            // code the channel case below uses for too little data.
                            returnValue = new StatusCode(0x809D0000u);
                            break;
                        }
                        try
                        {
                            resFrame = _MessageParser.ParseFC100(response.Data);
                            returnValue = new StatusCode(0u);
                            if (reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Error("Failed to get data from device.. Invalid response");
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                            }
                            // The reply has to echo all four unlock keys of the request; any
                            // difference sets Bad, but decoding continues to the error-frame
                            // check.
                            if (reqFrame.UNLOCK_KEY_1 != resFrame.UNLOCK_KEY_1 || reqFrame.UNLOCK_KEY_2 != resFrame.UNLOCK_KEY_2 || reqFrame.UNLOCK_KEY_3 != resFrame.UNLOCK_KEY_3 || reqFrame.UNLOCK_KEY_4 != resFrame.UNLOCK_KEY_4)
                            {
                                Log.Error("Invalid unlock key");
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                            }
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an modbus exception" + reqFrame.Address.ToString());
                                // The device's error code becomes a ConfigurationException that
                                // the catch below turns into the returned status and diagnostic.
                                throw new ConfigurationException((uint)resFrame.ErrorCode);
                            }
                        }
                        catch (ConfigurationException e)
                        {
                            diagnosticInfo = e.DiagnosticInfo;
                            return (StatusCode)e.StatusCode;
                        }
                        break;
                    }
                case FDAStatusCodes.BadCommunicationError:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                        break;
                    }
                case FDAStatusCodes.BadTimeout:
                    {
                        Log.Error("Failed to write data to device due to timeout.. Error Code " + response.StatusCode);
                        break;
                    }
                case 0x809D0000u:
                    {
                        Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode);
                        break;
                    }
                default:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                        break;
                    }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes numOfReg register values from regData, starting at startReg, to the given slave
        /// address. The call counts as Good only if the write is good and the reply frame carries
        /// data, and then one Good diagnostic is added; every other outcome returns Bad.
        /// </summary>
        public override StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnValue = StatusCode.Bad;
            int[] localregData = new int[numOfReg];

            diagnosticInfoCollection = new DiagnosticInfoCollection();

            // regData needs at least numOfReg entries, or this copy throws
            // IndexOutOfRangeException before any frame is sent.
            for (int i = 0; i < numOfReg; i++)
            {
                localregData[i] = regData[i];
            }

            DiagnosticInfo ItemInfo = new DiagnosticInfo();
            DiagnosticInfo diagnosticInfo = null;
            ModbusFrame resFrame = null;
            ModbusFrame reqFrame = null;

            try
            {
                // The frame builder receives the caller's full regData array together with
                // numOfReg.
                reqFrame = _WriteFrameBuilder.BuildFrame(slaveAddress, startReg, numOfReg, regData);
                returnValue = Write(context, reqFrame, out resFrame, out diagnosticInfo);
                if (StatusCode.IsGood(returnValue) && resFrame != null && resFrame.Data != null)
                {
                    ItemInfo.StatusCode = returnValue;
                    diagnosticInfoCollection.Add(ItemInfo);
                }
                else
                {
                    returnValue = StatusCode.Bad;
                }
            }
            catch (ConfigurationException cx)
            {
                Log.ErrorException(string.Empty, cx);
            }

            return returnValue;
        }

        /// <summary>
        /// Sends one write frame and checks the reply the same way reads do. A device error frame
        /// becomes a ConfigurationException, and its status and diagnostic are returned; channel
        /// failure codes are logged and returned unchanged.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnValue = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            IChannelQuery query = new ChannelQuery();
            query.Context = context;
            query.Delay = WriteDelay;
            query.RetryDelay = RetryDelay;
            IChannelResponse response = null;
            try
            {
                query.Data = _WriteMessageBuilder.BuildMessage(reqFrame);
                // _Channel is used without a null check, unlike in Read(frame).
                response = _Channel.ExecuteQuerySync(query);
                returnValue.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(returnValue.Code);
                }
            }
            catch (ConfigurationException confException)
            {
                Log.Debug(confException + reqFrame.Address.ToString());
                diagnosticInfo = confException.DiagnosticInfo;
                return (StatusCode)confException.StatusCode;
            }

            switch (response.StatusCode.Code)
            {
                case FDAStatusCodes.Good:
                    {
                        if (response.Data == null)
                        {
                            Log.Error("Device returned null data during write");
                            returnValue = new StatusCode(FDAStatusCodes.Bad);
                            break;
                        }

                        if (response.Data != null && response.Data.Length <= 3)
                        {
                            Log.Error("Device returned insufficient data during write Response length : " + response.Data.Length.ToString());
                            // A reply of three bytes or fewer returns 0x809D0000, the same code as
                            // the channel's insufficient-data case below.
                            returnValue = new StatusCode(0x809D0000u);
                            break;
                        }
                        try
                        {
                            resFrame = _MessageParser.Parse(response.Data);
                            returnValue = new StatusCode(0u);
                            // A reply whose slave or function code does not match the request sets
                            // Bad. An error frame then throws and replaces that status with the
                            // device's error code.
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Error("Failed to get data from device.. Invalid response");
                                returnValue = new StatusCode(FDAStatusCodes.Bad);
                            }
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an modbus exception" + reqFrame.Address.ToString());
                                throw new ConfigurationException((uint)resFrame.ErrorCode);
                            }
                        }
                        catch (ConfigurationException e)
                        {
                            diagnosticInfo = e.DiagnosticInfo;
                            return (StatusCode)e.StatusCode;
                        }
                        break;
                    }
                case FDAStatusCodes.BadCommunicationError:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                        break;
                    }
                case FDAStatusCodes.BadTimeout:
                    {
                        Log.Error("Failed to write data to device due to timeout.. Error Code " + response.StatusCode);
                        break;
                    }
                case 0x809D0000u:
                    {
                        Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode);
                        break;
                    }
                default:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                        break;
                    }
            }

            return returnValue;
        }

        /// <summary>
        /// Same as the export overload, but starts the task without an export file.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Bad;

            TaskDefinition taskDefinition = ModbusConfiguration.GetTaskDefinition(taskName);

            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
            {
                return diagnosticInfo;
            }

            DPITask task = Activator.CreateInstance(TypeLoader.LoadType(taskDefinition.Type), taskDefinition.Name, this) as DPITask;

            if (task != null)
            {
                _Tasks.Add(task);

                task.Start();
                diagnosticInfo.Data = task.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }

            return diagnosticInfo;
        }

        /// <summary>
        /// Decodes raw register bytes with the device-to-host converter registered under dataType.
        /// Null bytes skip conversion and give the Value of a new empty result. Any failure,
        /// including an unknown converter name, is logged and gives null.
        /// </summary>
        public override object GetRegisterValue(byte[] dataValueArray, string dataType)
        {
            object value = null;

            try
            {
                IDeviceToHostConverter deviceToHostConvertor = GetDeviceToHostConvertor(dataType);
                ModbusItemValueResult itemValueResult = new ModbusItemValueResult();
                if (dataValueArray != null)
                {

                    MemoryStream ms = new MemoryStream(dataValueArray);
                    // The converter fills itemValueResult through ref, so the value returned is
                    // whatever the converter placed in Value.
                    deviceToHostConvertor.Convert(ms, ref itemValueResult);
                }
                value = itemValueResult.Value;
            }
            catch (Exception generalEx)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + generalEx.Message, generalEx);
            }

            return value;
        }

        /// <summary>
        /// Each task accessor below returns a neutral value for an unknown ID: null, 0, the default
        /// status or false.
        /// </summary>
        public override object GetData(string taskID)
        {
            DPITask task = GetTask(taskID);

            if (task != null)
            {
                return task.GetData();
            }

            return null;
        }

        public override object GetData(string taskID, int startingIndex, int Length)
        {
            DPITask task = GetTask(taskID);

            if (task != null)
            {
                return task.GetData(startingIndex, Length);
            }

            return null;
        }

        public override int GetDataLength(string taskID)
        {
            DPITask task = GetTask(taskID);

            if (task != null)
            {
                return task.GetDataLength();
            }

            return 0;
        }

        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            DPITask task = GetTask(taskID);

            if (task != null)
            {
                return task.GetTaskStatus();
            }

            return default(SOLRELIOTaskStatus);
        }

        /// <summary>
        /// A linear search by exact ID; a null or empty ID, or an empty task list, returns null
        /// without searching.
        /// </summary>
        public override DPITask GetTask(string taskID)
        {
            if (!string.IsNullOrEmpty(taskID) && _Tasks != null && _Tasks.Count > 0)
            {
                foreach (DPITask task in _Tasks)
                {
                    if (task.ID == taskID)
                    {
                        return task;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stops the task but keeps it in the list, so its data and status can still be read by ID.
        /// </summary>
        public override bool StopTask(string taskID)
        {
            DPITask task = GetTask(taskID);

            if (task != null)
            {
                return task.Stop();
            }

            return false;
        }

        /// <summary>
        /// Stops the task and removes it from the list, so later lookups by that ID return null.
        /// Stop's own result is ignored, and the call returns true whenever the ID was found.
        /// </summary>
        public override bool CloseTask(string taskID)
        {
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
        /// Initialize fills the read registry through this method and its overloads.
        /// </summary>
        public void RegisterReadCommand(string name, IReadCommand readCommand)
        {
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// Builds the read command through a fresh container that holds this data source as
        /// IModbusDataSource, so the command's constructor can take it. Failures are logged and
        /// raised again as a plain Exception naming the element, which ends Initialize with Bad.
        /// </summary>
        public void RegisterReadHander(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                InversionOfControl.CompactContainer compactContainer = new InversionOfControl.CompactContainer();

                compactContainer.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                compactContainer.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand readCommand = compactContainer.Resolve<IReadCommand>("type");
                RegisterReadCommand(readCommandDefinition.Name, readCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("RegisterReadHander ", ex);
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);

            }
        }

        /// <summary>
        /// Called once from Initialize; it visits every child of readCommandSection and stops at
        /// the first that cannot be created.
        /// </summary>
        private void RegisterReadHander()
        {
            Section section = _ModbusConfiguration.GetSection("readCommandSection");

            if (section == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                RegisterReadHander(elementDefinition);
            }
        }

        public void RegisterWriteCommand(String name, IWriteCommand writeCommand)
        {
            _WriteCommandDictionay[name] = writeCommand;
        }

        /// <summary>
        /// Write commands are not initialized after they are resolved; they are stored under the
        /// element Name, where GetWriteCommandForItem finds them through an item definition's
        /// WriteCommand.
        /// </summary>
        public void RegisterWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand writeCommand = tmpCC.Resolve<IWriteCommand>("type");
                RegisterWriteCommand(writeCommandDefinition.Name, writeCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in RegisterWriteHander", ex);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);
            }
        }

        /// <summary>
        /// A missing writeCommandSection leaves the write registry empty, so later host writes
        /// raise ConfigurationException for every item.
        /// </summary>
        private void RegisterWriteHander()
        {
            Section section = _ModbusConfiguration.GetSection("writeCommandSection");

            if (section == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                RegisterWriteHander(elementDefinition);
            }
        }

        public void RegisterHostToDeviceConvertor(String name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// The converter's Initialize runs before it is stored, so a converter that fails to
        /// initialize aborts registration and Initialize.
        /// </summary>
        public void RegisterHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConvertor = tmpCC.Resolve<IHostToDeviceConverter>("type");
                hostToDeviceConvertor.Initialize();
                RegisterHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConvertor);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in HostToDeviceConvertor", ex);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);
            }
        }

        private void RegisterHostToDeviceConvertor()
        {
            Section section = _ModbusConfiguration.GetSection("hostToDeviceConverterSection");

            if (section == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                RegisterHostToDeviceConvertor(elementDefinition);
            }
        }

        public void RegisterDeviceToHostConverter(String name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// Converters stored here decode device bytes; GetRegisterValue looks them up by data type
        /// name.
        /// </summary>
        public void RegisterDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer tmpCC = new CompactContainer();

                tmpCC.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                tmpCC.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConvertor = tmpCC.Resolve<IDeviceToHostConverter>("type");
                deviceToHostConvertor.Initialize();
                RegisterDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConvertor);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured at DeviceTo Host Converters", ex);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);
            }

        }

        /// <summary>
        /// Registered before the host-to-device converters; a failure here means the host-to-device
        /// section is never read.
        /// </summary>
        private void RegisterDeviceToHostConverter()
        {
            Section section = _ModbusConfiguration.GetSection("deviceToHostConverterSection");

            if (section == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition configElement in section.Children)
            {
                ElementTypeDefinition elementDefinition = configElement;
                RegisterDeviceToHostConverter(elementDefinition);
            }
        }

        /// <summary>
        /// Groups the host items by the ReadCommand named in each item's definition, so that each
        /// command is called once with all of its items. Items without a definition are left out,
        /// and a duplicate item is added only once.
        /// </summary>
        public Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            Dictionary<string, ItemCollection> returnItemsToRead = new Dictionary<string, ItemCollection>();

            //create the readCommand map for our items
            foreach (Item item in itemsToRead)
            {
                try
                {
                    //let's get the readCommand from the configuration
                    ModbusCommandDefinition modbusCommandDefinition = _ModbusConfiguration.GetDataItemDefinition(item.Name);
                    if (modbusCommandDefinition != null)
                    {
                        ItemCollection readableReadCommandItems = null;
                        // A definition whose ReadCommand is null makes TryGetValue throw; that
                        // item is logged and skipped, and the other items are still mapped.
                        returnItemsToRead.TryGetValue(modbusCommandDefinition.ReadCommand, out readableReadCommandItems);
                        if (readableReadCommandItems == null)
                        {
                            readableReadCommandItems = new ItemCollection();
                            readableReadCommandItems.Add(item);
                            returnItemsToRead.Add(modbusCommandDefinition.ReadCommand, readableReadCommandItems);
                        }
                        else if (!readableReadCommandItems.Contains(item))
                            readableReadCommandItems.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error occurred at GetReadItemCollectionMap + " + ex.Message, ex);
                }
            }

            return returnItemsToRead;
        }

        /// <summary>
        /// Merges the Modbus items that every read command needs into one collection, so the
        /// following Read sends each tag only once even when several commands share it.
        /// </summary>
        public ModbusItemCollection GetModbusItemsFromReadCommands(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            ModbusItemCollection modbusItemCollection = new ModbusItemCollection();
            foreach (KeyValuePair<string, ItemCollection> keyvaluePair in readCommandItemCollectionMap)
            {
                IReadCommand readCommand = this.GetReadCommand(keyvaluePair.Key);

                if (readCommand != null)
                {
                    foreach (ModbusItem readCommandParameter in readCommand.GetReadCommandParameters(keyvaluePair.Value))
                    {
                        // Duplicates are found by comparing Tag with ==, so two items count as the
                        // same only when that comparison treats their tags as equal.
                        if (modbusItemCollection.Find(p => p.Tag == readCommandParameter.Tag) == null)
                        {
                            modbusItemCollection.Add(readCommandParameter);
                        }
                    }
                }
                else
                {
                    Log.Debug(String.Format("ModbusDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ", keyvaluePair.Key));
                }
            }

            return modbusItemCollection;
        }

        /// <summary>
        /// values and diagnosticInfos have one slot per input item; items without a definition keep
        /// null in both. The returned code comes from the last read command processed, unless one
        /// of its items lowers it as shown below.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode returnValue = StatusCode.Bad;
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");

            values = new SOLRELIO.Data.ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = GetReadCommandItemsMap(itemsToRead);

            ModbusItemCollection tmpItems = this.GetModbusItemsFromReadCommands(readCommandItemCollectionMap);
            ModbusItemValueResultCollection readCommandResults = null;
            DiagnosticInfoCollection diagnosticInfosFromRead = null;

            // One low-level read fetches all tags; its own status is ignored, and failures show as
            // null raw values that the read commands see.
            Read(context, tmpItems, out readCommandResults, out diagnosticInfosFromRead);

            foreach (KeyValuePair<string, ItemCollection> keyvaluePair in readCommandItemCollectionMap)
            {
                ItemValueResultCollection result = null;
                DiagnosticInfoCollection diagnosticCollection = null;

                // This lookup and the two calls after it are outside the try, so an exception from
                // any of them ends the whole Read.
                IReadCommand readCommand = this.GetReadCommand(keyvaluePair.Key);

                // Every command receives the complete raw results, not only those for its items,
                // and picks out its own tags before converting them in Read.
                readCommand.SetReadResult(readCommandResults, diagnosticInfosFromRead);
                returnValue = readCommand.Read(context, keyvaluePair.Value, out result, out diagnosticCollection);

                try
                {
                    foreach (Item subItem in keyvaluePair.Value)
                    {
                        // Items are copied back by their position in the input collection, so the
                        // output order matches the caller's order whatever the grouping.
                        int itemsToReadIndex = itemsToRead.IndexOf(subItem);
                        int subItemIndex = keyvaluePair.Value.IndexOf(subItem);

                        // While the status is still good, a null value changes it to
                        // BadConfigurationError, and a value with a non-zero item status changes
                        // it to that status. Only the first such problem for a command sets the
                        // code.
                        if (result[subItemIndex].Value == null && returnValue.Code == 0u)
                        {
                            returnValue.Code = StatusCode.BadConfigurationError.Code;
                        }
                        if (result[subItemIndex].Value != null && result[subItemIndex].StatusCode != 0u && returnValue.Code == 0u)
                        {
                            returnValue.Code = result[subItemIndex].StatusCode.Code;
                        }

                        values.SetValue(result[subItemIndex], itemsToReadIndex);
                        diagnosticInfos.SetValue(diagnosticCollection[subItemIndex], itemsToReadIndex);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Failed to load Item in keyvaluePair", ex);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// results and diagnosticInfoCollection have to be arrays supplied by the caller, because
        /// their lengths are read; items whose index falls beyond an array's length are skipped for
        /// that array.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode returnValue = StatusCode.Bad;

            foreach (ItemValue itemValue in itemsToWrite)
            {
                ItemResult result = null;
                DiagnosticInfo diagnosticInfo = null;

                try
                {
                    // Each item goes through its own configured write command, so items are
                    // written one at a time even when their registers are consecutive.
                    returnValue = GetWriteCommandForItem(itemValue.Name).Write(context, itemValue, out result, out diagnosticInfo);
                }
                catch (ConfigurationException ex)
                {
                    // An item with no write command keeps a null result; the next loop fills it
                    // with 0x80430000.
                    Log.Error(ex + itemValue.Name);
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                int valuesIndex = itemsToWrite.IndexOf(itemValue);

                if (valuesIndex != -1 && valuesIndex < results.Length)
                {
                    results[valuesIndex] = result;
                }

                if (valuesIndex != -1 && valuesIndex < diagnosticInfoCollection.Length)
                {
                    diagnosticInfoCollection[valuesIndex] = diagnosticInfo;
                }
            }

            // After this pass, every slot that belongs to an item in itemsToWrite holds a result.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                int valuesIndex = itemsToWrite.IndexOf(itemValue);

                if (valuesIndex != -1 && valuesIndex < results.Length && results[valuesIndex] == null)
                {
                    ItemResult itemResult = new ItemResult(new ItemIdentifier(itemValue.Name));
                    itemResult.StatusCode = (StatusCode)0x80430000u;
                    results[valuesIndex] = itemResult;
                }
            }

            // The first null or non-zero result decides the overall code. Example: with three
            // items whose second has no write command, the result is 0x80430000 unless the first
            // item already failed with its own code. When every result is zero, the status of the
            // last write is kept.
            foreach (ItemResult itemResult in results)
            {
                if (itemResult == null)
                {
                    // set overall status code bad if any item status code is not defined 
                    returnValue.Code = 0x80430000u;
                    break;
                }

                if ((itemResult != null && itemResult.StatusCode != 0u))
                {
                    returnValue.Code = itemResult.StatusCode.Code;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Compares the new values with ConnectionProperties before the base call runs, so each
        /// check sees the old values.
        /// </summary>
        public override void SetConnectionParameters(NamedProperties properties)
        {

            // ADDRESS is applied only when both sets hold it and the value changed; the new value
            // becomes this source's Address and is also copied into the identity.
            if (properties.ContainsKey("ADDRESS") && ConnectionProperties.ContainsKey("ADDRESS") && properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
            {
                Address = Convert.ToInt32(properties["ADDRESS"]);
                if (Identity.ContainsKey("ADDRESS") && Identity["ADDRESS"] != properties["ADDRESS"])
                    Identity["ADDRESS"] = properties["ADDRESS"];
            }

            // Changes to BAUDRATE, PARITY and STOPBITS update only the identity's copy here.
            if (properties.ContainsKey("BAUDRATE") && ConnectionProperties.ContainsKey("BAUDRATE") && properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"])
                if (Identity.ContainsKey("BAUDRATE") && Identity["BAUDRATE"] != properties["BAUDRATE"])
                    Identity["BAUDRATE"] = properties["BAUDRATE"];

            if (properties.ContainsKey("PARITY") && ConnectionProperties.ContainsKey("PARITY") && properties["PARITY"] != ConnectionProperties["PARITY"])
                if (Identity.ContainsKey("PARITY") && Identity["PARITY"] != properties["PARITY"])
                    Identity["PARITY"] = properties["PARITY"];

            if (properties.ContainsKey("STOPBITS") && ConnectionProperties.ContainsKey("STOPBITS") && properties["STOPBITS"] != ConnectionProperties["STOPBITS"])
                if (Identity.ContainsKey("STOPBITS") && Identity["STOPBITS"] != properties["STOPBITS"])
                    Identity["STOPBITS"] = properties["STOPBITS"];

            if (properties.ContainsKey("USER_LEVEL"))
            {
                // Byte.Parse accepts only whole numbers from 0 to 255; any other text throws
                // before the base call runs.
                _UserLevel = Byte.Parse(properties["USER_LEVEL"]);
            }
            base.SetConnectionParameters(properties);
        }

        /// <summary>
        /// Releases the configuration and frame builders, empties the registries and sets them to
        /// null, then always calls the base Dispose. After disposal, paths that use these members
        /// no longer have them.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_ModbusConfiguration != null)
                {
                    _ModbusConfiguration.Dispose();
                    _ModbusConfiguration = null;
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

                if (_ReadCommandDictionay != null)
                {
                    _ReadCommandDictionay.Clear();
                    _ReadCommandDictionay = null;
                }

                if (_WriteCommandDictionay != null)
                {
                    _WriteCommandDictionay.Clear();
                    _WriteCommandDictionay = null;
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

                _MessageParser = null;
                _ReadMessageBuilder = null;
                _WriteMessageBuilder = null;
            }

            base.Dispose(isDisposable);
        }

        #region Interface IModbusDataSource implementation

        /// <summary>
        /// The interface property reads and writes the inherited Address, which the frame builders
        /// and read and write paths use as the slave address.
        /// </summary>
        int IModbusDataSource.Address
        {
            get
            {
                return Address;
            }
            set
            {
                Address = value;
            }
        }

        /// <summary>
        /// Exposes the configuration that Initialize created, which ExecuteTask uses to look up
        /// task definitions by name; it returns null after Dispose.
        /// </summary>
        public IModbusDeviceConfiguration ModbusConfiguration
        {
            get
            {
                return _ModbusConfiguration;
            }
        }
        public CallingSource CallingSourceName { get; set; }
        #endregion
    }
}
