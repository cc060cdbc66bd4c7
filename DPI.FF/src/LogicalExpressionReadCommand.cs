/*
 * Collects the bus registers that a logical-expression item depends on, then evaluates that
 * expression to a Boolean value. GetReadCommandParameters walks each item's expression tree and
 * fills the shared _ModbusOverFFReadItemCollection with one Modbus item per referenced register.
 * Read then builds, compiles and runs each item's expression through RunExpression, and reports a
 * value, a status and a diagnostic for every requested item. GetBitValue looks up register values
 * by name in _ItemResultCollection, so it can only see values that were stored there before
 * evaluation.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
	/// <summary>
    /// Class is used for evaluating the Logical Expressions
    /// </summary>
    public class LogicalExpressionReadCommand : ModbusOverFFReadCommand
    {
        public LogicalExpressionReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

    	public LogicalExpressionReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel) : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
    	{
    	}

		/// <summary>
		/// Method is used for building the modbus item collection for the logical expression.
		/// </summary>
		/// <param name="itemsToRead">The logical expression items to read from bus.</param>
		/// <returns>Modbus item collection</returns>
    	public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a shared field that is reused, so items from an earlier call are
            // dropped and the caller gets back this same instance.
            _ModbusOverFFReadItemCollection.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
					// A definition of any other type comes back null from the cast, so it is
					// logged and skipped instead of being parsed.
					var modbusCompositeBool = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;

                    if (modbusCompositeBool == null)
                    {
                        Log.Error(String.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", item.Name));
						continue;
                    }

                    // Only the first child is treated as the root of the expression, and any later
                    // children are ignored.
                    var expDefn = modbusCompositeBool.Children.ElementAtOrDefault(0) as ExpressionDefinition;

                    if (expDefn == null)
                    {
                        Log.Error(String.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ExpressionDefinition is not found for {0}", item.Name));
                        continue;
                    }

                    ParseExprnAndAddModbusItem(expDefn);
                }

                catch (ConfigurationException ex)
                {
                    // The failure is only logged, so the remaining items are still parsed and
                    // added.
                    Log.ErrorException("Error while Configuring in LogicalExpressionReadCommand",ex);
                }
            }

            return _ModbusOverFFReadItemCollection;
        }

		/// <summary>
		/// Method is used for performing the read operation
		/// </summary>
    	public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
    	{
			var overallStatusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // The diagnostic starts as Bad and becomes the evaluated status only when the try
                // block reaches its end.
                var silVariableDiagnostics = new DiagnosticInfo { StatusCode = StatusCode.Bad };

                try
                {
                    var modbusCompositeBool = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    if (modbusCompositeBool == null)
                    {
                        Log.Error(String.Format("LogicalExpressionReadCommand::Read: LogicalExpressionCommandDefinition is not found for {0}", item.Name));
                        // The continue still runs the finally block, so a missing definition still
                        // produces a Bad diagnostic and a placeholder result named after the item.
                        continue;
                    }
                    var expressionDefinition = modbusCompositeBool.Children.ElementAtOrDefault(0) as ExpressionDefinition;

                    // Run Expression
                    itemResult = RunExpression(expressionDefinition) ?? new ItemValueResult { StatusCode = StatusCode.Bad.Code };

                    // The name is set here because RunExpression never names its result.
                    itemResult.Name = item.Name;

                    silVariableDiagnostics.StatusCode = itemResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Exception occured while calculating LogicalExpressionCommandDefinition", ex);
                    silVariableDiagnostics = ex.DiagnosticInfo;
                }

                finally
                {
                    diagnosticInfoCollection.Add(silVariableDiagnostics);
                    values.Add(itemResult ?? new ItemValueResult { Name = item.Name, StatusCode = StatusCode.Bad.Code });

					//Check if there are any errors on individual reads
                    foreach (var resultValue in values)
                    {
                        if (StatusCode.IsError(resultValue.StatusCode))
                        {
                            overallStatusCode = StatusCode.Bad;
                            break;
                        }
                    }
                }
            }

            return overallStatusCode;
    	}

		/// <summary>
		/// Method is used for running the Expression.
		/// </summary>
		/// <param name="expressionDefinition">The expression definition.</param>
		/// <returns>Item value result.</returns>
    	protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
    	{
            // Because the result starts as Bad, any exception while building, compiling or running
            // the expression leaves a Bad result with no value.
            var itemValueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code };

            try
            {
                var expression = BuildExpression(expressionDefinition);

                if (expression == null)
                {
                    // Returning null here differs from returning a Bad result; Read turns the null
                    // into a new Bad result.
                    return null;
                }

                // The built expression must be of Boolean type. Otherwise Expression.Lambda
                // throws, and the catch below leaves the result Bad.
                var lambda = Expression.Lambda<Func<Boolean>>(expression);

                // The expression is compiled again on every call, so it sees the register values
                // current at that moment.
                var function = lambda.Compile();

                itemValueResult.Value = function();
                itemValueResult.StatusCode = StatusCode.Good.Code;
                itemValueResult.Timestamp = DateTime.Now;
                itemValueResult.TimestampSpecified = true;
                itemValueResult.QualitySpecified = false;
            }

            catch (Exception ex)
            {
                Log.ErrorException("Error captured in RunExpression ", ex);
            }

            return itemValueResult;
    	}

		/// <summary>
		/// Method is used for building the modbus item collection for the logical expression read command.
		/// </summary>
		/// <param name="expressionDefinition">The expression definition.</param>
    	protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition expressionDefinition)
    	{
			// The root node can be a comparison itself, so its register is added before its
			// children are walked.
			if (expressionDefinition is ComparisionExpressionDefinition)
				AddModbusItem(expressionDefinition as ComparisionExpressionDefinition);

			//All the children of the expression definition is added as comparison expression or parsed as expression definition
			expressionDefinition.Children.ToList().ForEach(C =>
			{
				// Comparison children add their register directly. For any other child, the
				// recursion continues into that child's own children.
				if (C is ComparisionExpressionDefinition)
					AddModbusItem(C as ComparisionExpressionDefinition);
				else
					(C.Children.ToList()).ForEach(E => ParseExprnAndAddModbusItem(E as ExpressionDefinition));
			});
			
    	}


		/// <summary>
		/// Method is used for adding teh comparison expression to modbus item collection
		/// </summary>
        private void AddModbusItem(ComparisionExpressionDefinition comparisionExpressionDefinition)
        {
            ModbusOverFFItem modbusOverFFItem = null;
            ModbusOverFFCommandDefinition modbusDataItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(comparisionExpressionDefinition.Register);
            if (modbusDataItemDefinition != null)
            {
                modbusOverFFItem = new ModbusOverFFItem(modbusDataItemDefinition);
            }
            else
            {
                // When a register has no definition, it is logged and nothing is added for it.
                Log.Error(String.Format("LogicalExpressionReadCommand::ModbusOverFFItem: ModbusDataItemDefinition is not found for {0}", comparisionExpressionDefinition.Register));
                return;
            }

            // Items are matched by Tag, so a register used by several comparisons is read from the
            // bus only once.
            if (_ModbusOverFFReadItemCollection.Find(p => p.Tag == modbusOverFFItem.Tag) == null)
                _ModbusOverFFReadItemCollection.Add(modbusOverFFItem);
        }
		
		/// <summary>
		/// Method is used for checking whether the read value corresponding to the logical expression is TRUE or FALSE.
		/// </summary>
		/// <param name="bitEqualExpressionDefinition">The bit equal expression definition.</param>
		/// <returns>Boolean value</returns>
    	protected override bool GetBitValue(BitEqualExpressionDefinition bitEqualExpressionDefinition)
		{
			var returnValue = false;
			// The match is by register name. If there is no result, or its value is null, the bit
			// reads as false.
			var itemValue = _ItemResultCollection.Where(I => I.Name == bitEqualExpressionDefinition.Register).FirstOrDefault();

	        if (itemValue == null || itemValue.Value == null)
				return returnValue;

			// A byte array is reversed so that bit index 0 is the lowest bit of the last byte. For
			// example, {0x80, 0x01} becomes {0x01, 0x80}, and both index 0 and index 15 read true.
			// Any other value is converted to UInt16 and split into bytes in platform order, which
			// gives 16 bits. Convert.ToUInt16 throws for values outside 0 to 65535.
			var bits = itemValue.Value is Byte[] ? new BitArray((itemValue.Value as byte[]).Reverse().ToArray()) : new BitArray(BitConverter.GetBytes(Convert.ToUInt16(itemValue.Value)));
			// The index must be below the bit count (16 for a UInt16 value); otherwise
			// BitArray.Get throws.
			returnValue = bits.Get(bitEqualExpressionDefinition.Index);

	        return returnValue;
		}
    }
}
