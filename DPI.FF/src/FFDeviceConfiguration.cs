/*
 * Loads an FF device configuration file and indexes its command definitions so that commands and
 * their parameters can be found by name. Initialize walks commandSection and then modbusSection,
 * and AddCommandTag routes each child. Plain command definitions are stored together with their
 * request and reply parameter lists. Modbus-over-FF definitions are stored with their Type taken
 * from ReadCommand. The read and write parameter maps tie each parameter object to its command
 * name, so an item name leads to a command name, and GetCommandByName then builds a live FFCommand
 * through typeSection. The lookup methods read only what Initialize has indexed, so until it has
 * run they return empty strings, empty collections or null.
 */
using System.Collections.Generic;
using SOLRELIO.Data;
using SOLRELIO.Core;
using SOLRELIO.Configuration;
using System.Linq;
using System;
using SOLRELIO.Common;
using SOLRELIO.Util;
namespace SOLRELIO.FF
{
    public class FFDeviceConfiguration:SOLRELIO.Configuration.Configuration, IFFDeviceConfiguration
    {
        /// <summary>
        /// Path of the configuration file. It is set by the path constructor and by Load.
        /// </summary>
        public string ConfigurationPath
        {
            get;
            set;
        }
        /// <summary>
        /// _CommandTagCollection - Contains all Command Defintion (Name,CommandDefinition)
        /// </summary>
        private Dictionary<string, FFCommandDefinition> _CommandTagCollection = new Dictionary<string, FFCommandDefinition>();

        /// <summary>
        /// _WriteParamCmdMap - Contains all bitmask variable mapped to Command name (BitmaskVariable,Command)
        /// </summary>
        private ParameterCollection _WriteParamCmdMap = new ParameterCollection();
        /// <summary>
        /// _WriteCommandDictionary - Contains list of parameter of each Command concatanated with Command Name (Parameter List,Command)
        /// </summary>       
        private CommandDictionary _WriteCommandDictionary = new CommandDictionary();


        ///// <summary>
        ///// _ReadParamCmdMap - Contains all bitmask variable mapped to Command name (BitmaskVariable,Command)
        ///// </summary>
        private ParameterCollection _ReadParamCmdMap = new ParameterCollection();
        ///// <summary>
        ///// _ReadCommandsDictionary - Contains list of parameter of each Command concatanated with Command Name (Parameter List,Command)
        ///// </summary>       
        private CommandDictionary _ReadCommandDictionary = new CommandDictionary();
        /// <summary>
        /// Data source passed, together with its Channel, into every command that GetCommandByName
        /// constructs. Only the FFDataSource constructor sets it.
        /// </summary>
        IFFDataSource _DataSource;
        /// <summary>
        /// Coil Types
        /// </summary>
        List<LocationType> _CoilTypes = new List<LocationType>() { LocationType.Coil, LocationType.InputBit };
        /// <summary>
        /// Register Types
        /// </summary>
        List<LocationType> _RegisterTypes = new List<LocationType>() { LocationType.HoldingRegister, LocationType.InputRegister };


        public FFDeviceConfiguration()
            : base()
        {
        }
        /// <summary>
        /// Records only the path; this constructor reads nothing itself.
        /// </summary>
        public FFDeviceConfiguration(string configurationPath)
        {
            ConfigurationPath = configurationPath;
        }
        /// <summary>
        /// Binds the configuration to a data source so that GetCommandByName can hand it to the
        /// commands it creates.
        /// </summary>
        public FFDeviceConfiguration(FFDataSource dataSource)
            : base()
        {
            _DataSource = (IFFDataSource)dataSource;
        }

        /// <summary>
        /// commandSection is indexed first and modbusSection second, and both feed the same
        /// _CommandTagCollection. A name used in both sections therefore makes Dictionary.Add throw
        /// ArgumentException when the second one is added, and indexing stops at that point.
        /// </summary>
        public override void Initialize()
        {
            AddConfigurationElements("commandSection");
            AddConfigurationElements("modbusSection");
        }
        
