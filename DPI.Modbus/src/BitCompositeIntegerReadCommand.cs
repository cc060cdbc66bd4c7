/*
 * Reads integer data items whose value is built from bits, where each bit is the boolean result of
 * a logical expression over bits of Modbus registers. GetReadCommandParameters walks each item's
 * expression definitions and collects every distinct register they name into
 * _ReadCommandParameters. Read then evaluates each child expression of an item by building a LINQ
 * expression tree whose leaves are register bits taken from _ModbusItemResultCollection. It packs
 * the boolean results into bytes, converts them with the item's DeviceToHostConverter and applies
 * an optional mask. Register results must already be in _ModbusItemResultCollection when Read
 * runs, or every leaf throws and its bit counts as unread.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds on CompositeIntegerReadCommand, using its data source, parameter list, result
    /// collection and the GetBytesCount and GetHostValue helpers, none of which are declared here.
    /// </summary>
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
        public BitCompositeIntegerReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Rebuilds the shared _ReadCommandParameters list on each call, so registers from an
        /// earlier call do not linger, and returns that same list instance. Items without a
        /// definition are logged and skipped. For the others, each child of the definition is cast
        /// to ExpressionDefinition, so a child of another type throws InvalidCastException, and is
        /// then scanned for register references.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();

            foreach (var item in itemsToRead)
            {
                var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);

                if (compositeIntDataItemDef == null)
                {
                    Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId,
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                        System.Reflection.MethodInfo.GetCurrentMethod().Name,
                        string.Format("BitCompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                foreach (var element in compositeIntDataItemDef.Children)
                {
                    var registerExpressionDefinition = (ExpressionDefinition)element;
                    ParseExprnAndAddModbusItem(registerExpressionDefinition);
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one value and one diagnostic entry per requested item, in request order,
        /// because the finally block adds both whether the item succeeded or failed. The returned
        /// status starts Good and is overwritten by each item whose status is an error, so it ends
        /// as the last error seen; for example, items that are Good, Bad and Good return Bad.
        /// </summary>
        public override StatusCode Read(OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (var item in itemsToRead)
            {
                ItemValueResult itemValue = null;
                // Starts as Bad so that a path which never reassigns it still reports Bad.
                DiagnosticInfo diagnosticInfoElement = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad
                };

                try
                {
                    // If the definition is not a BitCompositeIntegerCommandDefinition, the cast
                    // yields null and the item is reported as Bad without building any bits.
                    var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitCompositeIntegerCommandDefinition;

                    // GetItemValueResult can return null after an early failure; that case becomes
                    // a Bad result just below.
                    itemValue = (compositeIntDataItemDef == null) ? null : GetItemValueResult(compositeIntDataItemDef);
                    if (itemValue == null)
                    {
                        itemValue = new ItemValueResult
                        {
                            StatusCode = StatusCode.Bad.Code, Name = item.Name
                        };
                    }
                    diagnosticInfoElement.StatusCode = itemValue.StatusCode;

                    if (StatusCode.IsError(itemValue.StatusCode))
                    {
                        status = itemValue.StatusCode;
                    }
                }
                catch (Definitions.ConfigurationException cfgEx)
                {
                    diagnosticInfoElement = cfgEx.DiagnosticInfo;
                    itemValue = new ItemValueResult
                    {
                        StatusCode = StatusCode.Bad.Code, Name = item.Name
                    };

                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                        System.Reflection.MethodInfo.GetCurrentMethod().Name,
                        "Exception occurred while reading BitCompositeIntegerReadCommand",
                        cfgEx);
                }
                finally
                {
                    values.Add(itemValue);
                    diagnosticInfoCollection.Add(diagnosticInfoElement);
                }
            }
            return status;
        }

        /// <summary>
        /// Evaluates each child expression in order as one bit and records each successful result
        /// on the definition object itself. That BitItemDefinitions list is replaced on every call,
        /// so the definition holds the bits of the latest read. A child that yields no value adds
        /// no entry and marks the whole result Bad. A value is still built from the bits that were
        /// read, each taking the next free position.
        /// </summary>
        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValue = null;
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();
            bool allBitsRead = true;
            try
            {
                foreach (var element in compositeIntDataItemDef.Children)
                {
                    var registerExpressionDefinition = (ExpressionDefinition)element;
                    // RunExpression does not throw; on failure it returns a Bad result whose Value
                    // is null.
                    itemValue = RunExpression(registerExpressionDefinition);

                    if ((itemValue != null) && (itemValue.Value != null))
                    {
                        var bitItemDefinition = new BitItemDefinition
                        {
                            Name = registerExpressionDefinition.Name,
                            Value = itemValue.Value.ToString()
                        };
                        compositeIntDataItemDef.BitItemDefinitions.Add(bitItemDefinition);
                    }
                    else
                    {
                        allBitsRead = false;
                    }
                }
                // Built even when some bits failed; the status is then downgraded below.
                itemValue = GetCompositeDataItemValueResult(compositeIntDataItemDef);
                if (!allBitsRead)
                {
                    itemValue.StatusCode = StatusCode.Bad.Code;
                }

                // A positive mask keeps only the selected bits, so a composite value of 13 with
                // MaskValue 6 becomes 13 & 6 = 4. A zero or negative mask leaves the value
                // unchanged.
                if ((compositeIntDataItemDef.MaskValue > 0) && (itemValue.Value != null))
                {
                    var compostieItemValue = Convert.ToInt32(itemValue.Value);
                    itemValue.Value = compostieItemValue & compositeIntDataItemDef.MaskValue;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message, ex);
            }
            // This is null if any exception was raised before the first child finished; Read then
            // reports the item as Bad.
            return itemValue;
        }

        /// <summary>
        /// Turns the recorded bits into a number, with the first recorded bit as bit 0 of the
        /// packed data. The byte count comes from GetBytesCount for the number of recorded bits.
        /// </summary>
        private ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var itemValue = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            var bitValueCount = compositeIntDataItemDef.BitItemDefinitions.Count;
            byte[] bytes = new byte[GetBytesCount(bitValueCount)];
            int index = 0;
            var boolArray = new bool[bitValueCount];

            // Each stored Value is a bool's ToString text, so Convert.ToBoolean turns it back into
            // a bool. An empty value would be skipped without advancing index, leaving the
            // trailing slots false.
            foreach (var itemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (!string.IsNullOrEmpty(itemDef.Value))
                {
                    boolArray[index] = Convert.ToBoolean(itemDef.Value);
                    index++;
                }
            }

            // BitArray.CopyTo packs bit i into bytes[i / 8] at position i % 8, least significant
            // first. For example, bits True, False, True give bytes[0] = 5.
            var bitArray = new BitArray(boolArray);
            bitArray.CopyTo(bytes, 0);

            // With more than one byte, the order is reversed so that the byte holding the first
            // bits comes last. For example, if ten bits with bits 0 and 9 set get two bytes, they
            // pack as {0x01, 0x02} and reach GetHostValue as {0x02, 0x01}.
            if (bytes.Length > 1)
            {
                bytes = bytes.Reverse().ToArray();
            }
            itemValue.Value = GetHostValue(bytes, compositeIntDataItemDef.DeviceToHostConverter);

            return itemValue;
        }

        /// <summary>
        /// Dispatches on the runtime type of the definition to the matching builder. The AND, OR
        /// and NOT builders call back here for their children, so the tree is built recursively.
        /// Any other definition type yields null, which makes Expression.And, Or, Not or Lambda
        /// throw ArgumentNullException, and RunExpression catches it.
        /// </summary>
        protected virtual Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            Expression expression = null;

            if (elementDefinition is BitEqualExpressionDefinition)
            {
                expression = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                expression = CreateAndExpression(elementDefinition as AndExprDefinition);
            }
            else if (elementDefinition is OrExprDefinition)
            {
                expression = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                expression = CreateNotExpression(elementDefinition as NotExprDefinition);
            }
            return expression;
        }

        /// <summary>
        /// Folds the children from the left into one boolean AND, so children c0 to c3 give ((c0
        /// And c1) And c2) And c3. Every child is built, and so has its register bits read, before
        /// any value is combined. Errors are logged and rethrown so that RunExpression still
        /// reports the bit as failed.
        /// </summary>
        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression expression = null;
            try
            {
                // IsValidExpression throws when there are fewer than two children, so the early
                // return is reached only if it returned false.
                if (!IsValidExpression(andExprn))
                {
                    return expression;
                }

                expression = Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                    BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

                if (andExprn.Children.Count > 2)
                {
                    for (int index = 2; index < andExprn.Children.Count; index++)
                    {
                        expression = Expression.And(expression,
                            BuildExpression(andExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message, ex);
                throw;
            }
            return expression;
        }

        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression expression = null;

            if (!IsValidExpression(orExprn))
            {
                return expression;
            }

            // Built the same way as the AND chain. Errors here are not caught, so they reach
            // RunExpression's handler.
            expression = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                    BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (orExprn.Children.Count > 2)
            {
                for (int index = 2; index < orExprn.Children.Count; index++)
                {
                    expression = Expression.Or(expression,
                        BuildExpression(orExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// NOT needs exactly one child; zero or several children throw before anything is built.
        /// </summary>
        private Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            if (notExprn.Children.Count < 1 || notExprn.Children.Count > 1)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter",
                    notExprn.Name));
            }
            return Expression.Not(BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }

        /// <summary>
        /// The register bit is read now, while the tree is built, so the node is a constant.
        /// Without a PreCondition the bit itself is the result. With one, the result is true when
        /// the bit equals the PreCondition converted by Convert.ToBoolean; for example, a cleared
        /// bit with PreCondition "False" gives true.
        /// </summary>
        private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            bool registerValue = GetBitValue(bitEqualExprn);

            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(registerValue);
            }
            return Expression.Equal(Expression.Constant(registerValue),
                Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
        }

        /// <summary>
        /// Takes the first result whose tag name equals the definition's Register and expects its
        /// Value to be a byte array. The bytes are reversed before indexing, so Index 0 is the
        /// least significant bit of the last byte. For register bytes {0x12, 0x01}, Index 0 reads 1
        /// from 0x01 and Index 9 reads bit 1 of 0x12, which is also 1.
        /// </summary>
        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            ModbusItemValueResult itemValueResult = _ModbusItemResultCollection.Where(I => I.Tag.Name == bitExprn.Register).FirstOrDefault();

            if ((itemValueResult == null) || (itemValueResult.Value == null))
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::GetBitValue: Failed to read register {0} ",
                        bitExprn.Register));
            }

            // A Value that is not a byte array becomes null here and makes Reverse throw, and an
            // Index past the last bit makes Get throw. Either way RunExpression reports that bit
            // as unread.
            var bitArray = new BitArray((itemValueResult.Value as byte[]).Reverse().ToArray());

            return bitArray.Get(bitExprn.Index);
        }

        /// <summary>
        /// Never returns false: fewer than two children throws an exception that names the
        /// definition.
        /// </summary>
        private bool IsValidExpression(ExpressionDefinition exprn)
        {
            if (exprn.Children.Count < 2)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters",
                    exprn.Name));
            }
            return true;
        }

        /// <summary>
        /// Collects the registers named by comparison definitions: the definition itself, its
        /// direct comparison children and, for children that are not comparisons, their children,
        /// recursively. A child that is not a comparison is not passed back in; only its children
        /// are.
        /// </summary>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition expressionDefinition)
        {
            if (expressionDefinition is ComparisionExpressionDefinition)
            {
                AddModbusItem(expressionDefinition as ComparisionExpressionDefinition);
            }

            expressionDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                {
                    AddModbusItem(C as ComparisionExpressionDefinition);
                }
                else
                {
                    C.Children.ToList().ForEach(E =>
                    {
                        ParseExprnAndAddModbusItem(E as ExpressionDefinition);
                    });
                }
            });
        }

        /// <summary>
        /// Resolves the comparison's Register name to a Modbus definition and queues a ModbusItem
        /// for it; an unknown register is logged and skipped.
        /// </summary>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            ModbusItem modbusItem = null;

            var modbusCommandDefinition =
                _DataSource.ModbusConfiguration.GetDataItemDefinition(bitExpression.Register);

            if (modbusCommandDefinition != null)
            {
                modbusItem = new ModbusItem(modbusCommandDefinition);
            }
            else
            {
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    string.Format("LogicalExpressionReadCommand::AddModbusItem: ModbusDataItemDefinition is not found for {0}",
                        bitExpression.Register));
                return;
            }

            // A register referenced by several bits is queued once, because Find compares each
            // existing Tag with the new one using ==.
            if (_ReadCommandParameters.Find(p => p.Tag == modbusItem.Tag) == null)
            {
                _ReadCommandParameters.Add(modbusItem);
            }
        }

        /// <summary>
        /// Compiles the built tree into a Func&lt;bool&gt; and invokes it to get one bit; the
        /// compile is repeated on every call. Any exception from building, compiling or invoking is
        /// logged and swallowed. That leaves StatusCode Bad and Value null, which
        /// GetItemValueResult counts as an unread bit.
        /// </summary>
        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            var itemValueResult = new ItemValueResult
            {
                StatusCode = StatusCode.Bad.Code
            };

            try
            {
                var expression = Expression.Lambda<Func<bool>>(BuildExpression(expressionDefinition)).Compile();
                itemValueResult.Value = expression.Invoke();
                itemValueResult.StatusCode = StatusCode.Good.Code;
                // The timestamp is local time from DateTime.Now and is set only on success.
                itemValueResult.Timestamp = DateTime.Now;
                itemValueResult.TimestampSpecified = true;
                itemValueResult.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    "Exception occurred in RunExpression", ex);
            }
            return itemValueResult;
        }
    }
}
