/*
 * Evaluates named true/false conditions that are defined in a device's configuration section. The
 * constructor fetches the section named "conditionSection" from the device's configuration.
 * InitializeConditions walks every condition's expression tree and collects the distinct variable
 * names those conditions use. It then starts one high-priority asynchronous read of those names,
 * and the callback of that read only logs. IsConditionValid later turns a condition's first
 * expression into a LINQ expression tree, compiles it and runs it against the variables' current
 * values. It returns false when the section or the named condition is absent. Dispose releases the
 * section and the item collection, after which both public methods do nothing or return false.
 */
using System;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
namespace SOLRELIO.Common
{
    public class ConditionManager : IConditionManager, IDisposable
    {
        /// <summary>
        /// Source of the configuration section, the target of the read, and the supplier of
        /// variables through GetOrCreateVariable.
        /// </summary>
        private IDevice _Device;
        /// <summary>
        /// Stays null when the device has no configuration. Both public methods test it first, and
        /// Dispose sets it back to null.
        /// </summary>
        private Section _ConditionSection;
        private string _ConditionSectionName = "conditionSection";
        /// <summary>
        /// Holds at most one Item per name, because AddItemsToRead checks Contains before adding.
        /// It lives as long as this object, so calling InitializeConditions again re-reads the
        /// names already collected.
        /// </summary>
        private ItemCollection _ItemsToRead;

        /// <summary>
        /// Device must not be null, since its FDADeviceConfiguration is read at once. No I/O
        /// happens here; reading starts only in InitializeConditions.
        /// </summary>
        public ConditionManager(IDevice Device)
        {
            // Initialize
            _ItemsToRead = new ItemCollection();

            // Set Device
            _Device = Device;

            // Initialize Configuration Section
            if (_Device.FDADeviceConfiguration != null)
                _ConditionSection = _Device.FDADeviceConfiguration.GetSection(_ConditionSectionName);
        }

        /// <summary>
        /// The foreach loops cast each section child to ConditionDefinition and each condition
        /// child to ExpressionDefinition, so elements of other types throw InvalidCastException.
        /// The method returns right after ReadAsync is called, without waiting for the values.
        /// </summary>
        public void InitializeConditions()
        {
            // Get Section
            if (_ConditionSection != null)
            {
                // Get Conditions
                if (_ConditionSection.Children != null)
                {
                    // Get Condition
                    foreach (ConditionDefinition Condition in _ConditionSection.Children)
                    {
                        // A condition with no children adds no names to read.
                        if (Condition.Children != null)
                        {
                            // Get Expressions
                            foreach (ExpressionDefinition ExprDefn in Condition.Children)
                            {
                                // Initialize Items To Read
                                ParseAndAddItemsToRead(ExprDefn);
                            }
                        }
                    }
                }

                // The read is skipped when no names were found. Because the callback only logs the
                // result count, an IsConditionValid call made before the values arrive can meet a
                // null Value and so return false.
                if (_ItemsToRead.Count > 0)
                {
                    // Read
                    _Device.ReadAsync(new OperationContext() { Priority = Priorities.High }, _ItemsToRead,
                        delegate(ReadResponse readResult)
                        {
                            // Log
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Result Received : " + readResult.ResultCollection.Count.ToString());
                        });
                }
            }
        }

        /// <summary>
        /// Only the first child expression of the condition is evaluated, and any further children
        /// are ignored. An unknown name returns false without logging.
        /// </summary>
        public bool IsConditionValid(string name)
        {
            // Declare Variable
            bool Result = false;

            // Verify If Condition Section Is Not Null
            if (_ConditionSection != null)
            {
                // Get Condition
                ConditionDefinition Condition = _ConditionSection.GetElement(name) as ConditionDefinition;

                // Verify If Condition Exists
                if (Condition == null)
                    return Result;

                // Get Expression Definition
                ExpressionDefinition ConditionExprDefn = Condition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition;

                // Validate Condition
                Result = RunExpression(ConditionExprDefn);

                // Log Result
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "IsConditionValid Name : " + name + " Result : " + Result.ToString());
            }

            // Return Result
            return Result;
        }

        public void Dispose()
        {
            // Invoke
            Dispose(true);

            // Part of the standard dispose pattern: it tells the garbage collector not to run a
            // finalizer for this object.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the true path does any work. Setting the fields to null makes a second Dispose
        /// harmless and turns later calls into no-ops, because _ConditionSection is then null.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            // Verify
            if (disposable)
            {
                // Dispose
                if (_ConditionSection != null)
                {
                    // Dispose
                    _ConditionSection.Dispose();

                    // Clear
                    _ConditionSection = null;
                }

                // Dispose
                if (_ItemsToRead != null)
                {
                    // Dispose
                    _ItemsToRead.Dispose();

                    // Clear
                    _ItemsToRead = null;
                }
            }
        }

