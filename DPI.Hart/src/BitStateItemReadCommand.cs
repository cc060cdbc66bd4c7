/*
 * Reads items whose value is one of several configured states, each state guarded by a boolean
 * expression over Modbus-over-HART registers. Both methods look up each item's
 * BitStateCommandDefinition by name in the HART configuration. GetReadCommandParameters walks the
 * first child expression of every state and gathers the registers it refers to into the shared
 * _ModbusOverHartReadItemCollection. Read evaluates those expressions through the inherited
 * RunExpression and replaces the boolean outcome with the value of the state that holds.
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
    public class BitStateItemReadCommand : LogicalExpressionReadCommand
    {
        public BitStateItemReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public BitStateItemReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The same collection instance is emptied and refilled on every call, so it holds only
            // the registers for this call's items.
            _ModbusOverHartReadItemCollection.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    // The as-cast yields null when the name is bound to another definition type,
                    // and that case goes to the error log below.
                    BitStateCommandDefinition bitStateCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

                    if (bitStateCommandDefinition != null && bitStateCommandDefinition.Children.Count > 0)
                    {
                        foreach (StateItemDefinition stateItem in bitStateCommandDefinition.Children)
                        {
                            // Only the first child of a state is used as its guarding expression,
                            // here and in Read; a state with no children adds no registers.
                            if (stateItem.Children.Count > 0)
                            {
                                ParseExprnAndAddModbusItem(stateItem.Children.ElementAt(0) as ExpressionDefinition);
                            }
                        }

                    }
                    else
                    {
                        Log.Error(String.Format("BitStateItemReadCommand::GetModbusItemCollection: ModbusStateCommandDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Problem Reading Command Parameters",ex);
                }
            }
            return _ModbusOverHartReadItemCollection;
        }

        /// <summary>
        /// States are tried in order, and a state with no children is skipped. When none is true,
        /// the last evaluated result is returned with its status and the configured default state
        /// as its value, while the diagnostic stays Bad.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Starts Good and can only be lowered to Bad by the scan in finally.
            StatusCode returnCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // The diagnostic starts Bad and takes the expression's status only when a state
                // matches.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    BitStateCommandDefinition stateCmdDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;
                    if (stateCmdDef != null)
                    {
                        foreach (StateItemDefinition stateItem in stateCmdDef.Children)
                        {
                            if (stateItem.Children.Count > 0)
                            {
                                itemResult = base.RunExpression(stateItem.Children.ElementAt(0) as ExpressionDefinition);

                                // Convert.ToBoolean also accepts numbers, where any nonzero value
                                // counts as true.
                                if (itemResult.Value != null && Convert.ToBoolean(itemResult.Value))
                                {
                                    itemResult.Value = stateItem.Value;
                                    diagnosticInfo.StatusCode = itemResult.StatusCode;
                                    // The first true expression wins, so earlier states take
                                    // priority when several hold at once.
                                    break;
                                }
                            }
                        }
                        itemResult.Name = item.Name;
                        // A Value that is still a bool means no state matched and the last
                        // expression's false remains. For example, with states A and B both false,
                        // Value is false and becomes DefaultState.
                        if (itemResult.Value is bool)
                        {
                            itemResult.Value = stateCmdDef.DefaultState;
                        }
                    }
                    else
                    {
                        Log.Error(String.Format("BitStateItemReadCommand::Read: ModbusStateDataItemDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Failed to Configure BitStateItemReadCommand",ex);
                    // itemResult stays null if the exception came before any expression ran, so
                    // its status can only be set when one has run.
                    if (itemResult != null)
                    {
                        itemResult.StatusCode = ex.StatusCode;
                    }
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged. The item still gets its diagnostic and
                    // whatever itemResult holds, possibly null, in finally.
                    Log.ErrorException("Failed to Read BitStateItemReadCommand", ex);
                }
                finally
                {
                    // Exactly one diagnostic and one value are added per item, so both collections
                    // line up by index with itemsToRead.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                    // Rescans every value added so far. Null entries are skipped, and once any
                    // status is an error, returnCode is Bad for the rest of the call.
                    foreach (ItemValueResult _itemValueResult in values)
                    {
                        if (_itemValueResult != null && StatusCode.IsError(_itemValueResult.StatusCode))
                        {
                            returnCode = StatusCode.Bad;
                            break;
                        }
                    }
                }
            }

            return returnCode;

        }
    }
}