         /// <summary>
        /// Add Confiuration Elements to their respective collection
        /// </summary>
        /// <param name="strSectionName">Section Name</param>
        private void AddConfigurationElements(string sectionName)
        {
            //Get the section
            IConfigurationElement configurationElement = GetElement(sectionName);

            // A missing or childless section is skipped without logging, so a file without
            // modbusSection still initializes.
            if ((configurationElement == null) || (configurationElement.Children.Count == 0))
                return;
            foreach (IConfigurationElement elem in configurationElement.Children)
            {
                // Null children are skipped; every other child goes through the type checks in
                // AddCommandTag.
                if (elem != null)
                {
                    //Add CommandTag to Command Collection
                    AddCommandTag(elem);
                }
            }
        }

        /// <summary>
        /// Add CommandTag to CommandTagCollection
        /// </summary>
        /// <param name="e">Command Configuration Element</param>
        private void AddCommandTag(IConfigurationElement commandDefinition)
        {
            if (commandDefinition == null)
                return;

            // Only the two command definition types are indexed. Any other element is logged as an
            // error and dropped, so GetCommandByName will report it as not defined.
            if (!(commandDefinition is FFCommandDefinition) && !(commandDefinition is ModbusOverFFCommandDefinition))
            {
                Log.Error(string.Format("FFConfiguration::AddCommandTag:Definition {0} is not FFCommandDefinition type", commandDefinition.Name));
                return;
            }

            // The Modbus test must come first. A Modbus definition is stored in the
            // FFCommandDefinition dictionary, so it is an FFCommandDefinition as well, and without
            // this test it would take the request/reply path.
            if (commandDefinition is ModbusOverFFCommandDefinition)
            {
                AddModbusOverFFCommandDefinitions(commandDefinition as ModbusOverFFCommandDefinition);
                return;
            }
            AddFFCommandDefinitions(commandDefinition as FFCommandDefinition);
        }

        /// <summary>
        /// Scans the definition's children. A child holding a Request or Reply element starts
        /// indexing of the write list, the read list or both. Any other child is treated as a list
        /// of error definitions keyed by Code. The definition itself is registered last, under its
        /// Name.
        /// </summary>
        private void AddFFCommandDefinitions(FFCommandDefinition commandDefinition)
        {
            FFCommandDefinition cmdDefinition = commandDefinition;

            //e is request or reply element
            foreach (SOLRELIO.Configuration.ConfigurationElement reqReplyItem in  cmdDefinition.Children)
            {
                if (reqReplyItem == null)
                    continue;

                if (reqReplyItem.ContainsElement("Request") || reqReplyItem.ContainsElement("Reply"))
                {

                    // Both builders receive the whole command definition, not this child, and look
                    // up its Transaction element themselves.
                    if (reqReplyItem.GetElement("Request") is ConfigurationElement)
                    {
                        AddToWriteCommandDictionary(cmdDefinition);

                    }
                    if (reqReplyItem.GetElement("Reply") is ConfigurationElement)
                    {
                        AddToReadCommandDictionary(cmdDefinition);

                    }
                }
                else
                {
                    foreach (IConfigurationElement childDef in reqReplyItem.Children)
                    {
                        // This is a direct cast, so a child that is not an ErrorDefinition throws
                        // InvalidCastException instead of being skipped. The null check only
                        // catches null entries.
                        SOLRELIO.Common.ErrorDefinition  errorDef = (SOLRELIO.Common.ErrorDefinition)childDef;
                        if (errorDef != null)
                            cmdDefinition.CommandStatus.Add((errorDef).Code, errorDef);

                    }
                }
            }

            // Dictionary.Add throws ArgumentException on a duplicate Name.
            _CommandTagCollection.Add(cmdDefinition.Name, cmdDefinition);
        }

        /// <summary>
        /// Registers the definition without indexing any request or reply parameters.
        /// </summary>
        private void AddModbusOverFFCommandDefinitions(ModbusOverFFCommandDefinition commandDefinition)
        {
            ModbusOverFFCommandDefinition cmdDefinition = commandDefinition as ModbusOverFFCommandDefinition;
            if (cmdDefinition != null)
            {
                // GetCommandByName resolves Type through typeSection, so copying ReadCommand here
                // makes it build the class named by ReadCommand for this entry.
                cmdDefinition.Type = cmdDefinition.ReadCommand;
                _CommandTagCollection.Add(cmdDefinition.Name, cmdDefinition);
            }
        }

