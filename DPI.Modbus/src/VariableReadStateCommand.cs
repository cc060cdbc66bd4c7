/*
 * Turns each requested item into a state value: its definition lists states in order, each guarded
 * by its first child expression, and the first state whose condition evaluates true supplies the
 * item's value. GetReadCommandParameters walks the same definitions ahead of time and hands each
 * state's first condition to the inherited ParseExprnAndAddModbusItem, collecting results in the
 * shared _ReadCommandParameters. Read then evaluates those conditions with the inherited
 * RunExpression. The BuildExpression override extends the inherited builder with constants,
 * register operands, register read statuses, and comparison and logical nodes. Operands and
 * statuses are looked up by register name in _ModbusItemResultCollection, so those results must
 * already be present when Read runs; a missing entry gives a null operand or a Bad status.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Defines methods for VariableReadState command
    /// </summary>
    public class VariableReadStateCommand : LogicalExpressionReadCommand
    {
        /// <summary>
        /// Initializes the new instance of VariableReadStateCommand class
        /// </summary>
        public VariableReadStateCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Retrieves the calculated Modbus parameters to read the items
        /// Intializes the List of Read Parameters with Modbusitem Objects
        /// </summary>
        /// <param name="itemsToRead">Collection of Items</param>
        /// <returns>ModbusItemCollection</returns>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a shared field that is emptied and refilled on every call, and
            // that same instance is returned, so a caller holding an earlier result sees it
            // replaced.
            _ReadCommandParameters.Clear();
            foreach (var item in itemsToRead)
            {
                // A configuration failure for one item is logged and the loop moves on, so the
                // remaining items still add their parameters.
                try
                {
                    // The as cast gives null when the definition found is of another type, and the
                    // item is then only logged and adds no parameters.
                    VariableReadStateCommandDefinition varReadCmd = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as VariableReadStateCommandDefinition;
                    if (varReadCmd != null)
                    {
                        foreach (StateItemDefinition statedef in varReadCmd.Children)
                        {
                            // Gathers the registers used by each state's first condition so they
                            // are read before Read evaluates them; states with no children are
                            // skipped.
                            if (statedef != null && statedef.Children != null && statedef.Children.Count > 0)
                            {
                                // Only the first child of each state is parsed, which matches Read
                                // evaluating only that first child.
                                ParseExprnAndAddModbusItem(statedef.Children.ElementAt(0) as ExpressionDefinition);
                            }
                        }
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), string.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", item.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Configuration Exception in GetReadCommandParameters", ex);
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Reads the state values for the items
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Starts Good and can only be lowered to Bad by the check in the finally block;
            // nothing raises it back to Good.
            StatusCode returnStatus = StatusCode.Good;

            values = new ItemValueResultCollection();
            // One diagnostic is added per item in the finally block, so diagnostics and values
            // stay index-aligned with itemsToRead.
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (var item in itemsToRead)
            {
                ItemValueResult result = null;
                // Each item starts with no result and a Bad diagnostic, so every path that does
                // not reach a matching state leaves the diagnostic Bad.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
                {
                    StatusCode = StatusCode.Bad
                };

                try
                {
                    VariableReadStateCommandDefinition varReadCmd = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as VariableReadStateCommandDefinition;
                    bool stateMatched = false;

                    if (varReadCmd != null)
                    {
                        // States are tried in configured order and the loop stops at the first
                        // match, so order decides overlaps: with states A (false), B (true, Value
                        // 2) and C (true, Value 3), the item reads 2 and C's condition is never
                        // evaluated.
                        foreach (StateItemDefinition statedef in varReadCmd.Children)
                        {
                            if (statedef != null && statedef.Children != null && statedef.Children.Count > 0)
                            {
                                result = RunExpression(statedef.Children.ElementAt(0) as ExpressionDefinition);
                                // Convert.ToBoolean treats any nonzero number as true, so a
                                // condition yielding a number still selects a state; a value it
                                // cannot convert throws and lands in the general catch below.
                                if (result != null && result.Value != null && Convert.ToBoolean(result.Value))
                                {
                                    // The evaluated result object is reused: its Value becomes the
                                    // state's configured value while its StatusCode is kept and
                                    // copied into the diagnostic.
                                    result.Value = statedef.Value;
                                    diagnosticInfo.StatusCode = result.StatusCode;
                                    stateMatched = true;
                                    break;
                                }
                            }
                        }
                        // When no state matches, the item is recorded as Bad with no value and its
                        // diagnostic stays Bad.
                        if (stateMatched)
                        {
                            // The name comes from the requested item, not from the evaluated
                            // expression.
                            result.Name = item.Name;
                        }
                        else
                        {
                            result = new ItemValueResult { Name = item.Name, StatusCode = StatusCode.Bad };
                        }
                    }
                    else
                    {
                        // With no matching definition, result stays null and that null is still
                        // added to values in the finally block.
                        Log.Error(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), string.Format("VariableReadStateCommand::Read: VariableReadStateCommandDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Configuration exception while reading VariableReadStateCommand :: Read ", ex);
                    // result is non-null here only if a condition had already been evaluated
                    // before the exception.
                    if (result != null)
                    {
                        result.StatusCode = (StatusCode)ex.StatusCode;
                    }
                    // The exception's own diagnostic replaces the default Bad one.
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged; the item keeps whatever result and
                    // diagnostic it had at that point.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception while reading in VariableReadStateCommand :: Read ", ex);
                }
                finally
                {
                    // Runs on every path, so each item adds exactly one diagnostic and one value
                    // entry, even when result is null.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(result);
                    // Rescans every value collected so far, not only the current one; null entries
                    // are skipped, and one error status anywhere makes the method return Bad.
                    foreach (ItemValueResult res in values)
                    {
                        if (res != null && StatusCode.IsError(res.StatusCode))
                        {
                            returnStatus = StatusCode.Bad;
                            break;
                        }
                    }
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Creates Variable Read Status Expression
        /// </summary>
        /// <param name="statusExprn"></param>
        private Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            object type = GetVaribleReadStatus(statusExprn);
            if (type == null)
            {
                throw new Exception(string.Format("VariableReadStateCommand::CreateCompareExpression: ComparisionExpressionDefinition {0} value is null", statusExprn.Register));
            }
            // Both sides are compared as text, so the configured Status must share the code's
            // string form: a read status of 0 matches a Status of 0 or "0", but not "0x0".
            return Expression.Equal(Expression.Constant(Convert.ToString(type)), Expression.Constant(Convert.ToString(statusExprn.Status)));
        }
        /// <summary>
        /// Creates Constant Expression
        /// </summary>
        /// <param name="constExprn"></param>
        private Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            if (constExprn.ConstantValue == null)
            {
                throw new Exception(string.Format("VariableReadStateCommand::CreateConstantExpression: ConstantExprDefinition {0} value is null", constExprn.Name));
            }
            return Expression.Constant(Convert.ToDouble(constExprn.ConstantValue));
        }

        /// <summary>
        /// Creates Operand Expression
        /// </summary>
        /// <param name="operandExprn"></param>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExprn)
        {
            // Null when the register result is missing, is not a byte array or cannot be sliced;
            // callers treat that null as an operand they cannot build.
            var type = GetValue(operandExprn);
            if (type == null)
            {
                return null;
            }
            // Converted to double so it has the same type as constant operands, which the
            // comparison nodes require.
            return Expression.Constant(Convert.ToDouble(type));
        }

        /// <summary>
        /// Creates > expression
        /// </summary>
        /// <param name="greaterThanExprn"></param>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression greaterThanExprnOutput = null;
            try
            {
                // A definition rejected by the inherited IsValidExpression yields null without
                // building any children.
                if (!IsValidExpression(greaterThanExprn))
                {
                    return greaterThanExprnOutput;
                }
                Expression expr1 = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
                // If either of the first two operands cannot be built, for example a register with
                // no read result, the whole comparison is null.
                if (expr1 == null)
                {
                    return null;
                }
                Expression expr2 = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition);
                if (expr2 == null)
                {
                    return null;
                }
                // For two operands, say a register value of 12.5 and a constant 10, the node is
                // 12.5 > 10 and evaluates true.
                greaterThanExprnOutput = Expression.GreaterThan(expr1, expr2);
                if ((greaterThanExprn.Children.Count) > 2)
                {
                    // Children beyond the second are folded from the left: each new node takes the
                    // previous comparison as its left operand and the next child as its right.
                    for (int index = 2; index <= greaterThanExprn.Children.Count - 1; index++)
                    {
                        greaterThanExprnOutput = Expression.GreaterThan(greaterThanExprnOutput, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                // Build or combine failures are logged and swallowed, and whatever node existed
                // before the failure, or null, is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return greaterThanExprnOutput;
        }

        /// <summary>
        /// Create less than expression
        /// </summary>
        /// <param name="LessThanExprn"></param>
        private Expression CreateLessThanExpression(LessThanExprDefinition LessThanExprn)
        {
            Expression output = null;
            try
            {
                if (!IsValidExpression(LessThanExprn))
                {
                    return output;
                }
                Expression expr1 = BuildExpression(LessThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
                if (expr1 == null)
                {
                    return null;
                }
                Expression expr2 = BuildExpression(LessThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition);
                if (expr2 == null)
                {
                    return null;
                }
                // For example a register value of 5 and a constant 8 give 5 < 8, which evaluates
                // true.
                output = Expression.LessThan(expr1, expr2);
                if ((LessThanExprn.Children.Count) > 2)
                {
                    for (int index = 2; index <= LessThanExprn.Children.Count - 1; index++)
                    {
                        output = Expression.LessThan(output, BuildExpression(LessThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return output;
        }

        /// <summary>
        /// Creates >= expression
        /// </summary>
        /// <param name="greaterThanorEqualtoExprn"></param>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            Expression output = null;
            try
            {
                if (!IsValidExpression(greaterThanorEqualtoExprn))
                {
                    return output;
                }
                // Unlike the > and < builders, operands are not checked for null first; a null
                // operand makes Expression.GreaterThanOrEqual throw, and the catch below leaves
                // output null.
                output = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if ((greaterThanorEqualtoExprn.Children.Count) > 2)
                {
                    for (int index = 2; index <= greaterThanorEqualtoExprn.Children.Count - 1; index++)
                    {
                        output = Expression.GreaterThanOrEqual(output, BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return output;
        }

        /// <summary>
        /// Create OR expression
        /// </summary>
        /// <param name="orExprn"></param>
        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression output = null;
            try
            {
                if (!IsValidExpression(orExprn))
                {
                    return output;
                }
                // Expression.Or on two bool nodes is a logical OR that evaluates both sides; a
                // null or non-bool operand throws and the catch leaves output null.
                output = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (orExprn.Children.Count > 2)
                {
                    // Three or more children fold from the left, e.g. (a Or b) Or c.
                    for (int index = 2; index <= (orExprn.Children.Count - 1); index++)
                    {
                        output = Expression.Or(output, BuildExpression(orExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return output;
        }

        /// <summary>
        /// Create And Expression
        /// </summary>
        /// <param name="andExprn"></param>
        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression output = null;
            try
            {
                if (!IsValidExpression(andExprn))
                {
                    return output;
                }
                // Folded the same way as OR, so the result is true only when every operand is
                // true: true, false, true gives false.
                output = Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (andExprn.Children.Count > 2)
                {
                    for (int index = 2; index <= (andExprn.Children.Count - 1); index++)
                    {
                        output = Expression.And(output, BuildExpression(andExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return output;
        }
        /// <summary>
        /// Builds the Expression
        /// </summary>
        /// <param name="exprn"></param>
        protected override Expression BuildExpression(ExpressionDefinition exprn)
        {
            // The inherited builder is tried first, and the cases below apply only to definitions
            // it returns null for.
            Expression output = base.BuildExpression(exprn);
            if (output == null)
            {
                // The type tests run in this order and the first match wins; a definition of none
                // of these types leaves output null.
                if (exprn is ConstantExprDefinition)
                {
                    output = CreateConstantExpression(exprn as ConstantExprDefinition);
                }
                else if (exprn is GreaterThanExprDefinition)
                {
                    output = CreateGreaterThanExpression(exprn as GreaterThanExprDefinition);
                }
                else if (exprn is OperandExpressionDefinition)
                {
                    output = CreateOperandExpression(exprn as OperandExpressionDefinition);
                }
                else if (exprn is VariableReadStatusExpressionDefinition)
                {
                    output = CreateVariableStatusExpression(exprn as VariableReadStatusExpressionDefinition);
                }
                else if (exprn is OrExprDefinition)
                {
                    output = CreateOrExpression(exprn as OrExprDefinition);
                }
                else if (exprn is AndExprDefinition)
                {
                    output = CreateAndExpression(exprn as AndExprDefinition);
                }
                else if (exprn is LessThanExprDefinition)
                {
                    output = CreateLessThanExpression(exprn as LessThanExprDefinition);
                }
            }
            return output;
        }

        /// <summary>
        /// Gets the Value for the Prased Expression
        /// </summary>
        /// <param name="operandExprn"></param>
        private object GetValue(ComparisionExpressionDefinition operandExprn)
        {
            object value = null;
            try
            {
                // The first result whose Tag name equals the register is used; a Tag that is not a
                // ConfigurationElement throws here and is caught below, giving null.
                ModbusItemValueResult modBusResult = _ModbusItemResultCollection.Where(I => ((ConfigurationElement)I.Tag).Name == operandExprn.Register).FirstOrDefault();
                if (modBusResult == null || modBusResult.Value == null || !(modBusResult.Value is byte[]))
                {
                    return null;
                }
                // With Length below 2, the whole buffer is reversed before slicing, so Index
                // counts from its end: in a four-byte buffer, Index 3 with Length 1 picks the
                // first byte as received. Reverse().ToArray() builds a new array, so the stored
                // result is unchanged.
                byte[] dataByte = operandExprn.Length < 2 ? ((byte[])modBusResult.Value).Reverse().ToArray() : modBusResult.Value as byte[];
                byte[] converteddata = new byte[operandExprn.Length];
                // Index is the byte offset into that buffer; for example Index 3 with Length 1
                // copies the byte at offset 3.
                int index = operandExprn.Index;

                // An Index plus Length that runs past the buffer makes Buffer.BlockCopy throw; the
                // catch below logs it and the method returns null.
                Buffer.BlockCopy(dataByte, index, converteddata, 0, operandExprn.Length);
                // The inherited GetHostValue turns the sliced bytes into a host value according to
                // the operand's Type.
                value = GetHostValue(converteddata, operandExprn.Type);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Exception raised:" + ex.Message, ex);
            }
            return value;
        }

        /// <summary>
        /// Gets the read status of the register of the Parsed Expression
        /// </summary>
        /// <param name="operandExprn"></param>
        private uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            // Returned when no result carries this register name.
            uint statuscode = FDAStatusCodes.Bad;
            // There is no try block here, unlike GetValue, so a Tag that is not a
            // ConfigurationElement throws out to the expression builder that asked for the status.
            ModbusItemValueResult modBusResult = _ModbusItemResultCollection.Where(I => ((ConfigurationElement)I.Tag).Name == operandExprn.Register).FirstOrDefault();

            if (modBusResult != null)
            {
                // The status is taken even when the result holds no value, so a failed read is
                // compared by its own code.
                statuscode = modBusResult.StatusCode;
            }
            return statuscode;
        }
    }
}
