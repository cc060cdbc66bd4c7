/*
 * Evaluates configured arithmetic and comparison formulas for RTSACP read requests. Read looks up
 * each item's definition and passes its first child to RunExpression. RunExpression has
 * BuildExpression turn the definition tree into a LINQ expression tree, compiles it and invokes
 * it. Each leaf operand becomes a double constant sliced out of the raw bytes already held in the
 * inherited _RTSACPItemResultCollection, so that collection must hold the referenced tags before
 * an item is read. Build failures either surface as exceptions caught in RunExpression or as null
 * subtrees, and both end as a Bad result.
 */
using System.Linq;
using System.Linq.Expressions;
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;
using System.Reflection;
using System.Threading;
using Ninject;

namespace SOLRELIO.RTSACP
{
    public class ArithmeticExpressionReadCommand : LogicalExpressionReadCommand
    {
        // CONSTRUCTOR
        public ArithmeticExpressionReadCommand(IRTSACPDataSource datasource)
            : base(datasource)
        { }

        // RTSACPReadCommand OVERRIDES
        #region READ ITEMS
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult result = null;
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo();
                // Bad is the default, so the diagnostic stays Bad unless the evaluation below
                // reaches the line that copies the result's own status.
                diagnosticInfo.StatusCode = StatusCode.Bad;
                try
                {
                    // The item's definition is expected to be a LogicalExpressionCommandDefinition
                    // whose first child is the root of the formula; any further children are
                    // ignored.
                    LogicalExpressionCommandDefinition logicalExpressionCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    ExpressionDefinition exprDefnCommand = logicalExpressionCommandDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                    result = RunExpression(exprDefnCommand);
                    result.Name = item.Name;
                    diagnosticInfo.StatusCode = result.StatusCode;
                    if (StatusCode.IsError(result.StatusCode))
                        status = result.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    diagnosticInfo = ex.DiagnosticInfo;
                    result = new ItemValueResult() { StatusCode = StatusCode.Bad, Name = item.Name };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem Reading value in itemsToRead as set as Configuration", ex);
                }
                finally
                {
                    // Running in finally keeps values and diagnosticInfoCollection the same length
                    // and index-aligned with itemsToRead for every item that reaches this point.
                    values.Add(result);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return status;
        }
        #endregion