        /// <summary>
        /// Builds the parameter list from Transaction/Request and maps each new FFParameter to the
        /// command name for write lookups. Unlike the read builder, it registers the list even when
        /// Request has no children, so GetRequestCollection then returns an empty list rather than
        /// null.
        /// </summary>
        private void AddToWriteCommandDictionary(IConfigurationElement commandDefinition)
        {
          List<IParameter> _ParamList = new List<IParameter>();
          
            IConfigurationElement e = commandDefinition.GetElement("Transaction");
            // A command without a Transaction element is logged at debug level and gets no write
            // entry; the checks that follow behave the same way.
            if (e == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Command Element doesn't have Transaction Tag, failed to add command to dictionary for the command {0}.",commandDefinition.Name));
                return;
            }
            
            ConfigurationElement transaction = e as ConfigurationElement;
            if (transaction == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Configuration element is not a valid transaction element of commmand {0}.", commandDefinition.Name));
                return;
            }
            //e is request or reply element
            IConfigurationElement reqReplyCollection = transaction.GetElement("Request");

            if (reqReplyCollection == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Command {0} transaction doesn't have the child parameter defintions.",commandDefinition.Name));
                return;
            }

            ConfigurationElement reqRepElement = reqReplyCollection as ConfigurationElement;
            if (reqRepElement == null)
                return;

            // The foreach casts each child to FFParamDefinition, so a child of any other type
            // throws InvalidCastException.
            foreach (FFParamDefinition fieldParam in reqRepElement.Children)
            {
                // Copies each attribute of the definition into a runtime FFParameter. The same
                // object becomes a member of the command's list and a key of _WriteParamCmdMap.
                FFParameter param = new FFParameter(fieldParam.Name, fieldParam.DataType, fieldParam.Length)
                {
                    Bitmask = fieldParam.Bitmask,
                    ShiftLeft = fieldParam.ShiftLeft,
                    ShiftRight = fieldParam.ShiftRight,
                    Value = fieldParam.Value,
                    Group = fieldParam.Group,
                    Position = fieldParam.Position,
                    SubIndex = fieldParam.SubIndex,
                    IsConstantParam = fieldParam.IsConstantParam,
                    BitLength = fieldParam.BitLength,
                    BitPosition = fieldParam.BitPosition,
                    ProcessItemName = fieldParam.ProcessItemName,
                    ScalingFactor = fieldParam.ScalingFactor,
                    Operation = fieldParam.Operation,
                    DDItemName = fieldParam.DDItemName
                };
                _ParamList.Add(param);
                _WriteParamCmdMap.Add(param, commandDefinition.Name);
            }

            _WriteCommandDictionary.Add(commandDefinition.Name, _ParamList);
        }

