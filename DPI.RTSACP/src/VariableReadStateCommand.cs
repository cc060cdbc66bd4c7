/*
 * Maps each requested item to one of its configured state values by testing the states' boolean
 * expressions against register data that has already been read. GetReadCommandParameters gathers
 * the registers that every state expression needs into the inherited _ReadCommandParameters
 * collection. Read then runs each state's expression through the base class's RunExpression and
 * reports the first state whose expression is true. BuildExpression extends the base class's
 * builder with constants, register operands, read-status checks, comparisons and And/Or, and those
 * builders call back into BuildExpression for their children, so nested definitions recurse.
 * Operand values and statuses are looked up in _RTSACPItemResultCollection while the tree is
 * built, so register data missing from it gives a null operand or the default status.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Each item name resolves to a VariableReadStateCommandDefinition whose Children are
    /// StateItemDefinitions; each state carries a Value and, as its first child, the expression
    /// that selects it.
    /// </summary>
    public class VariableReadStateCommand : LogicalExpressionReadCommand
    {
        #region ============== CONSTRUCTORS ================
        /// <summary>
        /// Instantiates the VariableReadStateCommand instance.
        /// </summary>
        /// <param name="dataSource">IRTSACPDataSource instance</param>
        public VariableReadStateCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion ============ CONSTRUCTORS ================

        #region PUBLIC METHODS
        /// <summary>
        /// Gets the read command parameters. Converts the VariableReadStateCommand to RTSACP items required for
        /// reading.
        /// </summary>
        /// <param name="itemsToRead">Items to read.</param>
        public override RTSACPItemCollection GetReadCommandParameters(SOLRELIO.Data.ItemCollection itemsToRead)
        {
            // Emptied first so that registers gathered for an earlier batch are not carried into
            // this one; the collection returned below is this same field.
            _ReadCommandParameters.Clear();
            foreach (SOLRELIO.Data.Item itemToRead in itemsToRead)
            {
                try
                {
                    // The as-cast yields null both when no definition exists and when the
                    // definition is of another type; either case is logged below and the item adds
                    // no registers.
                    VariableReadStateCommandDefinition compositeBoolItemDefn = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name) as VariableReadStateCommandDefinition;
                    if (compositeBoolItemDefn != null)
                    {
                        //All child expression should be parsed one by one to get the RTSACP items required for READ
                        foreach(SOLRELIO.Common.StateItemDefinition stateItem in compositeBoolItemDefn.Children)
                        {
                            // Only the first child of each state holds its expression, and it is
                            // parsed to collect the registers that must be read. As in Read,
                            // states with no children are skipped.
                            if (stateItem != null && stateItem.Children != null && stateItem.Children.Count > 0)
                                ParseExprnAndAddRTSACPItem(stateItem.Children.ElementAt(0) as SOLRELIO.Definitions.ExpressionDefinition);
                        }
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        String.Format("LogicalExpressionReadCommand::GetRTSACPItemCollection: RTSACPCompositeBoolDataItemDefinition is not found for {0}",itemToRead.Name));
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    // A configuration failure for one item is logged and the loop moves on, so the
                    // remaining items still contribute their registers; other exception types are
                    // not caught here and end the call.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in GetReadCommandParameters", ex);
                }
            }//foreach
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Read command for the VariableReadStateCommand
        /// </summary>
        /// <param name="context">Operation Context</param>
        /// <param name="itemsToRead">Items to read.</param>
        /// <param name="values">values of the items to read.</param>
        /// <param name="diagnosticInfoCollection">diagnostic info of the items to read.</param>
        /// <returns>status code indicating success or failure</returns>
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Starts Good and can only be lowered: the scan in the finally block sets it to Bad
            // and nothing sets it back.
            StatusCode readStatus = StatusCode.Good;
            values = new SOLRELIO.Data.ItemValueResultCollection();
            // values and diagnosticInfoCollection each receive exactly one entry per input item,
            // added in the finally block, so index n in each matches the nth item read.
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            foreach (SOLRELIO.Data.Item itemToRead in itemsToRead)
            {
                SOLRELIO.Data.ItemValueResult value = null;
                // Defaults to Bad; only a matched state replaces it with the expression result's
                // status, so a missing definition, no match or an unexpected exception all report
                // Bad.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    // A null here leaves value null; that null is still added to values and forces
                    // the overall result to Bad.
                    VariableReadStateCommandDefinition compositeBoolItemDefn = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name) as VariableReadStateCommandDefinition;
                    bool stateMatched = false;
                    if (compositeBoolItemDefn != null)
                    {
                        // States are tried in configured order and the first one whose expression
                        // is true wins. Example: for states A, B and C, where A evaluates false
                        // and B and C true, the item gets B's Value and C is never evaluated.
                        foreach (SOLRELIO.Common.StateItemDefinition stateItem in compositeBoolItemDefn.Children)
                        {
                            if (stateItem != null && stateItem.Children != null && stateItem.Children.Count > 0)
                            {
                                // Only the first child of the state is used as its selecting
                                // expression. value is overwritten for each state, so after a
                                // non-matching state it holds that state's result until it is
                                // replaced.
                                value = RunExpression(stateItem.Children.ElementAt(0) as SOLRELIO.Definitions.ExpressionDefinition);
                                // The expression result is read as a boolean and then replaced
                                // with the state's own value.
                                if (value != null && value.Value != null && Convert.ToBoolean(value.Value))
                                {
                                    // The result object from the expression is reused: its status
                                    // stays as the expression returned it, and only Value is
                                    // swapped for the state's Value.
                                    value.Value = stateItem.Value;
                                    diagnosticInfo.StatusCode = value.StatusCode;
                                    stateMatched = true;
                                    break;
                                }
                            }
                        }
                        // When no state matches, the item is recorded as Bad with no value.
                        if (!stateMatched)
                            value = new SOLRELIO.Data.ItemValueResult() { StatusCode = StatusCode.Bad };
                        // Name is set on both the matched result and the Bad placeholder, so every
                        // non-null entry can be tied back to its item.
                        value.Name = itemToRead.Name;
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        String.Format("VariableReadStateCommand::Read: VariableReadStateCommandDefinition is not defined for {0}",itemToRead.Name));
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration exception while reading VariableReadStateCommand :: Read ", ex);
                    // value is non-null only if the exception came after an expression had run; it
                    // then keeps its place in values but carries the exception's status code.
                    if (value != null)
                        value.StatusCode = (StatusCode)ex.StatusCode;
                    // The exception's own DiagnosticInfo replaces the Bad default for this item.
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    // Any other exception is only logged: value keeps whatever it held, possibly
                    // null, and the diagnostic stays Bad.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception while reading in VariableReadStateCommand :: Read ", ex);
                }
                finally
                {
                    // Runs on every path, including the error paths, which keeps values and
                    // diagnostics aligned with itemsToRead.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(value);
                    //calculate cumulative bad status
                    foreach (var val in values)
                    {
                        // The whole collection is rescanned after each add, so one null or error
                        // entry makes the result Bad. Example: three items where the second has no
                        // definition give values [v1, null, v3] and a return of Bad, even if v1
                        // and v3 are Good.
                        if (val == null || SOLRELIO.Common.StatusCode.IsError(val.StatusCode))
                        {
                            readStatus = StatusCode.Bad;
                            break;
                        }
                    }
                }
            }
            // An empty itemsToRead returns Good with both output collections empty.
            return readStatus;
        }
        #endregion PUBLIC METHODS

        #region PROTECTED METHODS
        /// <summary>
        /// Creates the Expression for Variable Status.
        /// </summary>
        /// <param name="statusExprn">Variable Status ExpressionDefinition instance </param>
        /// <returns> the variable status expression </returns>
        private Expression CreateVariableStatusExpression(SOLRELIO.Definitions.VariableReadStatusExpressionDefinition statusExprn)
        {
            // The register's status is fetched from the already-read results at build time, so the
            // node returned below compares two constants.
            object dataValue = GetVaribleReadStatus(statusExprn);
            if (dataValue == null)
            {
                throw new Exception(String.Format("VariableReadStateCommand::CreateCompareExpression: ComparisionExpressionDefinition {0} value is null", statusExprn.Register.ToString()));
            }
            // The comparison is textual: the read status and the configured Status are both turned
            // into strings and tested for equality, so they match only when they format
            // identically. Example: a read status of 0 and a configured integer Status of 0 both
            // become "0" and the node evaluates true.
            Expression expStatus = Expression.Equal(Expression.Constant(Convert.ToString(dataValue)), Expression.Constant(Convert.ToString(statusExprn.Status)));
            return expStatus;
        }

        /// <summary>
        /// Creates the Expression for ConstantExprDefinition.
        /// </summary>
        /// <param name="constExprn">ConstantExprDefinition instance </param>
        /// <returns> the constant expression </returns>
        private Expression CreateConstantExpression(SOLRELIO.Definitions.ConstantExprDefinition constExprn)
        {
            // A missing constant is thrown as an error, unlike a missing operand value, which
            // yields null; when the constant sits inside a comparison or an And/Or, that builder's
            // catch logs the exception.
            if (constExprn.ConstantValue == null)
            {
                throw new Exception(String.Format("VariableReadStateCommand::CreateConstantExpression: ConstantExprDefinition {0} value is null", constExprn.Name));
            }
            double dblVal = Convert.ToDouble(constExprn.ConstantValue);
            return Expression.Constant(dblVal);
        }

        /// <summary>
        /// Creates the Expression for OperandExpressionDefinition.
        /// </summary>
        /// <param name="operandExprn">OperandExpressionDefinition instance </param>
        /// <returns> the operand value expression</returns>
        private Expression CreateOperandExpression(SOLRELIO.Definitions.OperandExpressionDefinition operandExprn)
        {
            // Returns null rather than throwing when the register has no usable value, and each
            // enclosing comparison or And/Or then also yields null.
            object dataValue = GetValue(operandExprn);
            if (dataValue == null)
            {
                return null;
            }
            // Example: a host value of (short)42 becomes the constant 42.0.
            double operandVal = Convert.ToDouble(dataValue);
            return Expression.Constant(operandVal);
        }

        /// <summary>
        /// Creates the Expression for GreaterThanExprDefinition.
        /// </summary>
        /// <param name="greaterThanExprn">GreaterThanExprDefinition instance </param>
        /// <returns> the greater than expression </returns>
        private Expression CreateGreaterThanExpression(SOLRELIO.Definitions.GreaterThanExprDefinition greaterThanExprn)
        {
            Expression greaterThanExpr = null;
            try
            {
                // IsValidExpression is checked before any child is touched; when it rejects the
                // definition, the builder returns null.
                if (!IsValidExpression(greaterThanExprn))
                    return greaterThanExpr;

                // Operands are built through the virtual BuildExpression, so nested definitions go
                // back through the base class first and may be of any supported kind.
                Expression operand1 = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as SOLRELIO.Definitions.ExpressionDefinition);

                // A null operand, such as a register with no data, ends the build with null
                // instead of letting Expression.GreaterThan throw.
                if (operand1 == null)
                    return null;

                Expression operand2 = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as SOLRELIO.Definitions.ExpressionDefinition);

                if (operand2 == null)
                    return null;

                greaterThanExpr = Expression.GreaterThan(operand1, operand2);
                // Children past the second are folded in from left to right, each compared with
                // the expression built so far.
                if (greaterThanExprn.Children.Count > 2)
                    for (int childCount = 2; childCount < greaterThanExprn.Children.Count; childCount++)
                    {
                        greaterThanExpr = Expression.GreaterThan(greaterThanExpr, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(childCount) as SOLRELIO.Definitions.ExpressionDefinition));
                    }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown; the method then returns whatever
                // greaterThanExpr holds, which is null if the failure came before the first
                // comparison was built.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return greaterThanExpr;
        }

        /// <summary>
        /// Creates the Expression for LessThanExprDefinition.
        /// </summary>
        /// <param name="LessThanExprn">LessThanExprDefinition instance </param>
        /// <returns> the less than expression </returns>
        private Expression CreateLessThanExpression(SOLRELIO.Definitions.LessThanExprDefinition LessThanExprn)
        {
            // Follows the same steps as CreateGreaterThanExpression using Expression.LessThan,
            // including returning null for a rejected definition or for a null first or second
            // operand.
            Expression greaterThanExpr = null;
            try
            {
                if (!IsValidExpression(LessThanExprn))
                    return greaterThanExpr;

                Expression operand1 = BuildExpression(LessThanExprn.Children.ElementAtOrDefault(0) as SOLRELIO.Definitions.ExpressionDefinition);

                if (operand1 == null)
                    return null;

                Expression operand2 = BuildExpression(LessThanExprn.Children.ElementAtOrDefault(1) as SOLRELIO.Definitions.ExpressionDefinition);

                if (operand2 == null)
                    return null;

                greaterThanExpr = Expression.LessThan(operand1, operand2);
                if (LessThanExprn.Children.Count > 2)
                    for (int childCount = 2; childCount < LessThanExprn.Children.Count; childCount++)
                    {
                        greaterThanExpr = Expression.LessThan(greaterThanExpr, BuildExpression(LessThanExprn.Children.ElementAtOrDefault(childCount) as SOLRELIO.Definitions.ExpressionDefinition));
                    }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return greaterThanExpr;
        }

        /// <summary>
        /// Creates the Expression for GreaterThanorEqualtoExprDefinition.
        /// </summary>
        /// <param name="greaterThanorEqualtoExprn">GreaterThanorEqualtoExprDefinition instance </param>
        /// <returns> the greater than or equal expression </returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(SOLRELIO.Definitions.GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            Expression greaterThanOrEqualToExpr = null;
            try
            {
                if (!IsValidExpression(greaterThanorEqualtoExprn))
                    return greaterThanOrEqualToExpr;

                // Unlike the greater-than and less-than builders, this one does not check its
                // operands first; a null operand makes Expression.GreaterThanOrEqual throw
                // ArgumentNullException, which the catch logs, and null is returned.
                greaterThanOrEqualToExpr = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as SOLRELIO.Definitions.ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as SOLRELIO.Definitions.ExpressionDefinition));
                if (greaterThanorEqualtoExprn.Children.Count > 2)
                    for (int childCount = 2; childCount < greaterThanorEqualtoExprn.Children.Count; childCount++)
                    {
                        greaterThanOrEqualToExpr = Expression.GreaterThanOrEqual(greaterThanOrEqualToExpr, BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(childCount) as SOLRELIO.Definitions.ExpressionDefinition));
                    }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return greaterThanOrEqualToExpr;
        }

        /// <summary>
        /// Creates the Expression for OrExprDefinition.
        /// </summary>
        /// <param name="orExprn">OrExprDefinition instance </param>
        /// <returns> the or expression </returns>
        private Expression CreateOrExpression(SOLRELIO.Definitions.OrExprDefinition orExprn)
        {
            Expression orExpr = null;
            try
            {
                if (!IsValidExpression(orExprn))
                    return orExpr;

                // Expression.Or on booleans is a logical OR that evaluates both sides without
                // short-circuiting, so the children are expected to build to boolean nodes such as
                // comparisons or status checks. A null first or second child throws inside the
                // try, and the builder returns null.
                orExpr = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as SOLRELIO.Definitions.ExpressionDefinition), BuildExpression(orExprn.Children.ElementAtOrDefault(1) as SOLRELIO.Definitions.ExpressionDefinition));
                if (orExprn.Children.Count > 2)
                    for (int childCount = 2; childCount < orExprn.Children.Count; childCount++)
                    {
                        // Further children are combined from left to right: with four children the
                        // result is ((c0 | c1) | c2) | c3.
                        orExpr = Expression.Or(orExpr, BuildExpression(orExprn.Children.ElementAtOrDefault(childCount) as SOLRELIO.Definitions.ExpressionDefinition));
                    }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return orExpr;
        }
        /// <summary>
        /// Creates the Expression for AndExprDefinition.
        /// </summary>
        /// <param name="andExprn">AndExprDefinition instance </param>
        /// <returns> the and expression </returns>
        private Expression CreateAndExpression(SOLRELIO.Definitions.AndExprDefinition andExprn)
        {
            Expression andExpr = null;
            try
            {
                if (!IsValidExpression(andExprn))
                    return andExpr;

                // Same structure as CreateOrExpression but with a non-short-circuit logical AND:
                // three children give (c0 & c1) & c2, and a null first or second child leads to a
                // logged exception and a null result.
                andExpr = Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as SOLRELIO.Definitions.ExpressionDefinition), BuildExpression(andExprn.Children.ElementAtOrDefault(1) as SOLRELIO.Definitions.ExpressionDefinition));
                if (andExprn.Children.Count > 2)
                    for (int childCount = 2; childCount < andExprn.Children.Count; childCount++)
                    {
                        andExpr = Expression.And(andExpr, BuildExpression(andExprn.Children.ElementAtOrDefault(childCount) as SOLRELIO.Definitions.ExpressionDefinition));
                    }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return andExpr;
        }

        /// <summary>
        /// Builds the expression and returns a relational expression tree.
        /// </summary>
        /// <param name="exprn">ExpressionDefinition instance</param>
        /// <returns>the corresponding boolean expression</returns>
        protected override Expression BuildExpression(SOLRELIO.Definitions.ExpressionDefinition exprn)
        {
            // The base class gets the first attempt; the kinds below are built only when it
            // returns null, and a definition of none of these kinds leaves the result null.
            Expression expression = base.BuildExpression(exprn);
            if (expression == null)
            {
                // The type tests run in this order and the first match wins, so a definition that
                // would pass several tests goes to the earliest one.
                if (exprn is SOLRELIO.Definitions.ConstantExprDefinition)
                {
                    expression = CreateConstantExpression(exprn as SOLRELIO.Definitions.ConstantExprDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.GreaterThanExprDefinition)
                {
                    expression = CreateGreaterThanExpression(exprn as SOLRELIO.Definitions.GreaterThanExprDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.OperandExpressionDefinition)
                {
                    expression = CreateOperandExpression(exprn as OperandExpressionDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.VariableReadStatusExpressionDefinition)
                {
                    expression = CreateVariableStatusExpression(exprn as SOLRELIO.Definitions.VariableReadStatusExpressionDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.OrExprDefinition)
                {
                    expression = CreateOrExpression(exprn as SOLRELIO.Definitions.OrExprDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.AndExprDefinition)
                {
                    expression = CreateAndExpression(exprn as SOLRELIO.Definitions.AndExprDefinition);
                }
                else if (exprn is SOLRELIO.Definitions.LessThanExprDefinition)
                {
                    expression = CreateLessThanExpression(exprn as SOLRELIO.Definitions.LessThanExprDefinition);
                }
            }
            return expression;
        }

        /// <summary>
        /// Gets the value for ComparisionExpressionDefinitions.
        /// </summary>
        /// <param name="operandExprn">ComparisionExpressionDefinition instance</param>
        /// <returns>Data value.</returns>
        private object GetValue(SOLRELIO.Definitions.ComparisionExpressionDefinition operandExprn)
        {
            object dataValue = null;
            // The register is found by comparing Register.ToString() with the Name of each
            // result's Tag cast to ConfigurationElement, and the first match is used; a Tag of
            // another type makes the cast throw, which the catch below logs.
            try
            {
                //get the item
                RTSACPItemValueResult item = _RTSACPItemResultCollection.Where(I => ((SOLRELIO.Configuration.ConfigurationElement)I.Tag).Name == operandExprn.Register.ToString()).FirstOrDefault();
                // A missing register, a null value or a value that is not a byte array all return
                // null.
                if (item != null && item.Value != null)
                {
                    if (item.Value is byte[])
                    {
                        byte[] itemData;

                        // With Length below 2 the whole buffer is reversed before slicing, so
                        // Index counts from the last byte; with Length 2 or more the bytes are
                        // taken in read order. Example: for [0x10, 0x20, 0x30, 0x40], Length 1
                        // with Index 0 gives [0x40], while Length 2 with Index 1 gives [0x20,
                        // 0x30].
                        if (operandExprn.Length < 2)
                        {
                            itemData = (item.Value as byte[]).Reverse().ToArray();
                        }
                        else
                        {
                            itemData = item.Value as byte[];
                        }

                        byte[] subParamData = new byte[operandExprn.Length];

                        //extract the required data                        
                        int operandIndex = operandExprn.Index;
                        // If Index plus Length runs past the buffer, or Index is negative,
                        // Buffer.BlockCopy throws; the catch logs it and null is returned.
                        Buffer.BlockCopy(itemData, operandIndex, subParamData, 0, operandExprn.Length);

                        // GetHostValue turns the extracted bytes into a value of the configured
                        // Type; that result is what CreateOperandExpression converts to double.
                        dataValue = GetHostValue(subParamData, operandExprn.Type);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return dataValue;
        }

        /// <summary>
        /// Gets the value for Variable read status Expressions.
        /// </summary>
        /// <param name="operandExprn">VariableReadStatusExpressionDefinition instance</param>
        /// <returns>Status value.</returns>
        private uint GetVaribleReadStatus(SOLRELIO.Definitions.VariableReadStatusExpressionDefinition operandExprn)
        {
            // Returned unchanged when no result carries the register's name. Unlike GetValue there
            // is no try block, so a lookup failure propagates to the builder that called this.
            uint StatusValue = 0x80000000;
            //get the item
            RTSACPItemValueResult item = _RTSACPItemResultCollection.Where(I => ((SOLRELIO.Configuration.ConfigurationElement)I.Tag).Name == operandExprn.Register.ToString()).FirstOrDefault();
            if (item != null)
            {
                // The result's status is returned even when its Value is null, so a status check
                // does not depend on the register's data being usable.
                StatusValue = item.StatusCode;
            }

            return StatusValue;
        }
        #endregion PROTECTED METHODS
    }
}
