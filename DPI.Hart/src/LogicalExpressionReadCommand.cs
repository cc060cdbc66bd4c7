/*
 * Reads boolean items defined by an expression tree whose leaves compare registers or test their
 * bits. GetReadCommandParameters walks the first child expression of each item and adds one read
 * item per distinct register to the shared _ModbusOverHartReadItemCollection. Read turns that
 * expression into a LINQ expression through the inherited BuildExpression, compiles it to a
 * Func<bool> and runs it. GetBitValue answers bit tests from the register results in
 * _ItemResultCollection. BitStateItemReadCommand reuses RunExpression and
 * ParseExprnAndAddModbusItem for its own state expressions.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;


namespace SOLRELIO.HART
{
    public class LogicalExpressionReadCommand : ModbusOverHartReadCommand
    {
        public LogicalExpressionReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public LogicalExpressionReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {

            // The collection is shared across calls and is emptied so it reflects only the current
            // items.
            _ModbusOverHartReadItemCollection.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    LogicalExpressionCommandDefinition logicalExpressionCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;

                    if (logicalExpressionCommandDefinition != null)
                    {
                        // Only the first child of the definition is treated as the root of the
                        // expression tree.
                        ExpressionDefinition expressionDefinition = logicalExpressionCommandDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                        ParseExprnAndAddModbusItem(expressionDefinition);

                    }
                    else
                    {
                        // An item bound to another definition type is logged and adds no
                        // registers.
                        Log.Error(String.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", item.Name));
                    }
                }
                catch (Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Error while Configuring in LogicalExpressionReadCommand", ex);
                }
            }

            return _ModbusOverHartReadItemCollection;
        }


        /// <summary>
        /// Adds one value and one diagnostic per item, in finally. An item that is not a
        /// logical-expression definition gets a Bad value and a Bad diagnostic without a log
        /// entry.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnCode = StatusCode.Good;
            values = new ItemValueResultCollection();

            // The capacity is preset to the item count, since exactly one diagnostic is added per
            // item.
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };

                try
                {
                    LogicalExpressionCommandDefinition logicalExpressionCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    if (logicalExpressionCommandDefinition != null)
                    {
                        ExpressionDefinition expressionDefinition = logicalExpressionCommandDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                        // RunExpression reports evaluation failures as a Bad result rather than by
                        // throwing, so in that case the diagnostic becomes Bad through the next
                        // lines.
                        itemResult = RunExpression(expressionDefinition);
                        itemResult.Name = item.Name;
                        diagnosticInfo.StatusCode = itemResult.StatusCode;
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Exception occurred while calculating LogicalExpressionCommandDefinition", ex);
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    // A null result is replaced by a Bad placeholder named after the item, so no
                    // slot in values is null here.
                    values.Add(itemResult ?? new ItemValueResult { Name = item.Name, StatusCode = StatusCode.Bad.Code });
                    // Once any value added so far has an error status, returnCode stays Bad for
                    // the rest of the call.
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


        /// <summary>
        /// Builds, compiles and runs the expression on each call. On success, Value holds the
        /// boolean, the status is Good and the timestamp is local time. Any exception is logged,
        /// and the result keeps its Bad status with a null Value. A null expression returns null
        /// instead of a result.
        /// </summary>
        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            ItemValueResult itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code };
            try
            {
                Expression expression = BuildExpression(expressionDefinition);
                if (expression == null) return null;

                // Expression.Lambda<Func<bool>> throws ArgumentException when the body is not of
                // type bool, and the catch below reports that as the Bad result.
                Expression<Func<bool>> lambdaExpression = Expression.Lambda<Func<bool>>(expression);
                Func<bool> function = lambdaExpression.Compile();

                itemValueResult.Value = function();
                itemValueResult.StatusCode = StatusCode.Good.Code;
                itemValueResult.Timestamp = DateTime.Now;
                itemValueResult.TimestampSpecified = true;
                // No quality is reported, only status and timestamp.
                itemValueResult.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.ErrorException("Error captured in RunExpression ", ex);
            }
            return itemValueResult;
        }

        /// <summary>
        /// The node is added if it is a comparison. Each child is added directly if it is a
        /// comparison; otherwise the child's own children are walked recursively. For And(Cmp R1,
        /// Or(Cmp R2, Cmp R1)), R1 is added from the And level and R2 through the Or's children,
        /// and the second R1 is dropped as a duplicate.
        /// </summary>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition expressionDefinition)
        {
            if (expressionDefinition is ComparisionExpressionDefinition)
            {
                this.AddModbusItem(expressionDefinition as ComparisionExpressionDefinition);
            }

            expressionDefinition.Children.ToList().ForEach(C => 
                {
                    if (C is ComparisionExpressionDefinition)
                    {
                        this.AddModbusItem(C as ComparisionExpressionDefinition);
                    }
                    else
                    {
                        C.Children.ToList().ForEach(E =>
                        {
                            this.ParseExprnAndAddModbusItem(E as ExpressionDefinition);   
                        });
                    }
                });
        }

        private void AddModbusItem(ComparisionExpressionDefinition comparisionExpressionDefinition)
        {
            ModbusOverHartItem modbusOverHartItem = null;

            // The comparison's Register is itself a data item name, looked up like any other item.
            ModbusOverHartCommandDefinition modbusCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(comparisionExpressionDefinition.Register);

            if (modbusCommandDefinition != null)
            {
                    modbusOverHartItem = new ModbusOverHartItem(modbusCommandDefinition);
                }
                else
                {
                    Log.Error(String.Format("LogicalExpressionReadCommand::ModbusOverHartItem: ModbusDataItemDefinition is not found for {0}", comparisionExpressionDefinition.Register));
                    // An undefined register adds nothing, so comparisons on it have no value
                    // fetched for them.
                    return;
                }

            // Adds a register once, however many comparisons refer to it, by comparing Tags.
            if (_ModbusOverHartReadItemCollection.Find(p => p.Tag == modbusOverHartItem.Tag) == null)
            {
                _ModbusOverHartReadItemCollection.Add(modbusOverHartItem);
            }
        }

        //Finds the bit value of the corresponding register
        protected override bool GetBitValue(BitEqualExpressionDefinition bitEqualExpressionDefinition)
        {
            // Returns false when the register has no result or its value is null.
            bool bitValue = false ;
            // Takes the first result whose Name exactly equals the register name.
            ItemValueResult itemValueResult = _ItemResultCollection.Where(I => I.Name == bitEqualExpressionDefinition.Register).FirstOrDefault();

            if (itemValueResult == null || itemValueResult.Value == null) return bitValue;

            byte[] bytes;
            BitArray bitArray;

            if (itemValueResult.Value is byte[])
            {
                bytes = (itemValueResult.Value as byte[]);
                // The bytes are reversed, so the first byte is the most significant. For example,
                // {0x01, 0x00} becomes {0x00, 0x01}, which makes index 8 true and index 0 false.
                bitArray = new BitArray(bytes.Reverse().ToArray());
            }
            else
            {
                // Other values go through Convert.ToUInt16, which throws OverflowException outside
                // 0 to 65535, and are split into bytes in platform order. On a little-endian
                // machine, 5 gives {0x05, 0x00}, so indices 0 and 2 are true.
                bytes = BitConverter.GetBytes(Convert.ToUInt16(itemValueResult.Value));
                bitArray = new BitArray(bytes);
            }

            // BitArray.Get throws ArgumentOutOfRangeException when Index falls outside the array,
            // for example 16 for a UInt16 value.
            bitValue = bitArray.Get(bitEqualExpressionDefinition.Index);
            
            return bitValue;
        }
    }
}