        #region ARITHMETIC CONFIGURATION BUILDER
        /// <summary>
        /// Folds all children left to right with addition, so children [a, b, c] give (a + b) + c.
        /// Exceptions are logged and swallowed, and the method returns whatever has been assigned
        /// so far, which is null if the first addition never completed.
        /// </summary>
        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            Expression addExpression = null;
            try
            {
                // When IsValidExpression rejects the definition, null is returned and the
                // enclosing build or RunExpression turns that into a failure.
                if (!IsValidExpression(addExprDefinition))
                    return addExpression;

                addExpression = Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (addExprDefinition.Children.Count > 2)
                {
                    for (int iCount = 2; iCount < addExprDefinition.Children.Count; iCount++)
                    {
                        addExpression = Expression.Add(addExpression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return addExpression;
        }

        /// <summary>
        /// Left fold with subtraction: children [10, 3, 2] give (10 - 3) - 2 = 5. Unlike the add,
        /// multiply and divide builders there is no try block, so exceptions from building children
        /// propagate to the caller.
        /// </summary>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExpression)
        {
            Expression subtractExprn = null;
            if (!IsValidExpression(subtractExpression))
                return subtractExprn;

            subtractExprn = Expression.Subtract(BuildExpression(subtractExpression.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(subtractExpression.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (subtractExpression.Children.Count > 2)
            {
                for (int iCount = 2; iCount < subtractExpression.Children.Count; iCount++)
                {
                    subtractExprn = Expression.Subtract(subtractExprn, BuildExpression(subtractExpression.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                }
            }
            return subtractExprn;
        }

        /// <summary>
        /// Left fold with multiplication, with the same logging and return behaviour as
        /// CreateAddExpression.
        /// </summary>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprn)
        {
            Expression multiplyExpress = null;
            try
            {
                if (!IsValidExpression(multiplyExprn))
                    return multiplyExpress;
                multiplyExpress = Expression.Multiply(BuildExpression(multiplyExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(multiplyExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (multiplyExprn.Children.Count > 2)
                {
                    for (int iCount = 2; iCount < multiplyExprn.Children.Count; iCount++)
                    {
                        multiplyExpress = Expression.Multiply(multiplyExpress, BuildExpression(multiplyExprn.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return multiplyExpress;
        }

        /// <summary>
        /// Left fold with division: children [100, 5, 2] give (100 / 5) / 2 = 10. Operands are
        /// doubles, so a zero divisor yields infinity or NaN rather than an exception, and NaN is
        /// later reported as 0 by RunExpression.
        /// </summary>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprn)
        {
            Expression divideExpress = null;
            try
            {
                if (!IsValidExpression(divideExprn))
                    return divideExpress;
                divideExpress = Expression.Divide(BuildExpression(divideExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(divideExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (divideExprn.Children.Count > 2)
                {
                    for (int iCount = 2; iCount < divideExprn.Children.Count; iCount++)
                    {
                        divideExpress = Expression.Divide(divideExpress, BuildExpression(divideExprn.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return divideExpress;
        }

        /// <summary>
        /// Turns a byte-sourced operand into a double constant, so its value is fixed when the tree
        /// is built rather than when the compiled delegate runs.
        /// </summary>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExprn)
        {
            object hostValue = GetValue(operandExprn);
            // GetValue logs and returns null on any failure, so this throw is what aborts the
            // build and makes RunExpression report Bad.
            if (hostValue == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateOperandExpression: OperandExpressionDefinition {0} value is null", operandExprn.Number.ToString()));
            }
            double dblValue = Convert.ToDouble(hostValue);
            ConstantExpression constant = Expression.Constant(dblValue);
            return constant;
        }

        /// <summary>
        /// Every constant is converted to double, which gives all arithmetic nodes matching operand
        /// types as LINQ expression nodes require.
        /// </summary>
        private Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            if (constExprn.ConstantValue == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::BuildExpression: CreateConstantExpression {0} value is null", constExprn.Name));
            }
            double value = Convert.ToDouble(constExprn.ConstantValue);
            ConstantExpression constant = Expression.Constant(value);
            return constant;
        }
        #endregion

        #region LOGICAL CONFIGURATION BUILDER
        /// <summary>
        /// Compares the first two children with greater-than and yields a bool-typed node. This
        /// builder has no try block, so errors go to the caller.
        /// </summary>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression greaterThanExpress = null;
            if (!IsValidExpression(greaterThanExprn))
                return greaterThanExpress;

            greaterThanExpress = Expression.GreaterThan(BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int iCount = 2; iCount < greaterThanExprn.Children.Count; iCount++)
                {
                    greaterThanExpress = Expression.GreaterThan(greaterThanExpress, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                }
            }
            return greaterThanExpress;
        }

        /// <summary>
        /// Same comparison pattern with greater-than-or-equal, but exceptions are logged and
        /// swallowed, and the value assigned so far is returned.
        /// </summary>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            Expression greaterThanorEqualExpress = null;
            try
            {
                if (!IsValidExpression(greaterThanorEqualtoExprn))
                    return greaterThanorEqualExpress;

                greaterThanorEqualExpress = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
                if (greaterThanorEqualtoExprn.Children.Count > 2)
                {
                    for (int iCount = 2; iCount < greaterThanorEqualtoExprn.Children.Count; iCount++)
                    {
                        greaterThanorEqualExpress = Expression.GreaterThanOrEqual(greaterThanorEqualExpress, BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(iCount) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return greaterThanorEqualExpress;
        }

        /// <summary>
        /// Builds the child once and evaluates it immediately to decide the sign. For example, a
        /// child of -4.0 is wrapped as -4.0 * -1.0, which evaluates to 4.0, while a child of 4.0 is
        /// returned unchanged.
        /// </summary>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }
            Expression expression = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            // Boxing to object lets one Func<object> signature compile whatever type the child
            // expression has.
            Expression convertedExpression = Expression.Convert(expression, typeof(object));
            var lambda = Expression.Lambda<Func<object>>(convertedExpression);
            Func<object> compiled = lambda.Compile();
            object result = compiled();
            if (Convert.ToDouble(result) < 0)
            {
                Expression minus = Expression.Constant(-1);
                // The int constant -1 is converted to the child's type because Expression.Multiply
                // requires both operands to share a type.
                expression = Expression.Multiply(expression, Expression.Convert(minus, expression.Type));
            }
            return expression;
        }
        #endregion

        #region EXPRESSION BUILDER
        /// <summary>
        /// Dispatches on the runtime type of the definition to the matching builder. An
        /// unrecognised type or a null definition matches no branch and yields null.
        /// </summary>
        protected override Expression BuildExpression(ExpressionDefinition exprn)
        {
            Expression expression = null;
            if (exprn is OperandExpressionDefinition)
            {
                //Construct the Operand Expression
                expression = CreateOperandExpression(exprn as OperandExpressionDefinition);
            }
            else if (exprn is ConstantExprDefinition)
            {
                //Construct the Constant Expression
                expression = CreateConstantExpression(exprn as ConstantExprDefinition);
            }
            else if (exprn is AddExprDefinition)
            {
                //Construct the Add Expression
                expression = CreateAddExpression(exprn as AddExprDefinition);
            }
            else if (exprn is SubtractExprDefinition)
            {
                //Construct the Subtract Expression
                expression = CreateSubtractExpression(exprn as SubtractExprDefinition);
            }
            else if (exprn is MultiplyExprDefinition)
            {
                //Construct the multiply Expression
                expression = CreateMultiplyExpression(exprn as MultiplyExprDefinition);
            }
            else if (exprn is DivideExprDefinition)
            {
                //Construct the Divide Expression
                expression = CreateDivideExpression(exprn as DivideExprDefinition);
            }
            else if (exprn is GreaterThanExprDefinition)
            {
                //construct the Greater than Expression
                expression = CreateGreaterThanExpression(exprn as GreaterThanExprDefinition);
            }
            else if (exprn is GreaterThanorEqualtoExprDefinition)
            {
                //construct the Greater than or Equal to Expression
                expression = CreateGreaterThanorEqualtoExprDefinition(exprn as GreaterThanorEqualtoExprDefinition);
            }
            else if (exprn is AbsExprDefinition)
            {
                //construct the Abs 
                expression = CreateAbsExpression(exprn as AbsExprDefinition);
            }
            // A null return here makes Expression.Convert in RunExpression or CreateAbsExpression
            // throw.
            return expression;
        }

        /// <summary>
        /// Evaluates one formula and wraps it in a result carrying the local-time evaluation
        /// timestamp, with no quality flag. Any exception from building, compiling or invoking
        /// leaves Value unset and sets the status to Bad.
        /// </summary>
        protected override ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            ItemValueResult result = new ItemValueResult() { StatusCode = StatusCode.Good };
            result.Timestamp = DateTime.Now;
            result.TimestampSpecified = true;
            result.QualitySpecified = false;

            try
            {
                Expression expression = BuildExpression(expressionDefinition);
                // Converting to object boxes either a double from arithmetic or a bool from a
                // comparison, so both result kinds share one lambda shape.
                Expression convertedExpression = Expression.Convert(expression, typeof(object));
                var lambda = Expression.Lambda<Func<object>>(convertedExpression);
                Func<object> compiled = lambda.Compile();
                result.Value = compiled();
                // A NaN outcome, for example 0.0 / 0.0, is replaced with 0. Note that the
                // replacement is a boxed int, not a double.
                if (result.Value != null && result.Value != null && result.Value.ToString().Equals("NaN"))
                    result.Value = 0;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem in Build or Run Expression :", ex);
                result.StatusCode = StatusCode.Bad;
            }
            return result;
        }

        #endregion

        #region GetValue
        /// <summary>
        /// Extracts the raw bytes for one operand from the already-read item results and converts
        /// them through GetHostValue. Failures of any kind are logged and give null.
        /// </summary>
        private object GetValue(OperandExpressionDefinition operandExprn)
        {
            object result = null;
            try
            {
                // Matches on the operand's Number rendered as a string against each read item's
                // tag name; if several match, the first one is used.
                RTSACPItemValueResult foundItem = _RTSACPItemResultCollection.Where(I => I.Tag.Name == operandExprn.Number.ToString()).FirstOrDefault();
                // The stored value must be a non-null byte array; anything else is treated as a
                // failed read.
                if (foundItem == null || foundItem.Value == null || (!(foundItem.Value is byte[])))
                {
                    throw new Exception(string.Format("ArithmeticExpressionReadCommand::GetValue: Failed to read Object {0} ", operandExprn.Number.ToString()));
                }
                // For lengths below 2 the whole array is reversed before slicing, so Index counts
                // from the end. With a read value of {1, 2, 3}, Length 1 and Index 0, the reversed
                // array is {3, 2, 1} and the byte taken is 3. Longer lengths slice the array in
                // its original order.
                byte[] bytesRead = operandExprn.Length < 2 ? (foundItem.Value as byte[]).Reverse().ToArray() : foundItem.Value as byte[];
                byte[] bytes = new byte[operandExprn.Length];
                int iStartCopy = operandExprn.Index;
                // Buffer.BlockCopy throws when Index plus Length runs past the end of the read
                // bytes. The catch below logs that and leaves the result null.
                Buffer.BlockCopy(bytesRead, iStartCopy, bytes, 0, operandExprn.Length);
                result = GetHostValue(bytes, operandExprn.Type);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name+ "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return result;
        }
        #endregion
    }
}