        /// <summary>
        /// Add Command parameter to Read Command dictionary
        /// </summary>
        /// <param name="commandDefinition"></param>
        private void AddToReadCommandDictionary(IConfigurationElement commandDefinition)
        {
            // A null definition is logged and ignored. The other early returns below likewise
            // leave the command with no read entry.
            if (commandDefinition == null)
            {
                Log.Debug("FFDeviceConfiguration :: AddToReadCommandDictionary : FF Command Definition is null");
                return;
            }
            IConfigurationElement e = commandDefinition.GetElement("Transaction");

            if(e == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Command Element doesn't have Transaction Tag, failed to add command to dictionary for the command {0}.", commandDefinition.Name));
                return;
            }

            ConfigurationElement transaction = e as ConfigurationElement;
            if(transaction == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Configuration element is not a valid transaction element of commmand {0}.", commandDefinition.Name));
                return;
            }
            //e is request or reply element
            IConfigurationElement reqReplyCollection = transaction.GetElement("Reply");


            if (reqReplyCollection == null)
            {
                Log.Debug(string.Format("FFConfiguration::AddToReadCommandDictionary:Command {0} transaction doesn't have the child parameter defintions.",commandDefinition.Name));
                return;
            }

            ConfigurationElement reqRepElement = reqReplyCollection as ConfigurationElement;
            if (reqRepElement == null)
                return;

            // A new list for each command, so no two commands share a parameter list.
            List<IParameter> _ParamList = new List<IParameter>();
            foreach (FFParamDefinition fieldParam in reqRepElement.Children)
            {
                FFParameter param = new FFParameter(fieldParam.Name, fieldParam.DataType, fieldParam.Length)
                {
                    Bitmask = fieldParam.Bitmask,
                    ShiftLeft = fieldParam.ShiftLeft,
                    ShiftRight = fieldParam.ShiftRight,
                    Value = fieldParam.Value,
                    Group = fieldParam.Group,
                    Position = fieldParam.Position,
                    SubIndex = fieldParam.SubIndex,
                    IsConstantParam = fieldParam.IsConstantParam,
                    BitLength = fieldParam.BitLength,
                    BitPosition = fieldParam.BitPosition,
                    ProcessItemName =fieldParam.ProcessItemName,
                    ScalingFactor = fieldParam.ScalingFactor,                    
                    Operation = fieldParam.Operation,
                    DDItemName = fieldParam.DDItemName
                };
             
                _ParamList.Add(param);
                // The parameter object is the key and the command name is the value;
                // GetReadCommandName and GetReadDDParameter search these keys by Name.
                _ReadParamCmdMap.Add(param, commandDefinition.Name);

            }            
            // The list is registered only when Reply produced at least one parameter. A command
            // with an empty Reply is therefore absent from the read dictionary: GetReadParameters
            // returns an empty collection for it and GetResponseCollection returns null.
            if (_ParamList.Count > 0)
                _ReadCommandDictionary.Add(commandDefinition.Name, _ParamList);
        }

        /// <summary>
        /// Laod Configuration file
        /// </summary>
        /// <param name="configurationPath">Configuration file path</param>
        /// <returns> True </returns>
        public override bool Load(string configurationPath)
        {
            // The path is stored before loading, so ConfigurationPath names the file just loaded
            // whatever base.Load returns.
            ConfigurationPath = configurationPath;
            return base.Load(ConfigurationPath);
        }

