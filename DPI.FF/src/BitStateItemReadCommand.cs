namespace SOLRELIO.FF
{
    using System;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;

    /// <summary>
    /// Represents an implementation of IReadCommand which reads from a foundation fieldbus modbus device
    /// using expression modbus definitions which will result in bit-packed data.
    /// </summary>
    public class BitStateItemReadCommand : LogicalExpressionReadCommand
    {
        /// <summary>
        /// Initializes a new instance of the BitStateItemReadCommand class.
        /// </summary>
        /// <param name="dataSource">The IFFDataSource that this command is assigned to.</param>
        public BitStateItemReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Initializes a new instance of the BitStateItemReadCommand class.
        /// </summary>
        /// <param name="dataSource">The IDataSource that this command is assigned to.</param>
        /// <param name="commandDefinition">The ModbusCommandDefinition used to define this command.</param>
        /// <param name="ffDeviceConfiguration">The IFFDeviceConfiguration containing necessary information about the DataSource.</param>
        /// <param name="channel">The IChannel associated with this command.</param>
        public BitStateItemReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// This method should take the commandDefinition information or FFDataSource information needed to
        /// build the appropriate ModbusOverFFItemCollection for this data source
        /// </summary>
        /// <param name="itemsToRead">The ItemCollection containing the items to be read from the physical device.</param>
        /// <returns>The ModbusOverFFItemCollection representing the items to be read.</returns>
        public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is reused across calls, so clearing it first keeps registers from an
            // earlier request out of this one.
            this._ModbusOverFFReadItemCollection.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    // The cast yields null when the name has no definition of this type, and that
                    // case is only logged.
                    BitStateCommandDefinition bitState = this._FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

                    if (bitState != null && bitState.Children.Count > 0)
                    {
                        foreach (ElementDefinition childelement in bitState.Children)
                        {
                            // Only state rules add registers, and each rule's expression is its
                            // first child; a rule without children adds none.
                            if (childelement is StateItemDefinition && childelement.Children.Count > 0)
                            {
                                this.ParseExprnAndAddModbusItem(childelement.Children.ElementAt(0) as ExpressionDefinition);
                            }
                        }
                    }
                    else
                    {
                        Log.Error(string.Format("BitStateItemReadCommand::GetModbusItemCollection: ModbusStateCommandDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (ConfigurationException cfgex)
                {
                    // A configuration problem skips only this item. Any other exception leaves
                    // this method.
                    Log.ErrorException("Problem Reading Command Parameters", cfgex);
                }
            }

            return this._ModbusOverFFReadItemCollection;
        }

        /// <summary>
        /// This method actually causes the read on the physical device to occur.
        /// </summary>
        /// <param name="context">The OperationContext to use in this command.</param>
        /// <param name="itemsToRead">The ItemCollection containing the items to be read.</param>
        /// <param name="values">The requested ItemValueResultCollection containing the values read.</param>
        /// <param name="diagnosticInfoCollection">The DiagnosticInfoCollection containing the results of the DataSource information about this operation.</param>
        /// <returns>The StatusCode representing the result of this operation.</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode opCode = SOLRELIO.Common.StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            // Read all registers that make up any logical expressions for the specified items, and then reconstitute the values from the results
            foreach (Item item in itemsToRead)
            {
                ItemValueResult result = null;
                // Starts Bad, and only a rule that holds replaces it with that rule's status.
                DiagnosticInfo diagInfo = new DiagnosticInfo() { StatusCode = SOLRELIO.Common.StatusCode.Bad };
                
                try
                {
                    BitStateCommandDefinition bitStateDef = this._FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

                    if (bitStateDef != null)
                    {
                        // Rules run in configured order, and the first that evaluates true sets
                        // the state. If none holds, the result takes the configured default
                        // state and the diagnostic stays Bad.
                        foreach (StateItemDefinition bitStateItemDef in bitStateDef.Children.OfType<StateItemDefinition>())
                        {
                            if (bitStateItemDef.Children.Count > 0)
                            {
                                result = base.RunExpression(bitStateItemDef.Children.ElementAt(0) as ExpressionDefinition);
                                // A null value counts as the rule not holding. A nonzero number or
                                // the string "True" converts to true.
                                if (result.Value != null && System.Convert.ToBoolean(result.Value))
                                {
                                    // The reported value becomes the state's configured value
                                    // instead of the boolean test result.
                                    result.Value = bitStateItemDef.Value;
                                    diagInfo.StatusCode = result.StatusCode;
                                    break;
                                }
                            }
                        }

                        // The name is set whether or not a rule matched.
                        result.Name = item.Name;
                        if (result.Value is bool)
                        {
                            result.Value = bitStateDef.DefaultState;
                        }
                    }
                    else
                    {
                        Log.Error(string.Format("BitStateItemReadCommand::Read: ModbusStateDataItemDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (ConfigurationException cfgex)
                {
                    Log.ErrorException("Failed to Configure BitStateItemReadCommand", cfgex);
                    // The result is null when the failure came before the first expression ran.
                    if (result != null)
                    {
                        result.StatusCode = cfgex.StatusCode;
                    }

                    diagInfo = cfgex.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Failed to Read BitStateItemReadCommand", ex);
                }
                finally
                {
                    // Each item adds exactly one diagnostic and one value, Bad if nothing was
                    // produced, so both collections stay index-aligned with itemsToRead.
                    diagnosticInfoCollection.Add(diagInfo);
                    values.Add(result ?? new ItemValueResult { Name = item.Name, StatusCode = SOLRELIO.Common.StatusCode.Bad.Code });

                    foreach (ItemValueResult ivResult in values)
                    {
                        // A null entry counts as an error. Once opCode is Bad it never returns to
                        // Good.
                        if (ivResult == null || SOLRELIO.Common.StatusCode.IsError(ivResult.StatusCode))
                        {
                            opCode = SOLRELIO.Common.StatusCode.Bad;
                            break;
                        }
                    }
                }
            }

            return opCode;
        }
    }
}
