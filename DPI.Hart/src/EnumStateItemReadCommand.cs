/*
 * Reads items whose combined integer register value maps to a named state through an enumeration
 * table. GetReadCommandParameters collects into the shared _ModbusOverHartReadItemCollection the
 * registers behind the bit children of each item's states, keeping one entry per tag. Read takes
 * the integer from the inherited GetItemValueResult, finds the matching entry in EnumStateItems
 * and returns that entry's Value. Unmatched values are logged. Every item except one named item
 * then loses its value and gets a Bad status.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Definitions;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        public EnumStateItemReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public EnumStateItemReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Refills the same collection instance on each call, so it holds only the registers
            // for this call's items.
            _ModbusOverHartReadItemCollection.Clear();
            
            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusOverHartCommandDefinition modbusCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name);

                    if (modbusCommandDefinition == null)
                    {
                        // An unknown name is logged only at debug level and contributes no
                        // registers.
                        Log.Debug(String.Format("EnumStateItemReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", item.Name));
                    }
                    else
                    {
                        // The foreach casts each child to StateItemDefinition. A child of another
                        // type throws InvalidCastException, which the ConfigurationException
                        // handler below does not catch.
                        foreach (StateItemDefinition stateItem in modbusCommandDefinition.GetChildren())
                        {
                            this.AddModbusItem(stateItem, _ModbusOverHartReadItemCollection);
                        }
                    }
                }
                catch (Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Problem in Read Command Parameters:",ex);
                }
            }
            return _ModbusOverHartReadItemCollection;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Never changed, so Read returns Good; the outcome of each item is carried in values
            // and diagnostics instead.
            StatusCode returnCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            DiagnosticInfo diagnosticInfo;

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;

                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad.Code };

                try
                {
                    EnumStateCommandDefinition enumStateCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as EnumStateCommandDefinition;

                    itemResult = base.GetItemValueResult(enumStateCommandDefinition);

                    StateItemDefinition stateItem = null;
                     
                    if (itemResult.Value != null && enumStateCommandDefinition.EnumStateItems != null)
                    {
                        // Matching compares string forms, so numeric types of different widths
                        // still match: an int 3 equals a byte EnumValue of 3. With duplicate
                        // EnumValues, the first entry in table order wins.
                        stateItem = enumStateCommandDefinition.EnumStateItems.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString()).FirstOrDefault();
                    }

                    if (enumStateCommandDefinition.EnumStateItems != null && stateItem != null )
                    {
                        itemResult.Value = stateItem.Value; 
                        // Only a match lifts the diagnostic from Bad to the status of the read
                        // value.
                        diagnosticInfo.StatusCode = itemResult.StatusCode; 
                    }
                    else
                    {
                        // For this one item name, an unmatched value is logged but kept, with the
                        // status GetItemValueResult gave it, while the diagnostic stays Bad.
                        if(item.Name.Equals("VA_ActuatorModeState"))
                        {
                            Log.Error(String.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}", new object[] { enumStateCommandDefinition.Name, itemResult.Value }));
                        }
                        else
                        {
                            Log.Error(String.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}", new object[] { enumStateCommandDefinition.Name, itemResult.Value }));
                            itemResult.Value = null;
                            // Copies the diagnostic's Bad code so the value and its diagnostic
                            // agree.
                            itemResult.StatusCode = diagnosticInfo.StatusCode;
                            diagnosticInfo.AdditionalInfo = String.Format("No Enum item found in {0} for the value {1}", new object[] {enumStateCommandDefinition.Name, itemResult.Value});
                        }
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Error while configuring ", ex);
                    if (itemResult != null)
                    {
                        itemResult.StatusCode = ex.StatusCode;
                    }
                    // Replaces the Bad default with the diagnostic carried by the exception.
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    // Adds one diagnostic and one value per item. The value is null if the
                    // exception arose before GetItemValueResult returned. Exceptions of other
                    // types leave Read after these two adds.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Each child of a state is a bit whose Register names another data item. That item's
        /// definition becomes a read item in the given collection.
        /// </summary>
        private void AddModbusItem(StateItemDefinition stateItem, ModbusOverHartItemCollection modbusCollection)
        {
            foreach (BitItemDefinition item in stateItem.GetChildren())
            {
                
                ModbusOverHartItem modbusItem = null;
                
                ModbusOverHartCommandDefinition commandDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Register);

                if (commandDef != null)
                {
                        modbusItem = new ModbusOverHartItem(commandDef);
                    }
                    else
                    {
                        // A register with no definition is logged at debug level and skipped.
                        Log.Debug(String.Format("EnumStateItemReadCommand::AddModbusItem. ModbusCommandDefinition is not found for {0} ", item.Register));
                    }

                // Two bits on the same register produce a single read item, because entries are
                // compared by Tag.
                if (modbusItem != null && modbusCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                {
                    modbusCollection.Add(modbusItem);
                }
                
            }
        }
    }
}
