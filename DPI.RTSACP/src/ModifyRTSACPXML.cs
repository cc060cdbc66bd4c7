using SOLRELIO.Configuration;
using SOLRELIO.RTSACP.XML;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Copies scaling, formatter and data type from the register mapping file onto the matching
    /// "VA_" commands of the variable section; composite integer commands of a name take priority
    /// over plain commands of that name.
    /// </summary>
    internal class ModifyRTSACPXML
    {
        private const string VARIABLESECTION = "variableSection";
        private const string VA_ = "VA_";
        private const string RESERVED = "Reserved";
        private IConfiguration _RTSACPConfiguration;
        private List<IConfigurationElement> _CompositeIntegerCmdList;
        private List<IConfigurationElement> _CommandList;
        private string _RegisterMappingFilePath = string.Empty;
        private string _RegisterMapingFileName = string.Empty;
        private string _RegisterMappingSchemaFileName = string.Empty;

        public ModifyRTSACPXML(IConfiguration rtsACPConfiguration, string registerMappingFilePath, string registerMapingFileName, string registerMappingSchemaFileName)
        {
            _RTSACPConfiguration = rtsACPConfiguration;
            _RegisterMappingFilePath = registerMappingFilePath;
            _RegisterMapingFileName = registerMapingFileName;
            _RegisterMappingSchemaFileName = registerMappingSchemaFileName;
        }

        /// <summary>
        /// Changes the commands only when the mapping file (relative to the assembly folder) loads
        /// and holds at least one parameter.
        /// </summary>
        public void ModifyAttributes()
        {
            XML_Operation xml_Operation = new XML_Operation();
            // The relative path is joined by plain concatenation, so it must carry its own leading
            // directory separator.
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + _RegisterMappingFilePath;
            RegisterMapping registerMapping = xml_Operation.LoadDataFromXML(folderPath, _RegisterMapingFileName, _RegisterMappingSchemaFileName);
            // When the mapping is missing or empty, neither list is built and no command changes.
            if (registerMapping != null && registerMapping.Parameters != null && registerMapping.Parameters.Count() > 0)
            {
                AddVariableCommandsToList(_RTSACPConfiguration.GetSection(VARIABLESECTION));
                ModifyCommandAttributes(registerMapping.Parameters);
            }
        }

        private void AddVariableCommandsToList(IConfigurationElement variableElement)
        {
            // Both lists are recreated on each call, so repeated runs do not collect duplicates.
            _CompositeIntegerCmdList = new List<IConfigurationElement>();
            _CommandList = new List<IConfigurationElement>();
            foreach (var element in variableElement.Children)
            {
                if (element.Name != null && element.Name.StartsWith(VA_))
                {
                    // This check comes first, so a composite command is only ever in the composite
                    // list.
                    if (element is CompositeIntegerCommandDefinition)
                    {
                        _CompositeIntegerCmdList.Add(element);
                    }
                    else if (element is RTSACPCommandDefinition)
                    {
                        _CommandList.Add(element);
                    }
                }
            }
        }

        private void ModifyCommandAttributes(RegisterMappingParameter[] parameters)
        {
            foreach (var parameter in parameters)
            {
                // Reserved entries never change any command.
                if (parameter.Name.StartsWith(RESERVED))
                {
                    continue;
                }
                // Names match exactly and case-sensitively; every command with that name is
                // updated, not just the first.
                var commands = _CompositeIntegerCmdList.Where(x => x.Name.Equals(parameter.Name)).ToList();
                if (commands.Count == 0)
                {
                    commands = _CommandList.Where(x => x.Name.Equals(parameter.Name)).ToList();
                }
                foreach (var cmd in commands)
                {
                    // The cast requires every listed element, composite ones included, to be an
                    // RTSACPCommandDefinition, or it throws InvalidCastException.
                    RTSACPCommandDefinition cmdDefinition = (RTSACPCommandDefinition)cmd;
                    // A scaling factor of 1 or less clears both the scale and the formatter.
                    if (parameter.ScalingFactor > 1)
                    {
                        // For example, a scaling factor of 10 stores "10" together with the
                        // parameter's formatter.
                        cmdDefinition.ScalingFactor = Convert.ToString(parameter.ScalingFactor);
                        cmdDefinition.ParameterType = parameter.Formatter;
                    }
                    else
                    {
                        cmdDefinition.ScalingFactor = string.Empty;
                        cmdDefinition.ParameterType = string.Empty;
                    }
                    // An empty DataType leaves the command's data type and both converters as they
                    // were; otherwise one value sets all three.
                    if (!string.IsNullOrEmpty(parameter.DataType))
                    {
                        cmdDefinition.DataType = parameter.DataType;
                        cmdDefinition.DeviceToHostConverter = parameter.DataType;
                        cmdDefinition.HostToDeviceConverter = parameter.DataType;
                    }
                }
            }
        }
    }
}