        /// <summary>
        /// Adds the node itself when it is enum-equal. Each enum-equal child is added directly; any
        /// other child is skipped, but its own children are passed back into this method. Example:
        /// Or(Or(A,B), C) adds C from the outer loop, and adds A and B through recursion on the
        /// inner Or's children. Children must not be null, because ToList is called on them.
        /// </summary>
        private void ParseAndAddItemsToRead(ExpressionDefinition exprDefn)
        {
            if (exprDefn is EnumEqualExprDefinition)
            {
                AddItemsToRead(exprDefn as ComparisonExpressionDefinition);
            }

            // Get Child Expressions
            exprDefn.Children.ToList<IConfigurationElement>().ForEach(C =>
            {
                if (C is EnumEqualExprDefinition)
                {
                     AddItemsToRead(C as ComparisonExpressionDefinition);
                }
                else 
                {
                    // Get Child Expressions
                    C.Children.ToList<IConfigurationElement>().ForEach(E =>
                     {
                         // Recursion restarts the whole check on each grandchild, so nesting has
                         // no fixed depth limit here.
                         ParseAndAddItemsToRead(E as ExpressionDefinition);
                     });
                }
            });
        }

        /// <summary>
        /// A null definition adds nothing.
        /// </summary>
        private void AddItemsToRead(ComparisonExpressionDefinition exprDefn)
        {
            string itemName = string.Empty;

            // Verify
            if (exprDefn != null)
            {
                // DependsOn takes precedence over VarName. With DependsOn "X" and VarName "Y", the
                // item read is "X", while CreateEnumEqualExpression still looks up "Y".
                if (exprDefn.DependsOn != null)
                {
                    itemName = exprDefn.DependsOn;
                }
                else
                {
                    itemName = exprDefn.VarName;
                }

                // VerifyIf Item Is Already In List
                if (!_ItemsToRead.Contains(itemName))
                {
                    _ItemsToRead.Add(new Item(itemName));
                }
            }
        }

        private bool RunExpression(ExpressionDefinition expressionDefinition)
        {
            // Declare Return Value
            bool result = false;

            // Failures in building, compiling or invoking are caught here and logged, and the
            // method then returns false. A null sub-expression, for example, makes Expression.Or
            // or Expression.Lambda throw ArgumentNullException.
            try
            {
                // Build Expression
                System.Linq.Expressions.Expression expression = BuildExpression(expressionDefinition);

                // Compile And Invoke Expression
                Expression<Func<bool>> myFuncExpression = System.Linq.Expressions.Expression.Lambda<Func<bool>>(expression);
                // A new delegate is compiled on every call and is not cached.
                Func<bool> function = myFuncExpression.Compile();
                result = function();
            }
            catch (Exception ex)
            {
                // Log
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred while executing the expression : " + expressionDefinition.Name, ex);
            }

            // Return
            return result;
        }

        /// <summary>
        /// Only Or and enum-equal definitions are recognized. Any other type, or a null definition,
        /// yields null, which makes the enclosing Or or Lambda throw inside RunExpression's try, so
        /// the result is false.
        /// </summary>
        private System.Linq.Expressions.Expression BuildExpression(ExpressionDefinition expressionDefn)
        {
            // Declare Variable
            System.Linq.Expressions.Expression expr = null;

            // Verify Expression Definition Type
            if (expressionDefn is OrExprDefinition)
            {
                // Create Or Expression
                expr = CreateOrExpression(expressionDefn as OrExprDefinition);
            }

            // Verify Expression Definition Type
            if (expressionDefn is EnumEqualExprDefinition)
            {
                // Create Enum Equal Expression
                expr = CreateEnumEqualExpression(expressionDefn as EnumEqualExprDefinition);
            }


            // Return
            return expr;
        }

        /// <summary>
        /// Builds a left-nested chain: four children give ((c0 Or c1) Or c2) Or c3. Expression.Or
        /// is the non-short-circuit operator, so every child is built and evaluated. With a single
        /// child, the second ElementAtOrDefault returns null and Expression.Or throws.
        /// </summary>
        private System.Linq.Expressions.Expression CreateOrExpression(OrExprDefinition expressionDefn)
        {
            // Create Expression
            System.Linq.Expressions.Expression expr = System.Linq.Expressions.Expression.Or(BuildExpression(expressionDefn.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition), BuildExpression(expressionDefn.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));

            // Verify If More Than Two Conditions
            if (expressionDefn.Children.Count > 2)
            {
                // Concatenate Remainning Conditions
                for (int I = 2; I < expressionDefn.Children.Count; I++)
                {
                    // Concatenating Condition
                    expr = Expression.Or(expr, BuildExpression(expressionDefn.Children.ElementAtOrDefault<IConfigurationElement>(I) as ExpressionDefinition));
                }
            }

            // Return
            return expr;
        }

        /// <summary>
        /// Compares the configured PreCondition constant with the text of the variable's current
        /// Value. If both are strings, Expression.Equal uses string equality, which is
        /// case-sensitive, so "Open" matches "Open" but not "open".
        /// </summary>
        private System.Linq.Expressions.Expression CreateEnumEqualExpression(EnumEqualExprDefinition expressionDefn)
        {
            // Get Variable
            IVariable varName = _Device.GetOrCreateVariable(expressionDefn.VarName);

            // Verify if the value is null
            if (varName.Value == null)
            {
                // A null Value returns a null expression, which in the end makes RunExpression
                // return false rather than treat the condition as unmet with a proper comparison.
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "CreateEnumEqualExpression : variable " + varName.Name + " value is null. ");
                return null;
            }

            // Enum Value
            string EnumValue = varName.Value.ToString();

            // Create Expression
            System.Linq.Expressions.Expression expr = Expression.Equal(Expression.Constant(expressionDefn.PreCondition), Expression.Constant(EnumValue));

            // Return
            return expr;
        }
    }
}
