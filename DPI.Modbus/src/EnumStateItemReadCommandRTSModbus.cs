/*
 * Reads items whose value is one of a set of named states, each state defined by bit fields on
 * Modbus registers. GetReadCommandParameters walks each item's state items down to their bit
 * fields and collects the distinct registers in the shared _ReadCommandParameters. Read then uses
 * the inherited GetItemValueResult to rebuild the item's number and replaces it with the Value of
 * the state item whose EnumValue matches. Items with no matching state end Bad with a null value,
 * except one named item, which keeps its raw value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    public class EnumStateItemReadCommandRTSModbus : CompositeIntegerReadCommandRTSModbus
    {
        public EnumStateItemReadCommandRTSModbus(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Goes two levels down from each requested definition: its children are
        /// StateItemDefinition entries, and their children are the bit fields whose registers are
        /// read. A ConfigurationException skips only the rest of that item.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (var item in itemsToRead)
            {
                try
                {
                    var enumStateDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    if (enumStateDataItemDef == null)
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name, String.Format("EnumStateItemReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", item.Name));
                        continue;
                    }
                    foreach (IConfigurationElement iItem in enumStateDataItemDef.GetChildren())
                    {
                        var stateItemDefinition = (StateItemDefinition)iItem;
                        AddModbusItem(stateItemDefinition, _ReadCommandParameters);
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, "Problem in Read Command Parameters:", ex);
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Results and diagnostics are added in finally, one of each per item and in request order.
        /// Per-item failures appear only in these collections; the returned status stays Good.
        /// </summary>
        public override StatusCode Read(OperationContext context,
                                        ItemCollection itemsToRead,
                                        out ItemValueResultCollection values,
                                        out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var result = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            foreach (var item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                var diagnosticInfo = new DiagnosticInfo { StatusCode = (StatusCode)StatusCode.Bad.Code };

                try
                {
                    var enumStateDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as EnumStateCommandDefinitionRTSModbus;
                    if (enumStateDataItemDef == null)
                    {
                        Log.Error(String.Format("EnumStateItemReadCommand::Read: No enum state definition found for {0}", item.Name));
                        itemResult = new ItemValueResult { Name = item.Name };
                        itemResult.StatusCode = (StatusCode)diagnosticInfo.StatusCode.Code;
                        diagnosticInfo.AdditionalInfo = string.Format("No enum state definition found for {0}", item.Name);
                        // A continue inside the try still runs the finally block, so the Bad
                        // result and its diagnostic are still added.
                        continue;
                    }

                    // The inherited method rebuilds the raw number, with mask and scaling applied,
                    // and may return Bad with no value.
                    itemResult = GetItemValueResult(enumStateDataItemDef);
                    StateItemDefinition stateItem = null;
                    if (itemResult.Value != null)
                    {
                        // Matching compares string forms, so a value of 3 matches an EnumValue
                        // whose text is "3"; the first match wins.
                        stateItem = enumStateDataItemDef.EnumStateItems?.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString()).FirstOrDefault();
                    }

                    if (enumStateDataItemDef.EnumStateItems != null && stateItem != null)
                    {
                        itemResult.Value = stateItem.Value;
                        diagnosticInfo.StatusCode = itemResult.StatusCode;

                    }
                    else if (item.Name.Equals("VA_ActuatorModeState"))
                    {
                        // For this one item, an unmatched value is only logged: the raw number and
                        // its status are kept, while the diagnostic stays Bad.
                        Log.Error(String.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}",
                            enumStateDataItemDef.Name, itemResult.Value));

                    }
                    else
                    {
                        Log.Error(String.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}",
                            enumStateDataItemDef.Name, itemResult.Value));

                        // Any other unmatched item loses its value and takes the diagnostic's Bad
                        // status.
                        itemResult.Value = null;
                        itemResult.StatusCode = (StatusCode)diagnosticInfo.StatusCode.Code;
                        diagnosticInfo.AdditionalInfo = string.Format("No Enum item found in {0} for the value {1}",
                            enumStateDataItemDef.Name, itemResult.Value);
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Error while configuring ", ex);

                    // A result already built is kept and only its status is replaced; otherwise a
                    // new named result is made, so this path never adds null.
                    if (itemResult == null)
                    {
                        itemResult = new ItemValueResult { Name = item.Name };
                    }
                    itemResult.StatusCode = (StatusCode)ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds to modbusCollection a ModbusItem for each bit field's register of one state item,
        /// skipping registers with no definition and any whose Tag is already present. Any
        /// exception is logged and stops only the remaining fields of this state item.
        /// </summary>
        private void AddModbusItem(StateItemDefinition stateItem, ModbusItemCollection modbusCollection)
        {
            try
            {
                foreach (IConfigurationElement iItem in stateItem.GetChildren())
                {
                    var bitItemDefinition = (BitItemDefinition)iItem;
                    {
                        ModbusItem modbusItem = null;
                        var commandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);

                        if (commandDefinition != null)
                        {
                            modbusItem = new ModbusItem(commandDefinition);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name, String.Format("EnumStateItemReadCommand::AddModbusItem. ModbusCommandDefinition is not found for {0} ", bitItemDefinition.Register));
                        }

                        if (modbusItem != null && modbusCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                        {
                            modbusCollection.Add(modbusItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
    }
}
