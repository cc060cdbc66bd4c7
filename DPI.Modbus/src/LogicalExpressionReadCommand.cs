/*
 * Evaluates boolean items defined as trees of AND, OR, NOT and bit-equality nodes over Modbus
 * register bits. GetReadCommandParameters walks each item's root expression and collects the
 * registers named by its comparison nodes into the shared, de-duplicated _ReadCommandParameters.
 * For each item, Read has BuildExpression turn the tree into a System.Linq.Expressions tree whose
 * leaves are constants taken from _ModbusItemResultCollection, and RunExpression compiles and runs
 * that tree. The registers must already have been read; a register with no result reads as false.
 * Structural errors such as an AND with one operand surface as exceptions, which RunExpression
 * turns into a Bad result.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Declares no fields of its own; it uses the base class's _ReadCommandParameters for the
	/// registers to read and _ModbusItemResultCollection for their results.
	/// </summary>
	public class LogicalExpressionReadCommand : ReadCommand, IReadCommand, IDisposable
	{
        public LogicalExpressionReadCommand(IModbusDataSource datasource)
            : base(datasource)
        { }
        /// <summary>
        /// Clears and refills _ReadCommandParameters on each call. Only the first child of each
        /// definition is used as the expression root, and items whose definition is missing or not
        /// a LogicalExpressionCommandDefinition are logged and skipped.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            this._ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {

                    var bitExprDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    if (bitExprDef != null)
                    {
                        // ElementAtOrDefault gives null when there are no children, and the as
                        // cast gives null for a child that is not an ExpressionDefinition;
                        // ParseExprnAndAddModbusItem ignores a null root.
                        var rootBitExpression = bitExprDef.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                        ParseExprnAndAddModbusItem(rootBitExpression);
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", item.Name));
                    }
                }
                catch (ConfigurationException configurationException)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while Configuring in LogicalExpressionReadCommand", configurationException);
                }
            }
            return this._ReadCommandParameters;
        }
        /// <summary>
        /// Produces one value and one diagnostic per item, in input order; the returned status is
        /// Bad once any gathered value has an error status, and otherwise Good.
        /// </summary>
        public override StatusCode Read(SOLRELIO.Common.OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var result = SOLRELIO.Common.StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new SOLRELIO.Common.DiagnosticInfoCollection(itemsToRead.Count);
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                var diagnosticInfo = new DiagnosticInfo { StatusCode = SOLRELIO.Common.StatusCode.Bad };
                try
                {
                    var bitExprDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    var rootBitExpression = bitExprDef != null ? bitExprDef.Children.ElementAtOrDefault(0) as ExpressionDefinition : null;
                    // RunExpression returns a result with status Bad when the root cannot be built.
                    itemValueResult = RunExpression(rootBitExpression);
                    // RunExpression leaves Name unset, so the item's name is attached here.
                    itemValueResult.Name = item.Name;
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred while calculating LogicalExpressionCommandDefinition", ex);
                    // The exception's own diagnostic replaces the default Bad one built above.
                    diagnosticInfo = ex.DiagnosticInfo;
                    itemValueResult = new ItemValueResult { StatusCode = SOLRELIO.Common.StatusCode.Bad, Name = item.Name };
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemValueResult);
                    // Rescans every value gathered so far after each item, so one error makes the
                    // overall result Bad for the rest of the loop.
                    foreach (ItemValueResult gatheredValue in values)
                    {
                        if (SOLRELIO.Common.StatusCode.IsError(gatheredValue.StatusCode))
                        {
                            result = SOLRELIO.Common.StatusCode.Bad;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Builds the tree from the current register results, wraps it in a parameterless lambda,
        /// compiles it to Func&lt;bool&gt; and calls it once. A new tree is built and compiled on
        /// every call, because the bit values are embedded as constants. Any exception is logged,
        /// and the result stays Bad.
        /// </summary>
        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            var itemResult = new ItemValueResult
            {
                StatusCode = SOLRELIO.Common.StatusCode.Bad
            };
            try
            {
                var resolvedExpression = BuildExpression(expressionDefinition);
                if (resolvedExpression == null)
                {
                    return itemResult;
                }
                var expr = System.Linq.Expressions.Expression.Lambda(resolvedExpression);
                var func = (Func<bool>)expr.Compile();
                // Value and the timestamp are set only on success; a failed evaluation returns Bad
                // with neither.
                itemResult.Value = func();
                itemResult.StatusCode = SOLRELIO.Common.StatusCode.Good;
                itemResult.Timestamp = DateTime.Now;
                itemResult.TimestampSpecified = true;
                itemResult.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error captured in RunExpression ", ex);
            }
            return itemResult;
        }
        /// <summary>
        /// An AND or OR needs at least two operands; with fewer it throws, and RunExpression
        /// catches that and reports Bad.
        /// </summary>
        protected bool IsValidExpression(ExpressionDefinition exprn)
        {
            if (exprn.Children.Count < 2)
            {

                throw new Exception(String.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters", exprn.Name));
              
            }
            return true;
        }

        /// <summary>
        /// Folds the operands from the left, so three children a, b and c become (a And b) And c.
        /// On bool operands Expression.And evaluates both sides, which has no side effects here
        /// because every leaf is a constant.
        /// </summary>
        private System.Linq.Expressions.Expression CreateAndExpression(AndExprDefinition andExprn)
        {
           System.Linq.Expressions.Expression resolvedExpression = null;

            try
            {
                if (!IsValidExpression(andExprn))
                {
                    return resolvedExpression;
                }
                // A child that is not an ExpressionDefinition, or is a kind BuildExpression does
                // not handle, yields null, and Expression.And then throws ArgumentNullException.
                resolvedExpression = System.Linq.Expressions.Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                    BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

                if (andExprn.Children.Count > 2)
                {
                    for (int i = 2; i < andExprn.Children.Count; i++)
                    {
                        resolvedExpression = System.Linq.Expressions.Expression.And(resolvedExpression, BuildExpression(andExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and passed on, so no partial AND is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                throw;
            }
            return resolvedExpression;
        }
        /// <summary>
        /// Same left fold as CreateAndExpression but with Expression.Or; it has no handler of its
        /// own, so its exceptions go straight to RunExpression.
        /// </summary>
        private System.Linq.Expressions.Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            System.Linq.Expressions.Expression resolvedExpression = null;

            if (!IsValidExpression(orExprn))
            {
                return resolvedExpression;
            }

            resolvedExpression = System.Linq.Expressions.Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (orExprn.Children.Count > 2)
            {
                for (int i = 2; i < orExprn.Children.Count; i++)
                {
                    resolvedExpression = System.Linq.Expressions.Expression.Or(resolvedExpression, BuildExpression(orExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }

            }

            return resolvedExpression;

        }

        private System.Linq.Expressions.Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            // Exactly one operand is allowed; zero operands, or two or more, throw.
            if (notExprn.Children.Count < 1 || notExprn.Children.Count > 1)
            {
                throw new Exception(String.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter", notExprn.Name));
            }
            return System.Linq.Expressions.Expression.Not(BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }
        /// <summary>
        /// Reads the bit now and embeds it as a constant. With no PreCondition the leaf is the bit
        /// itself; otherwise the leaf is true when the bit equals Convert.ToBoolean(PreCondition),
        /// e.g. a false bit with a PreCondition that converts to false gives true.
        /// </summary>
        private System.Linq.Expressions.Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            var boolRegisterValue = GetBitValue(bitEqualExprn);
            if (bitEqualExprn.PreCondition == null)
            {
                return System.Linq.Expressions.Expression.Constant(boolRegisterValue);
            }
            return System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(boolRegisterValue), System.Linq.Expressions.Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
        }

        /// <summary>
        /// Dispatches on the node's runtime type. A null node or any other type returns null, which
        /// RunExpression treats as Bad at the root, and which the And, Or and Not builders reject
        /// with an exception.
        /// </summary>
        protected virtual System.Linq.Expressions.Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            System.Linq.Expressions.Expression resolvedExpression = null;
            if (elementDefinition is BitEqualExpressionDefinition)
            {
                resolvedExpression = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                resolvedExpression = CreateAndExpression(elementDefinition as AndExprDefinition);
            }
            else if (elementDefinition is OrExprDefinition)
            {
                resolvedExpression = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                resolvedExpression = CreateNotExpression(elementDefinition as NotExprDefinition);
            }
            return resolvedExpression;
        }
        /// <summary>
        /// Checks the node, then each child: a comparison child is added and not descended into,
        /// and any other child has its own children visited recursively. Comparison nodes under
        /// AND, OR or NOT nodes at any depth are collected, but the children of a comparison child
        /// are not. Children that are not ExpressionDefinitions become null and are ignored.
        /// </summary>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition elementDefinition)
        {
            if (elementDefinition != null)
            {
                if (elementDefinition is ComparisionExpressionDefinition)
                {
                    AddModbusItem(elementDefinition as ComparisionExpressionDefinition);
                }
                elementDefinition.Children.ToList().ForEach(C =>
                                                                {
                                                                    if (C is ComparisionExpressionDefinition)
                                                                    {
                                                                        AddModbusItem(C as ComparisionExpressionDefinition);
                                                                    }
                                                                    else
                                                                    {
                                                                        C.Children.ToList().ForEach(
                                                                            E =>
                                                                            ParseExprnAndAddModbusItem(E as ExpressionDefinition));
                                                                    }
                                                                });
            }
        }

        /// <summary>
        /// Resolves the comparison's Register to its own data item definition; a register with no
        /// definition is logged and skipped.
        /// </summary>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            ModbusItem item = null;
            var modbusDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitExpression.Register);
            if (modbusDataItemDef != null)
            {
                item = new ModbusItem(modbusDataItemDef);
            }
            else
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("LogicalExpressionReadCommand::AddModbusItem: ModbusDataItemDefinition is not found for {0}", bitExpression.Register));
                return;
            }
            // The Tag check keeps a single read when several comparisons use the same register.
            if (this._ReadCommandParameters.Find(p => p.Tag == item.Tag) == null)
            {
                this._ReadCommandParameters.Add(item);
            }
        }

        /// <summary>
        /// Finds the first result whose tag name matches the Register; a missing result or a null
        /// value gives false, so an unread register evaluates as false rather than failing.
        /// </summary>
        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            var boolRegValue = false;
            ModbusItemValueResult itemResult =
                    _ModbusItemResultCollection.Where(
                        I => I.Tag.Name == bitExprn.Register).FirstOrDefault();

            if (itemResult == null || itemResult.Value == null)
            {
                return boolRegValue;
            }

            // Reversing the bytes makes bit i match bit i of the register's integer value: for
            // bytes {0x00, 0x10}, Index 4 is true. An Index beyond the bit count throws, and
            // RunExpression turns that into Bad.
            BitArray bitArray = new BitArray((itemResult.Value as Byte[]).Reverse().ToArray());
            boolRegValue = bitArray.Get(bitExprn.Index);
            return boolRegValue;

        }
	}
}
