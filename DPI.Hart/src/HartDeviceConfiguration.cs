/*
 * Turns a loaded configuration into lookup tables for HART and Modbus-over-HART commands, and
 * builds command objects from them. Initialize walks commandSection and then modbusSection. For
 * each HART definition, the Request, Reply and ExtensionReply blocks become Parameter objects,
 * which are stored as per-command lists and in maps from each parameter back to its command name.
 * Other child blocks supply status definitions, and every accepted definition is also kept by
 * name. The lookup methods then go from an item name to a read or write command name, from a
 * command name to its parameter items, or from a command name to a new, initialized command whose
 * class is found through typeSection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class HartDeviceConfiguration : Configuration.Configuration, IHartDeviceConfiguration
    {
        #region Properties...

        public string ConfigurationPath
        {
            get;
            set;
        }

        #endregion

        #region Fields...

        /// <summary>
        /// Set only by the HartDataSource constructor. GetCommandByName passes this value and its
        /// Channel to every command it builds, so it must be set before commands are created.
        /// </summary>
        private IHartDataSource _DataSource = null;
       
        /// <summary>
        /// Maps each Parameter built from a Reply block to the name of its command. The keys are
        /// the Parameter objects themselves, so lookups by item name scan every key.
        /// </summary>
        private ParameterCollection _ReadParamCmdMap = new ParameterCollection();
        /// <summary>
        /// Maps each Parameter built from a Request block to its command name, including parameters
        /// from every Request block of a command, even when the write dictionary keeps only the
        /// last block.
        /// </summary>
        private ParameterCollection _WriteParamCmdMap = new ParameterCollection();
        /// <summary>
        /// Maps ExtensionReply parameters to their command name. These parameters have no command
        /// dictionary of their own, so they can only be resolved through _ReadCommandDictionary.
        /// </summary>
        private ParameterCollection _ExtensionParamCmdMap = new ParameterCollection();

        /// <summary>
        /// Command name to its reply parameters. Commands whose Access is "Write" are never added,
        /// and GetReadCommandNameForItem relies on that to skip write-only commands.
        /// </summary>
        private CommandDictionary _ReadCommandDictionary = new CommandDictionary();
        /// <summary>
        /// Command name to the parameters of its last processed Request block. No Access filter
        /// applies here.
        /// </summary>
        private CommandDictionary _WriteCommandDictionary = new CommandDictionary();
        /// <summary>
        /// Every accepted definition, keyed by Name. Dictionary.Add throws on a repeated name, so
        /// names must be unique across both commandSection and modbusSection.
        /// </summary>
        private Dictionary<string, CommandDefinition> _CommandTagCollection = new Dictionary<string, CommandDefinition>();
        /// <summary>
        /// Location types treated as equal when matching by address: a coil matches an input bit.
        /// </summary>
        private List<LocationType> _CoilTypes = new List<LocationType> { LocationType.Coil, LocationType.InputBit };
        /// <summary>
        /// Holding and input registers likewise match each other, but never a coil type.
        /// </summary>
        private List<LocationType> _RegisterTypes = new List<LocationType> { LocationType.HoldingRegister, LocationType.InputRegister };
       
        #endregion

        #region Constructor...

        public HartDeviceConfiguration()
        {
        }

        /// <summary>
        /// Only stores the path; nothing is read until Load is called.
        /// </summary>
        public HartDeviceConfiguration(string configurationPath)
        {
            this.ConfigurationPath = configurationPath;
        }

        /// <summary>
        /// The only constructor that sets _DataSource, which GetCommandByName requires.
        /// </summary>
        public HartDeviceConfiguration(HartDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Method to add Hart specific configuration elements
        /// </summary>
        public override void Initialize()
        {
            // Both sections feed the same name-keyed collection, so a name already added from
            // commandSection makes the modbusSection pass throw.
            AddConfigurationElements("commandSection");
            AddConfigurationElements("modbusSection");
        }

        /// <summary>
        /// Method to Add CommandTags for the specified CommandSection
        /// </summary>
        /// <param name="sectionName">Represents CommandSection name</param>
        private void AddConfigurationElements(string sectionName)
        {
            // A missing section or one with no children is a silent no-op.
            var commandSection = GetElement(sectionName);
            if (commandSection == null || commandSection.Children.Count == 0) return;

            foreach (IConfigurationElement commandDefinition in commandSection.Children)
            {
                if (commandDefinition == null) continue;

                AddCommandTag(commandDefinition);
            }
        }

        /// <summary>
        /// Method to Add CommandTags for the specified commandDefinition
        /// CommandTag is categorised based on "CommandDefinitions
        /// </summary>
        /// <param name="commandDefinition">Represents the commandDefinition</param>
        private void AddCommandTag(IConfigurationElement commandDefinition)
        {
            if (commandDefinition == null)
            {
                Log.Error("HartConfiguration::AddCommandTag:HART Command Definition is null");
                return;
            }

            // Any other element type is logged and dropped, so it never reaches the command
            // collections.
            if (!(commandDefinition is HartCommandDefinition) && !(commandDefinition is ModbusOverHartCommandDefinition))
            {
                Log.Error( string.Format("HartConfiguration::AddCommandTag:Definition {0} is not HartCommandDefinition type", commandDefinition.Name));
                return;
            }

            // Modbus-over-HART is tested first, so such a definition never goes through the
            // Request/Reply handling below.
            if (commandDefinition is ModbusOverHartCommandDefinition)
            {
                AddModbusOverHartCommandDefinitions(commandDefinition as ModbusOverHartCommandDefinition);

                return;
            }

            AddHartCommandDefinitions(commandDefinition as HartCommandDefinition);
        }

        /// <summary>
        /// Method to Add Command Tag from the Hart CommandDefinition 
        /// </summary>
        /// <param name="commandDefinition"></param>
        private void AddHartCommandDefinitions(HartCommandDefinition commandDefinition)
        {
            var hartCmd = commandDefinition;
            // Each child is either a block holding Request, Reply or ExtensionReply, or a group of
            // status definitions.
            foreach (ConfigurationElement configurationElement in hartCmd.Children)
            {
                if (configurationElement == null) continue;

                if (configurationElement.ContainsElement("Request") ||
                    configurationElement.ContainsElement("Reply") ||
                    configurationElement.ContainsElement("ExtensionReply"))
                {
                    // Request parameters are what is sent to the device, so they go to the write
                    // side; Reply parameters go to the read side.
                    var request = configurationElement.GetElement("Request") as ConfigurationElement;
                    if (request != null)
                    {
                        AddWriteCommandToDictionary(request.Children, hartCmd);
                    }

                    var reply = configurationElement.GetElement("Reply") as ConfigurationElement;
                    if (reply != null)
                    {
                        AddReadCommandToDictionary(reply.Children, hartCmd);
                    }

                  var extensionReply = configurationElement.GetElement("ExtensionReply") as ConfigurationElement;
                  if (extensionReply != null)
                  {
                      AddExtensionReplyToDictionary(extensionReply.Children, hartCmd);
                  }
                    // Skips status handling, so a block that has any of the three elements
                    // contributes no status codes.
                    continue;
                }

                foreach (IConfigurationElement commandStatus in configurationElement.Children)
                {
                    // The cast is direct, so a child of another type raises InvalidCastException;
                    // only null entries reach the continue.
                    var errorDefinition = (ErrorDefinition)commandStatus;
                    if (errorDefinition == null) continue;

                    // Status definitions are keyed by their Code on the definition itself.
                    hartCmd.CommandStatus.Add(errorDefinition.Code, errorDefinition);
                }
            }
            // Registered only after all its children are processed. A repeated Name throws here,
            // after the parameter maps have already been filled.
            _CommandTagCollection.Add(hartCmd.Name, hartCmd);
        }

        /// <summary>
        /// Method to Add Command Tag from the ModbusOverHart CommandDefinition 
        /// </summary>
        /// <param name="commandDefinition"></param>
        private void AddModbusOverHartCommandDefinitions(ModbusOverHartCommandDefinition commandDefinition)
        {
            var hartCmd = commandDefinition;
            if (hartCmd == null) return;

            // Type is overwritten with the ReadCommand value, so any later lookup by Type sees
            // that value instead of the configured one.
            hartCmd.Type = hartCmd.ReadCommand;
            
            _CommandTagCollection.Add(hartCmd.Name, hartCmd);
        }

        /// <summary>
        /// Method to add read command parameters to read dictionary
        /// </summary>
        /// <param name="elementCollection"></param>
        /// <param name="commandDefintion"></param>
        private void AddReadCommandToDictionary(ReadOnlyObservableConfigurationElementCollection elementCollection, HartCommandDefinition commandDefintion)
        {
            List<IParameter> parameters = new List<IParameter>();

            // Null inputs are logged and nothing is recorded for this block.
            if (elementCollection == null || commandDefintion == null)
            {
                Log.Error("HartConfiguration::AddReadCommandToDictionary:Argument elementCollection is null or commandDefintion is null, failed to add command to Dictionary");
                return;
            }
            
            foreach (ConfigurationElement childElement in elementCollection)
            {
                if (childElement == null) continue;

                // Children that are not HartParamDefinition are skipped without a log.
                HartParamDefinition paramDefiniton = childElement as HartParamDefinition;
                if (paramDefiniton == null)
                {
                    continue;
                }

                // Unlike the write path, IsDynamicParam is also copied here.
                Parameter param = new Parameter(paramDefiniton.Name, paramDefiniton.DataType, paramDefiniton.Length)
                                      {
                                          Index = paramDefiniton.Index,
                                          Bitmask = paramDefiniton.Bitmask,
                                          ShiftLeft = paramDefiniton.ShiftLeft,
                                          ShiftRight = paramDefiniton.ShiftRight,
                                          Value = paramDefiniton.Value,
                                          Group = paramDefiniton.Group,
                                          Position = paramDefiniton.Position,
                                          IsConstantParam = paramDefiniton.IsConstantParam,
                                          IsDynamicParam = paramDefiniton.IsDynamicParam,
                                          BitPosition = paramDefiniton.BitPosition,
                                          BitLength = paramDefiniton.BitLength,
                                          ProcessItemName = paramDefiniton.ProcessItemName
                                      };
                parameters.Add(param);

                // Mapped even when the command is write-only. The map can therefore name commands
                // that are absent from _ReadCommandDictionary, and GetReadCommandNameForItem
                // checks for that.
                _ReadParamCmdMap.Add(param, commandDefintion.Name);
              }

            // Compared with the enum name "Write"; any other Access value, including null, lets
            // the command into the read dictionary.
            if (commandDefintion.Access != AccessType.Write.ToString())
            {
                // When a command has several Reply blocks, their lists are joined. For example,
                // blocks of 3 and 2 parameters give one list of 5.
                if (_ReadCommandDictionary.ContainsKey(commandDefintion.Name))
                {
                    List<IParameter> exParam = _ReadCommandDictionary[commandDefintion.Name];
                    foreach (Parameter param in parameters)
                    {
                        exParam.Add(param);
                    }
                    _ReadCommandDictionary[commandDefintion.Name] = exParam;
                }
                else
                {
                    _ReadCommandDictionary.Add(commandDefintion.Name, parameters);
                }
            }

        }

        /// <summary>
        /// Method to add write command parameters to write dictionary
        /// </summary>
        /// <param name="elementCollection"></param>
        /// <param name="commandDefintion"></param>
        private void AddWriteCommandToDictionary(ReadOnlyObservableConfigurationElementCollection elementCollection, HartCommandDefinition commandDefintion)
        {
            List<IParameter> parameters = new List<IParameter>();

            if (elementCollection == null || commandDefintion == null)
            {
                Log.Error("HartConfiguration::AddWriteCommandToDictionary:Argument elementCollection is null or commandDefinition is null, failed to add command to Dictionary");
                return;
            }

            foreach (ConfigurationElement childElement in elementCollection)
            {
                if (childElement == null) continue;

                HartParamDefinition paramDefiniton = childElement as HartParamDefinition;
                if (paramDefiniton == null)
                {
                    continue;
                }

                Parameter param = new Parameter(paramDefiniton.Name, paramDefiniton.DataType, paramDefiniton.Length)
                                      {
                                          Index = paramDefiniton.Index,
                                          Bitmask = paramDefiniton.Bitmask,
                                          ShiftLeft = paramDefiniton.ShiftLeft,
                                          ShiftRight = paramDefiniton.ShiftRight,
                                          Value = paramDefiniton.Value,
                                          Group = paramDefiniton.Group,
                                          Position = paramDefiniton.Position,
                                          IsConstantParam = paramDefiniton.IsConstantParam,
                                          BitPosition = paramDefiniton.BitPosition,
                                          BitLength = paramDefiniton.BitLength,
                                          ProcessItemName = paramDefiniton.ProcessItemName
                                      };
                parameters.Add(param);

                _WriteParamCmdMap.Add(param, commandDefintion.Name);
              }

            // Replaces rather than appends. With two Request blocks of 3 and 2 parameters, the
            // dictionary keeps only the 2, while _WriteParamCmdMap holds all 5.
            if (_WriteCommandDictionary.ContainsKey(commandDefintion.Name))
            {
                _WriteCommandDictionary[commandDefintion.Name] = parameters;
            }
            else
            {
                _WriteCommandDictionary.Add(commandDefintion.Name, parameters);
            }

        }
        /// <summary>
        /// Method to add extension reply parameters to the extension parameter map
        /// </summary>
        /// <param name="elementCollection"></param>
        /// <param name="commandDefinition"></param>
        public void AddExtensionReplyToDictionary(ReadOnlyObservableConfigurationElementCollection elementCollection, HartCommandDefinition commandDefinition)
        {
            List<IParameter> parameters = new List<IParameter>();

            // An empty collection or a null definition is logged and ignored.
            if (elementCollection.Count <= 0 || commandDefinition == null)
            {
                Log.Error("HartConfiguration::AddReadCommandToDictionary:Argument elementCollection is null or commandDefintion is null, failed to add command to Dictionary");
                return;
            }

            foreach (ConfigurationElement childElement in elementCollection)
            {
                if (childElement == null) continue;

                HartParamDefinition paramDefiniton = childElement as HartParamDefinition;
                if (paramDefiniton == null)
                {
                    continue;
                }

                // Only Name, DataType, Length and Value are copied; no index, mask, shift or
                // position.
                Parameter param = new Parameter(paramDefiniton.Name, paramDefiniton.DataType, paramDefiniton.Length)
                {
                    Value = paramDefiniton.Value
                };
                parameters.Add(param);

                // Goes only into the extension map. GetReadCommandNameForItem accepts it only if
                // the same command also has a Reply block and is not write-only.
                _ExtensionParamCmdMap.Add(param, commandDefinition.Name);
            }

        }
        #endregion

        #region Method Impleneted from Configuration Class

        /// <summary>
        /// Method to Load the configuration
        /// </summary>
        /// <param name="configurationPath">Represents the configuration path</param>
        /// <returns>True if the configuration is loaded sucessfully else false</returns>
        public override bool Load(string configurationPath)
        {
            // The path is stored before the base load, so it reflects the last attempt even if
            // loading fails.
            this.ConfigurationPath = configurationPath;
            return base.Load(this.ConfigurationPath);
        }
        #endregion

        /// <summary>
        /// Method to get the ModbusOverHart command for the specified dataitem name
        /// </summary>
        /// <param name="name">Represents the parameter name</param>
        /// <returns>The ModbusOverHart command defintion</returns>
        public ModbusOverHartCommandDefinition GetDataItemDefinition(string name)
        {
            // Looks up by element name in modbusSection. It returns null when the section or
            // element is missing or is of another type; exceptions are logged, not rethrown.
            var modbusSection = GetSection("modbusSection");
            ModbusOverHartCommandDefinition dataItem = null;
            try
            {
                if (modbusSection != null)
                {
                    dataItem = modbusSection.GetElement(name) as ModbusOverHartCommandDefinition;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to get ModbusSection Element", ex);
            }
            if (dataItem == null)
            {
                Log.Debug(string.Format("Failed to get ModbusSection Element for {0}", name));
            }
            return dataItem;
        }

        /// <summary>
        /// Method to get the ModbusOverhart command for the specified address
        /// </summary>
        /// <param name="address">Represents the item address</param>
        /// <param name="locationType">RepresentsLocationType</param>
        /// <returns>The modbusOverHart command Defintion</returns>
        public ModbusOverHartCommandDefinition GetDataItemDefinition(int address, string locationType)
        {
            // Enum.Parse is case-sensitive and throws on an unknown name. It sits outside any try,
            // so that exception reaches the caller.
            return GetDataItemDefinition(address, (LocationType)System.Enum.Parse(typeof(LocationType), locationType));
        }

        /// <summary>
        /// Method to get the ModbusOverhart command for the specified address
        /// </summary>
        /// <param name="address">Represents the item address</param>
        /// <param name="locationType">RepresentsLocationType</param>
        /// <returns>The modbusOverHart command Defintion</returns>
        public ModbusOverHartCommandDefinition GetDataItemDefinition(int address, LocationType locationType)
         {
             // Searches variableSection, not modbusSection. If the section is missing, the
             // Children access throws inside the try, and the method logs and returns null.
             var varSection = GetSection("variableSection");
        try
            {
                // The typed loop variable casts each child, so a child of another type throws, is
                // logged, and ends the search with null.
                foreach (ModbusOverHartCommandDefinition configurationElement in varSection.Children)
                {
                                        // The address must match and both types must fall in the
                                        // same group. For example, address 40 asked as
                                        // InputRegister matches an element at 40 defined as
                                        // HoldingRegister, but not one defined as Coil. The first
                                        // match wins.
                                        if (configurationElement.Address == address && (_CoilTypes.Contains(configurationElement.LocationType) && _CoilTypes.Contains(locationType) ||
                        (_RegisterTypes.Contains(configurationElement.LocationType) && _RegisterTypes.Contains(locationType))))
                    {
                        return configurationElement;
                    }
                }
            }catch(Exception ex)
            {
                Log.ErrorException("Failed to get dataItem ", ex);
            }
            return null;
        }
        /// <summary>
        /// Returns the task definition for given task name
        /// </summary>
        /// <param name="taskName">Represents task name</param>
        /// <returns>TaskDefinition</returns>
        public TaskDefinition GetTaskDefinition(string taskName)
        {
            var taskSection = GetSection("taskSection");
            if (taskSection == null)
            {
                Log.Error("Could not find taskSection in configuration");
                return null;
            }
            // Null when the task is missing or is not a TaskDefinition.
            return taskSection.GetElement(taskName) as TaskDefinition;
        }
        /// <summary>
        /// Method to get Write Command Name for ProcessItem
        /// </summary>
        /// <param name="itemName">Represents the Parameter / ProcessItem Name</param>
        /// <returns>The command name associated with the processitem</returns>
        public string GetWriteCommandNameForItem(string itemName)
        {
            // Empty when no parameter carries the name.
            string commandName = string.Empty;
            foreach (IParameter param in _WriteParamCmdMap.Keys)
            {
                if (param == null || !param.Name.Equals(itemName))
                {
                    continue;
                }

                // Takes the command of each matching parameter in turn. If none is in the write
                // dictionary, the last one seen is returned.
                commandName = _WriteParamCmdMap[param];

                if (_WriteCommandDictionary.ContainsKey(commandName)) break;
            }
            return commandName;
        }
        /// <summary>
        /// Method to get Read Command Name for ProcessItem
        /// </summary>
        /// <param name="itemName">Represents the Parameter / ProcessItemName</param>
        /// <returns>The command name associated with the processitem</returns>
        public string GetReadCommandNameForItem(string itemName)
        {
            // Reply parameters are tried first, then extension parameters; a name found in neither
            // gives an empty string.
            string commandName = string.Empty;
            foreach (IParameter param in _ReadParamCmdMap.Keys)
            {
                if (param == null || !param.Name.Equals(itemName))
                {
                    continue;
                }

                commandName = _ReadParamCmdMap[param];

                // Parameters of write-only commands are mapped but not in the read dictionary, so
                // they are passed over and the search goes on.
                if (!_ReadCommandDictionary.ContainsKey(commandName))
                {
                    commandName = string.Empty;
                    continue;
                }
                break;
            }
            
            // For example, an item defined only in the ExtensionReply of command X resolves to X
            // if X also has a Reply block and Access other than "Write"; otherwise the result
            // stays empty.
            if (string.IsNullOrEmpty(commandName))
            {
                foreach (IParameter param in _ExtensionParamCmdMap.Keys)
                 {
                     if (param == null || !param.Name.Equals(itemName))
                    {
                        continue;
                    }

                     commandName = _ExtensionParamCmdMap[param];

                     if (!_ReadCommandDictionary.ContainsKey(commandName))
                     {
                         commandName = string.Empty;
                         continue;
                     }
                     break;
                 }
             }
            return commandName;
        }

        /// <summary>
        /// Method to get ItemCollection for a given command defintion name 
        /// </summary>
        /// <param name="commandName">Represents the Command name for the process items</param>
        /// <returns></returns>
        public ItemCollection GetReadParameters(string commandName)
        {
            // An unknown command name yields an empty collection, never null.
            ItemCollection dataItems = new ItemCollection();

            if (!_ReadCommandDictionary.ContainsKey(commandName))
            {
                Log.Debug(string.Format("{0} command name is not present in read command dictionary", commandName));
                return dataItems;
            }

            var parameters = _ReadCommandDictionary[commandName];

            foreach (IParameter param in parameters)
            {
                // Only the name goes into each new Item; a name appearing twice in the list gives
                // two items.
                dataItems.Add(new Item(param.Name));
            }

            return dataItems;
        }

        /// <summary>
        /// Method to get HART command for the given command name
        /// </summary>
        /// <param name="commandName">Represents the HART Command name</param>
        /// <returns>The HART default command</returns>
        public HartCommand GetCommandByName(string commandName)
        {
            HartCommand command = null;

            // An unknown name is logged and returns null.
            if (_CommandTagCollection.ContainsKey(commandName))
            {
                HartCommandDefinition commandDefinition = _CommandTagCollection[commandName] as HartCommandDefinition;

                // Type names an entry in typeSection, not a CLR type directly.
                if (string.IsNullOrEmpty(commandDefinition.Type))
                {
                    Log.Error(string.Format("HartConfiguration::GetCommandByName:Command Type Value is not defined for the command {0}", commandName));
                    return command;
                }

                Type commandType = GetCommandType(commandDefinition.Type);
                if (commandType == null)
                {
                    Log.Error(string.Format("HartConfiguration::GetCommandByName: Command Type is null for command {0}", commandName));
                    return command;
                }

                try
                {
                    // The command class needs a constructor taking the data source, definition,
                    // this configuration and the channel, in that order. Reading
                    // _DataSource.Channel requires the data source constructor to have been used.
                    // Exceptions here are logged, not rethrown.
                    var commandInstance = Activator.CreateInstance(commandType, new object[] {_DataSource, commandDefinition,this,_DataSource.Channel});
                    if (commandInstance != null && commandInstance is HartCommand)
                    {
                        command = commandInstance as HartCommand;
                        // A command that fails its own Initialize is discarded and null is
                        // returned.
                        bool status = command.Initialize();
                        if (!status)
                        {
                            Log.Error(string.Format("HartConfiguration::GetCommandByName:Failed to initialize the command {0}",commandName));
                            return null;
                        }
                    }else
                    {
                        // An instance of another type is logged, and command stays null.
                        Log.Error(string.Format("HartConfiguration::GetCommandByName:Created command instance of command {0} is not a HartCommmand",commandName));
                    }
                }
                catch (Exception exception)
                {
                    Log.ErrorException(string.Format("HartConfiguration::GetCommandByName:Failed to create instance for Command {0}",commandName), exception);
                }
            }
            else
            {
                Log.Error(string.Format("HartConfiguration::GetCommandByName:Command {0} is not defined or not available in CommanDictionary",commandName));
            }
            return command;
        }

        /// <summary>
        /// Method to get System.Type for the specified CommandtypeName
        /// </summary>
        /// <param name="commandTypeName">Represents commandTypeName</param>
        /// <returns>System.Type</returns>
        private Type GetCommandType(string commandTypeName)
        {
            Type type = null;
            // Null is returned when typeSection, the entry or its Type value is missing, or when
            // TypeLoader cannot load the type.
            var section = GetSection("typeSection");
            if (section == null)
            {
                Log.Error(string.Format("HartConfiguration::GetCommandType:Failed to get CommandType, unable to retain type for command {0}", commandTypeName));
                return type;
            }
            if (section.ContainsElement(commandTypeName))
            {
                TypeDefinition typeDef =  section.GetElement(commandTypeName) as TypeDefinition;
                if (typeDef == null || typeDef.Type == null)
                {
                    Log.Error(string.Format("HartConfiguration::GetCommandType:Failed to get CommandType, typeDefintion is empty for command {0}", commandTypeName));
                    return type;
                }
                type = TypeLoader.LoadType(typeDef.Type);

            }else
            {
                Log.Error(string.Format("HartConfiguration::GetCommandType:Typesections doesn't have the command type : {0} ",commandTypeName));
            }
            return type;
        }

        /// <summary>
        /// Get HART frame type  
        /// </summary>
        /// <param name="frame">frame Type for HART packet</param>
        /// <returns>HartFrameType</returns>
        public HartFrameType GetFrameType(string frame)
        {
            // Null or empty input is rejected through Guard.
            Guard.StringNotNullOrEmpty(frame, "frame");

            HartFrameType frameType = HartFrameType.Short;
            // Exact, case-sensitive match: "Long" gives Long, while anything else, including
            // "long", gives Short.
            if (frame == "Long")
            {
                frameType = HartFrameType.Long;
            }
            return frameType;
        }

        #region Dispose...

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only the two location-type lists are released here; the parameter maps and
                // command dictionaries are not cleared.
                if (this._CoilTypes != null)
                {
                    _CoilTypes.Clear();
                    _CoilTypes = null;
                }
                if (this._RegisterTypes != null)
                {
                    _RegisterTypes.Clear();
                    _RegisterTypes = null;
                }
            }

            // The base is called whether or not managed disposal was requested.
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
