/*
 * For each requested item, looks up the item's configured expression definition, turns it into a
 * System.Linq.Expressions tree, compiles and runs it, and reports a value, status and diagnostic
 * for that item. Read calls RunExpression, which calls BuildExpression; BuildExpression picks a
 * Create method by definition type, and those methods call BuildExpression again for each child,
 * so the tree is built depth first. Leaves are configured constants or operands decoded from
 * register bytes already held in the inherited _ModbusItemResultCollection, so that collection
 * must be filled before Read runs. Binary operators fold their children left to right.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;

using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Definitions;
using System.Threading;

namespace SOLRELIO.Modbus
{
#region Arithmetic Expression Read Command
    /// <summary>
    /// Reads items whose values are computed from arithmetic expressions over register values
    /// </summary>
    public class ArithmeticExpressionReadCommand : LogicalExpressionReadCommand
    {   
        /// <summary>
        /// default parameterized constructor
        /// </summary>
        /// <param name="datasource">The Modbus data source</param>
        public ArithmeticExpressionReadCommand(IModbusDataSource datasource)
            : base(datasource)
        {
        }
        /// <summary>
        /// Evaluates the expression configured for each item to read
        /// </summary>
        /// <param name="context">The operation context</param>
        /// <param name="itemsToRead">The items to read</param>
        /// <param name="values">The computed item values</param>
        /// <param name="diagnosticInfoCollection">The diagnostic information per item</param>
        /// <returns>Good, or the last error status code</returns>
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
        {
            //Initialize
            StatusCode retVal = StatusCode.Good;    
            // Both output collections are created fresh on every call, and each processed item
            // adds exactly one entry to each, in the order of itemsToRead.
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // The diagnostic starts as Bad and is overwritten with the result's status once
                // the expression has run, or replaced by the exception's diagnostic in the catch.
                DiagnosticInfo diagInfo = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad.Code
                };

                try
                {
                    // Only the first child of the item's definition is used as the root
                    // expression. With no children, ElementAtOrDefault yields null;
                    // BuildExpression then returns null and RunExpression reports Bad instead of
                    // throwing.
                    ExpressionDefinition exprn = (_DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition).Children.ElementAtOrDefault(0) as ExpressionDefinition;
                    itemResult = RunExpression(exprn);
                    // RunExpression always returns a new result object, never null, so the name
                    // can be set without a check.
                    itemResult.Name = item.Name;
                    diagInfo.StatusCode = itemResult.StatusCode;   
                    // retVal keeps the status of the last failing item, and a later good item does
                    // not reset it. For example, items evaluating Good, Bad, Good make Read return
                    // Bad.
                    if (StatusCode.IsError (itemResult.StatusCode) )
                    {
                        retVal = itemResult.StatusCode;   
                    }
                }
                catch (ConfigurationException ex)
                {
                    // The configuration error carries its own diagnostic, which replaces the Bad
                    // placeholder. A named Bad result is still produced so the item keeps its
                    // place in the output.
                    diagInfo = ex.DiagnosticInfo;
                    itemResult = new ItemValueResult
                    {
                        StatusCode = StatusCode.Bad.Code,
                        Name = item.Name
                    };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem Reading value in itemsToRead as set as Configuration", ex);
                }
                finally
                {
                    //Aggregate results
                    values.Add(itemResult);
                    // The finally block runs on every path, so a result and a diagnostic are
                    // recorded even when the try block fails.
                    diagnosticInfoCollection.Add(diagInfo);
                }
                
            }
            return retVal;
        }
        #region Methods
        /// <summary>
        /// Create the Add Expression
        /// </summary>
        /// <param name="addExprDefinition">The configuration element which has Add Expression definition</param>
        /// <returns>Add Expression</returns>
        private Expression CreateAddExpression( AddExprDefinition   addExprDefinition)
        {
            // Stays null when the definition is rejected, and that null is passed up to the caller
            // unchanged.
            Expression add_Expression = null;
            try
            {
                // IsValidExpression is inherited. When it rejects the definition, null is returned
                // and no child is built.
                if (!IsValidExpression(addExprDefinition))
                {
                    return add_Expression;
                }
               
                // The first two children form the seed and the rest are folded on from the left.
                // For children 1, 2 and 3 the tree is (1 + 2) + 3 = 6.
                add_Expression = Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (addExprDefinition.Children.Count > 2)
                {
                    for (int index = 2; index < addExprDefinition.Children.Count; index++)
                    {
                        add_Expression = Expression.Add(add_Expression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while building any child is logged and swallowed here. The method then
                // returns whatever add_Expression held at that moment, which is null if the first
                // pair failed.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return add_Expression;
        }
        /// <summary>
        /// Create the Subtract Expression
        /// </summary>
        /// <param name="subtractExpression">The configuration element which has Subtract Expression definition</param>
        /// <returns>Subtract Expression</returns>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExpression)
        {
            // Unlike the add, multiply and divide builders, this method has no try/catch, so
            // exceptions from child builds reach the caller.
            Expression subtract_Expression = null;
            if (!IsValidExpression(subtractExpression))
            {
                return subtract_Expression;
            }

            // Left fold: children 10, 3 and 2 give (10 - 3) - 2 = 5, not 10 - (3 - 2).
            subtract_Expression = Expression.Subtract(BuildExpression(subtractExpression.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(subtractExpression.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (subtractExpression.Children.Count > 2)
            {
                for (int index = 2; index < subtractExpression.Children.Count; index++)
                {
                    subtract_Expression = Expression.Subtract(subtract_Expression, BuildExpression(subtractExpression.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return subtract_Expression;
        }

        /// <summary>
        /// Create the Multiply Expression
        /// </summary>
        /// <param name="multiplyExprn">The configuration element which has Multiply Expression Definition</param>
        /// <returns>Multiply Expression</returns>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprn)
        {
            Expression multiply_Expression = null;
            try
            {
                if (!IsValidExpression(multiplyExprn))
                {
                    return multiply_Expression;
                }
              
                // Left fold: children 2, 3 and 4 give (2 * 3) * 4 = 24.
                multiply_Expression = Expression.Multiply(BuildExpression(multiplyExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(multiplyExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (multiplyExprn.Children.Count > 2)
                {
                    for (int index = 2; index < multiplyExprn.Children.Count; index++)
                    {
                        multiply_Expression = Expression.Multiply(multiply_Expression, BuildExpression(multiplyExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return multiply_Expression;
        }
        /// <summary>
        /// Create the Divide Expression
        /// </summary>
        /// <param name="divideExprn">The configuration element which has Divide Expression definition</param>
        /// <returns>Divide Expression</returns>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprn)
        {
            Expression divide_Expression = null;    
            try
            {
                if (!IsValidExpression(divideExprn))
                {
                    return divide_Expression;
                }
                // Left fold over doubles: children 100, 4 and 5 give (100 / 4) / 5 = 5. Dividing
                // by zero yields infinity or NaN rather than an exception, and RunExpression turns
                // a NaN result into 0.
                divide_Expression = Expression.Divide(BuildExpression(divideExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(divideExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (divideExprn.Children.Count > 2)
                {
                    for (int index = 2; index < divideExprn.Children.Count; index++)
                    {
                        divide_Expression = Expression.Divide(divide_Expression, BuildExpression(divideExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return divide_Expression;
        }
        /// <summary>
        /// Create the Operand Expression
        /// </summary>
        /// <param name="operandExprn">The configuration element which has Operand Expression definition</param>
        /// <returns> Expression operand</returns>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExprn)
        {
            // GetValue logs its own failures and returns null, so a null here means the register
            // could not be read or decoded.
            var operand = GetValue(operandExprn);
            if (operand == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateOperandExpression: OperandExpressionDefinition {0} value is null", operandExprn.Register));
            }
            // The current register value is baked into the tree as a double constant, which is why
            // the tree is rebuilt on every read instead of being cached.
            return Expression.Constant(Convert.ToDouble(operand));

        }
        /// <summary>
        /// Create the Constant Expression
        /// </summary>
        /// <param name="constExprn">The configuration element which has Constant Expression definition</param>
        /// <returns>Constant Expression</returns>
        private Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            // A missing constant is raised as an error rather than defaulted, so the enclosing
            // RunExpression reports Bad.
            if (constExprn.ConstantValue == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::BuildExpression: CreateConstantExpression {0} value is null", constExprn.Name));
            }
            return Expression.Constant(Convert.ToDouble(constExprn.ConstantValue));
        }
        /// <summary>
        /// Create the Greater Than Expression
        /// </summary>
        /// <param name="greaterThanExprn">The configuration element which has Greate Than Expression definition</param>
        /// <returns>Greater Than Expression</returns>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression greater_Than_Expression = null;
            if (!IsValidExpression(greaterThanExprn))
            {
                return greater_Than_Expression;
            }
            // Compares two double subtrees and yields a bool, which RunExpression boxes as the
            // item value.
            greater_Than_Expression = Expression.GreaterThan(BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanExprn.Children.Count; index++)
                {
                    greater_Than_Expression = Expression.GreaterThan(greater_Than_Expression, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return greater_Than_Expression;
        }
        /// <summary>
        /// Create the GreaterThan or Equal to Expression
        /// </summary>
        /// <param name="greaterThanorEqualtoExprn">The configuration element which has GreateThanorEqualto Expression definition</param>
        /// <returns>GreaterThan or EqualTo Expression</returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            Expression greaterThanorEqual_Expression = null;
            try
            {
                if (!IsValidExpression(greaterThanorEqualtoExprn))
                {
                    return greaterThanorEqual_Expression;
                }
              
                // Yields a bool, true when the first child is at least the second. Errors are
                // logged and null is returned rather than thrown.
                greaterThanorEqual_Expression = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (greaterThanorEqualtoExprn.Children.Count > 2)
                {
                    for (int index = 2; index < greaterThanorEqualtoExprn.Children.Count; index++)
                    {
                        greaterThanorEqual_Expression = Expression.GreaterThanOrEqual(greaterThanorEqual_Expression, BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return greaterThanorEqual_Expression;
        }
        /// <summary>
        /// Create the Abs Expression
        /// </summary>
        /// <param name="absExprDefinition">The configuration element which has Abs Expression definition.</param>
        /// <returns>Abs Expression</returns>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            // More than one child is rejected. With zero children, BuildExpression receives null,
            // returns null, and the compile on the next lines throws.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }
            Expression abs_Expression = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            // The child subtree is compiled and run once here, at build time, to find its sign.
            // Because operands are constants in the tree, this value matches what the final
            // evaluation will produce.
            double val = Convert.ToDouble(Expression.Lambda<Func<object>>(Expression.Convert(abs_Expression, typeof(object))).Compile().Invoke());
            if (val < 0)
            {
                // Example: a child evaluating to -3.5 is multiplied by -1 to give 3.5. A child
                // evaluating to 2 is returned unchanged.
                Expression valExp = Expression.Constant(-1);
                // Expression.Multiply requires both operands to have the same type, so the int -1
                // is converted to the child's type, which is double for numeric leaves.
                abs_Expression = Expression.Multiply(abs_Expression, Expression.Convert(valExp, abs_Expression.Type));
            }
            return abs_Expression;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Builds the expression tree for the given expression definition
        /// </summary>
        /// <param name="exprn">The expression definition</param>
        /// <returns>The built expression, or null for an unknown definition</returns>
        protected override Expression BuildExpression(ExpressionDefinition exprn)
        {
            // Stays null for a null definition or an unrecognised definition type. Callers then
            // hit that null when they combine or compile the tree.
            Expression expression = null;
            // The type tests run in this order, and the first match decides the builder.
            if (exprn is OperandExpressionDefinition)
            {
                expression = CreateOperandExpression(exprn as OperandExpressionDefinition);
            }
            else if (exprn is ConstantExprDefinition)
            {
                expression = CreateConstantExpression(exprn as ConstantExprDefinition);
            }
            else if (exprn is AddExprDefinition)
            {
                expression = CreateAddExpression(exprn as AddExprDefinition);
            }
            else if (exprn is SubtractExprDefinition)
            {
                expression = CreateSubtractExpression(exprn as SubtractExprDefinition);
            }
            else if (exprn is MultiplyExprDefinition)
            {
                expression = CreateMultiplyExpression(exprn as MultiplyExprDefinition);
            }
            else if (exprn is DivideExprDefinition)
            {
                expression = CreateDivideExpression(exprn as DivideExprDefinition);
            }
            else if (exprn is GreaterThanExprDefinition)
            {
                expression = CreateGreaterThanExpression(exprn as GreaterThanExprDefinition);
            }
            else if (exprn is GreaterThanorEqualtoExprDefinition)
            {
                expression = CreateGreaterThanorEqualtoExprDefinition(exprn as GreaterThanorEqualtoExprDefinition);
            }
            else if (exprn is AbsExprDefinition)
            {
                expression = CreateAbsExpression(exprn as AbsExprDefinition);
            }
            return expression;
            
        }
        /// <summary>
        /// Builds, compiles and evaluates the expression
        /// </summary>
        /// <param name="expressionDefinition">The expression definition</param>
        /// <returns>The evaluated item value</returns>
        protected override ItemValueResult RunExpression (ExpressionDefinition expressionDefinition )
        {
            // Starts Good with a local timestamp and no quality. Only an exception in the try
            // block downgrades the status.
            ItemValueResult itemResult = new ItemValueResult
            {
                StatusCode = StatusCode.Good.Code,
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false
            };
            try
            {
                // Converting the root to object lets any result type fit Func<object>, so both a
                // double sum and a bool comparison can be returned. The compile happens on each
                // call.
                Func<object> func  = Expression.Lambda<Func<object>>(Expression.Convert(BuildExpression(expressionDefinition), typeof(object))).Compile();
                itemResult.Value = func.Invoke();
                // A result whose text is "NaN", such as 0.0 / 0.0, is replaced by an int 0.
                if ((itemResult.Value != null) && (itemResult.Value != null) && ((itemResult.Value).ToString().Equals("NaN")))
                {
                    itemResult.Value = 0;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem in Build or Run Expression :",e);
                // Any failure to build, compile or invoke the tree ends here. The status becomes
                // Bad and Value is left unset.
                itemResult.StatusCode = (StatusCode.Bad.Code);
            }
            return itemResult;
        }
        #endregion
        /// <summary>
        /// Gets the host value of the operand from the read register data
        /// </summary>
        /// <param name="operandExprn">The operand definition</param>
        /// <returns>The host value, or null on failure</returns>
        private object GetValue(OperandExpressionDefinition operandExprn)
        {
            // Stays null on any failure, and CreateOperandExpression turns that null into an
            // error.
            object retVal = null;
            try
            {
                // Takes the first read result whose tag name equals the operand's register name,
                // using case-sensitive string equality.
                ModbusItemValueResult modbusRead = _ModbusItemResultCollection.Where(I => (I.Tag).Name == operandExprn.Register).FirstOrDefault();

                // The register must have been read and must hold raw bytes. Anything else is
                // treated as a read failure.
                if ((modbusRead == null) || (modbusRead.Value == null) || (!(modbusRead.Value is byte[])))
                {
                    throw new Exception(string.Format("ArithmeticExpressionReadCommand::GetValue: Failed to read register {0} ", operandExprn.Register));
                }
                // Operands shorter than two bytes read from the reversed buffer. For register
                // bytes 0x12 0x34 with Length 1 and Index 0, the copied byte is 0x34; with Length
                // 2 and Index 0, the bytes stay 0x12 0x34.
                var registerData = (operandExprn.Length < 2 ? (modbusRead.Value as byte[]).Reverse().ToArray() : modbusRead.Value as byte[]);
                var pOperand = new byte[operandExprn.Length];
                // Index is the byte offset into that buffer.
                var bufferIndex = operandExprn.Index;
                // If Index plus Length runs past the buffer, BlockCopy throws. The catch below
                // then logs the error and null is returned.
                Buffer.BlockCopy(registerData, bufferIndex, pOperand, 0, operandExprn.Length);
                // GetHostValue is inherited and decodes the copied bytes according to the
                // operand's configured Type.
                retVal = GetHostValue(pOperand, operandExprn.Type);
            }
            catch (Exception e)
            {
                // Errors are logged here rather than rethrown, so callers only see a null value
                // and raise their own error message.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return retVal;
        }
    }
#endregion
}