        /// <summary>
        /// Get DataItem Defintion by Name
        /// </summary>
        /// <param name="name">DataItem Name</param>
        /// <returns>return IConfigurationElement</returns>
        public ModbusOverFFCommandDefinition GetDataItemDefinition(string name)
        {
            // Looks the name up in the loaded modbusSection, not in the index that Initialize
            // built. An exception from the lookup is logged and becomes null, and a miss is logged
            // at debug level.
            Section dataitemSection = GetSection("modbusSection");
            ModbusOverFFCommandDefinition di = null;
            try
            {
                if (dataitemSection != null)
                {
                    di = dataitemSection.GetElement(name) as ModbusOverFFCommandDefinition;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to get ModbusSection Element", ex);
            }
            if (di == null)
                Log.Debug(string.Format("Failed to get ModbusSection Element for {0}", name));
            return di;
        }
        /// <summary>
        /// Get TaskDefinition
        /// </summary>
        /// <param name="taskName">Task Name</param>
        /// <returns>Returns TaskDefintion</returns>
        public TaskDefinition GetTaskDefinition(string taskName)
        {
            // A missing taskSection is logged as an error and gives null. An element that is not a
            // TaskDefinition also gives null through the as cast.
            Section taskSection = GetSection("taskSection");
            if (taskSection == null)
            {
                Log.Error("Could not find taskSection in configuration");
                return null;
            }
            return taskSection.GetElement(taskName) as TaskDefinition;
        }

        /// <summary>
        /// Get Read Command name by ItemName from _CommandParameterMap
        /// </summary>
        /// <param name="itemName">Item Name</param>
        /// <returns></returns>
        public string GetReadCommandName(string itemName)
        {
            // The not-found result for empty input or an unknown item is an empty string, not
            // null.
            string strCmdName = string.Empty;
            if (string.IsNullOrEmpty(itemName))
            {
                return strCmdName;
            }
            // Linear scan of the read parameter keys by Name. If several commands read a parameter
            // with the same name, the first key enumerated wins.
            IParameter param = _ReadParamCmdMap.Keys.Where(x => x.Name == itemName).FirstOrDefault<IParameter>();
            if (param == null)
            {
                return strCmdName;
            }
            strCmdName = _ReadParamCmdMap[param];
            return strCmdName;
        }



        /// <summary>
        /// Get Command definition 
        /// </summary>
        /// <param name="commandName">Command Name</param>
        /// <returns>IConfigurationElement Command</returns>
        public FFCommand GetCommandByName(string commandName)
        {
            // Every call builds a new command instance; nothing is cached.
            FFCommand ffcmd = null;
            if (_CommandTagCollection.ContainsKey(commandName))
            {
                FFCommandDefinition commandDef = _CommandTagCollection[commandName];
                // Type names a typeSection entry, and when Type is empty, Value is used as the
                // entry name instead. For example, a definition with an empty Type and a Value of
                // X resolves typeSection element X and loads the type it names.
                Type type = (string.IsNullOrEmpty(commandDef.Type)) ? GetCommandType(commandDef.Value) : GetCommandType(commandDef.Type);

                if (type == null)
                {
                    Log.Error(string.Format("FFConfiguration::GetCommandByName: Command Type is null for command {0}", commandName));
                    return ffcmd;
                }

                try
                {
                    // The command class needs a public constructor taking the data source, the
                    // definition, this configuration and the channel, in that order. If no such
                    // constructor exists, or if it throws, the catch below logs the failure and
                    // the method returns null.
                    object cmd = Activator.CreateInstance(type, new object[] { _DataSource, commandDef, this, _DataSource.Channel });
                    if (cmd != null && cmd is FFCommand)
                    {
                        ffcmd = cmd as FFCommand;
                        // A command whose own Initialize returns false is dropped and null is
                        // returned.
                        if (!ffcmd.Initialize())
                        {
                            Log.Error(string.Format("FFConfiguration::GetCommandByName:Failed to initialize the command {0}",commandName));
                            return null;
                        }
                    }
                    else
                    {
                        // An instance that is not an FFCommand is logged, and ffcmd stays null.
                        Log.Error(string.Format("FFConfiguration::GetCommandByName:Created command instance of command {0} is not a HartCommmand",commandName));
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException(string.Format("FFConfiguration::GetCommandByName:Failed to create instance for Command {0}",commandName), ex);
                }
            }
            else
            {
                // An unknown name is logged as an error and gives null.
                Log.Error(string.Format("FFConfiguration::GetCommandByName:Command {0} is not defined or not available in CommanDictionary",commandName));
            }
            return ffcmd;
        }
        /// <summary>
        /// Gets the read only parameters of a command 
        /// </summary>
        /// <param name="commandName">Command string commandName.</param>
        /// <returns>ItemCollection</returns>
        public ItemCollection GetReadParameters(string commandName)
        {
            // The Item objects carry only the parameter names. An unknown command gives an empty
            // collection, never null.
            ItemCollection iCollection = new ItemCollection();
            if (!_ReadCommandDictionary.ContainsKey(commandName))
            {
                Log.Debug(string.Format("{0} command name is not present in read command dictionary",commandName));
                return iCollection;
            }

            foreach (IParameter item in (_ReadCommandDictionary[commandName]))
            {
                iCollection.Add(new Item(item.Name));
            }
            return iCollection;
        }

        /// <summary>
        /// Get DDParameter name from ReadCommandDictionary by Parameter Name
        /// </summary>
        /// <param name="ddParam"></param>
        /// <returns>returns parameter name</returns>
        public string GetReadDDParameter(string ddParam)
        {
            string strDDCmdName = string.Empty;

            // Finds the read parameter by name and returns its DDItemName, or an empty string when
            // the name is unknown. The as cast holds because the read builder stores only
            // FFParameter objects.
            IParameter param = _ReadParamCmdMap.Keys.Where(x => x.Name == ddParam).FirstOrDefault<IParameter>();
            if (param == null)
            {
                return strDDCmdName;
            }
            strDDCmdName = (param as FFParameter).DDItemName;
            return strDDCmdName;
         
        }

        /// <summary>
        /// Get DDParameter name from Write Command Dictionary by Parameter Name
        /// </summary>
        /// <param name="ddParam"></param>
        /// <returns>returns parameter name</returns>
        public string GetWriteDDParameter(string ddParam)
        {
            string strDDCmdName = string.Empty;
            // Write-side counterpart of GetReadDDParameter; it searches _WriteParamCmdMap instead.
            IParameter param = _WriteParamCmdMap.Keys.Where(x => x.Name == ddParam).FirstOrDefault<IParameter>();
            if (param == null)
            {
                return strDDCmdName;
            }
            strDDCmdName = (param as FFParameter).DDItemName;
            return strDDCmdName;
        }

        /// <summary>
        /// Get Command Type from Configuration
        /// </summary>
        /// <param name="commandName">Command Name</param>
        /// <returns>CommandType</returns>
        public Type GetCommandType(string commandName)
        {
            // Returns null in four cases: typeSection is missing, the name is not in it, the
            // element is not a TypeDefinition, or the element has no Type. In every other case it
            // returns the result of TypeLoader.LoadType.
            Type cmdType = null;
            //Get the section
            Section typeSection = GetSection("typeSection");
            if (typeSection == null)
                return cmdType;
            if (typeSection.ContainsElement(commandName))
            {
                TypeDefinition typeDef = typeSection.GetElement(commandName) as TypeDefinition;
                if (typeDef == null || typeDef.Type == null)
                {
                    return cmdType;
                }
                cmdType = TypeLoader.LoadType(typeDef.Type);
                return cmdType;
            }
            else
            {
                Log.Debug(string.Format("FFDeviceConfiguration::GetCommandType:Typesections doesn't have the command type : {0} ",commandName));
                return cmdType;
            }

        }

        /// <summary>
        /// Get Response Command Parameter collection
        /// </summary>
        /// <param name="commandName">Hart Command Name</param>       
        /// <returns>ParameterCollection</returns>
        public List<IParameter> GetResponseCollection(string commandName)
        {
           // Returns null, not an empty list, for an empty name or for a command with no read
           // entry, so callers must check for null.
           List<IParameter> paramList = null ;
           if (string.IsNullOrEmpty(commandName))
           {
               Log.Debug("FFConfiguration::GetResponseCollection:Failed to get the response collection, commandName argument is empty");
               return paramList;
           }           
            

            if (!_ReadCommandDictionary.TryGetValue(commandName, out paramList))
            {
                Log.Debug(string.Format( "FFConfiguration::GetResponseCollection:Unable to get the Response ParameterCollection for the command {0}" ,commandName));
                return paramList;
            }
            return paramList;
        }

        /// <summary>
        /// Gets the read write write only parameters of a command
        /// </summary>
        /// <param name="commandName">Write command of Hart Device</param>
        /// <returns>ParameterCollection</returns>
        public List<IParameter> GetRequestCollection(string commandName)
        {
            // Same contract as GetResponseCollection, but it reads the write dictionary and logs
            // misses as errors rather than at debug level.
            List<IParameter> paramList = null;
            if (string.IsNullOrEmpty(commandName))
            {
                Log.Error("FFDeviceConfiguration::GetRequestCollection:Failed to get the Request collection, commandName argument is empty");
                return paramList;
            }
           

            if (!_WriteCommandDictionary.TryGetValue(commandName, out paramList))
            {
                Log.Error(string.Format("FFDeviceConfiguration::GetRequestCollection:Unable to get the Request ParameterCollection for the command {0}", commandName));
                return paramList;
            }

            return paramList;

        }

        /// <summary>
        /// Gets the write command name from
        /// </summary>
        /// <param name="itemName">Parameter Name</param>
        /// <returns>Write command name</returns>
        public string GetWriteCommandName(string itemName)
        {
            // Write-side counterpart of GetReadCommandName: the same first-match scan by Name,
            // over the write parameter keys.
            string strCmdName = string.Empty;
            if (string.IsNullOrEmpty(itemName))
            {
                return strCmdName;
            }
            IParameter param = _WriteParamCmdMap.Keys.Where(x => x.Name == itemName).FirstOrDefault<IParameter>();

            if (param == null)
            {
                return strCmdName;
            }
            strCmdName = _WriteParamCmdMap[param];
            return strCmdName;
        }
    }
}
