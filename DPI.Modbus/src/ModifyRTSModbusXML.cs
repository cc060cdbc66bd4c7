/*
 * Updates command definitions in an already loaded Modbus configuration from a register mapping
 * XML file. ModifyAttributes loads the mapping from a folder under the executing assembly. When
 * the mapping has parameters, it collects the VA_-prefixed composite integer and plain command
 * definitions of the variable section into two static lists. Each mapping parameter's scaling,
 * formatter and data type are then applied to the commands with the same name. The changes are
 * made in place on the configuration's element objects.
 */
using SOLRELIO.Configuration;
using SOLRELIO.RTSACP.XML;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SOLRELIO.Modbus
{
   internal class ModifyRTSModbusXML
   {
       private IConfiguration RTSModbusConfiguration;
       private const string VARIABLESECTION = "variableSection";
       private const string VA_ = "VA_";
       private const string RESERVED = "Reserved";
       /// <summary>
       /// These lists are static, so all instances share them. AddVariableCommandsToList replaces
       /// both on every call, and ModifyCommandAttributes reads them, so they must be filled first.
       /// </summary>
       private static List<IConfigurationElement> _RTSModbusCompositeIntegerCmdList;
       private static List<IConfigurationElement> _RTSModbusCommandList;
       private string _RegisterMappingFilePath = string.Empty;
       private string _RegisterMapingFileName = string.Empty;
       private string _RegisterMappingSchemaFileName = string.Empty;

       public ModifyRTSModbusXML(IConfiguration RTSModbusConfiguration, string RegisterMappingFilePath, string RegisterMapingFileName, string RegisterMappingSchemaFileName)
       {
           this.RTSModbusConfiguration = RTSModbusConfiguration;
           this._RegisterMappingFilePath = RegisterMappingFilePath;
           this._RegisterMapingFileName = RegisterMapingFileName;
           this._RegisterMappingSchemaFileName = RegisterMappingSchemaFileName;
       }

       public void ModifyAttributes()
       {
           XML_Operation xml_Operation = new XML_Operation();
           // This is plain string concatenation, not Path.Combine, so the configured path needs
           // its own leading separator to name a subfolder.
           string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + _RegisterMappingFilePath;
           RegisterMapping registerMapping = xml_Operation.LoadDataFromXML(folderPath, _RegisterMapingFileName, _RegisterMappingSchemaFileName);
           // A null mapping or an empty parameter list leaves the configuration untouched.
           if (registerMapping != null && registerMapping.Parameters != null && registerMapping.Parameters.Count() > 0)
           {
               //Load RTS Modbus XML
               AddVariableCommandsToList(RTSModbusConfiguration.GetSection(VARIABLESECTION));
               ModifyCommandAttributes(registerMapping.Parameters);
           }
       }

       private void AddVariableCommandsToList(IConfigurationElement variableElement)
       {
           _RTSModbusCompositeIntegerCmdList = new List<IConfigurationElement>();
           _RTSModbusCommandList = new List<IConfigurationElement>();
           foreach (var element in variableElement.Children)
           {
               // Only names starting with VA_ are considered. The composite type is tested first,
               // so an element that matches both checks goes into the composite list.
               if (element.Name != null && element.Name.StartsWith(VA_))
               {
                   if (element is SOLRELIO.Modbus.CompositeIntegerCommandDefinitionRTSModbus)
                   {
                       _RTSModbusCompositeIntegerCmdList.Add(element);
                   }
                   else if (element is SOLRELIO.Modbus.ModbusCommandDefinition)
                   {
                       _RTSModbusCommandList.Add(element);
                   }
               }
           }
       }

       private void ModifyCommandAttributes(RegisterMappingParameter[] Parameters)
       {
           // When no composite integer or plain commands exist, nothing is changed.
           if (_RTSModbusCompositeIntegerCmdList.Count > 0 || _RTSModbusCommandList.Count > 0)
           {
               foreach (var Parameter in Parameters)
               {
                   // Parameters whose names start with Reserved are skipped. Matching uses the
                   // exact name, and the plain command list is searched only when no composite
                   // command has that name.
                   if (!Parameter.Name.StartsWith(RESERVED))
                   {
                       var RTSModbusCmd = _RTSModbusCompositeIntegerCmdList.Where(x => x.Name.Equals(Parameter.Name)).ToList();
                       if (RTSModbusCmd.Count == 0)
                       {
                           RTSModbusCmd = _RTSModbusCommandList.Where(x => x.Name.Equals(Parameter.Name)).ToList();
                       }
                       foreach (var cmd in RTSModbusCmd)
                       {
                           // The cast requires every matched element, composite ones included, to
                           // be a ModbusCommandDefinition.
                           SOLRELIO.Modbus.ModbusCommandDefinition cmdDefinition = (SOLRELIO.Modbus.ModbusCommandDefinition)cmd;
                           // A factor above 1 is stored as text together with its formatter. A
                           // factor of 1 or less, such as 0 or 1, clears both fields.
                           if (Parameter.ScalingFactor > 1)
                           {
                               cmdDefinition.ScalingFactor = Convert.ToString(Parameter.ScalingFactor);
                               cmdDefinition.ParameterType = Parameter.Formatter;
                           }
                           else
                           {
                               cmdDefinition.ScalingFactor = string.Empty;
                               cmdDefinition.ParameterType = string.Empty;
                           }
                           // An empty DataType leaves the type and both converters as they were.
                           // Otherwise all three take the same value.
                           if (!string.IsNullOrEmpty(Parameter.DataType))
                           {
                               cmdDefinition.DataType = Parameter.DataType;
                               cmdDefinition.DeviceToHostConverter = Parameter.DataType;
                               cmdDefinition.HostToDeviceConverter = Parameter.DataType;
                           }
                       }
                   }
               }
           }
       }
   }
}
