/*
 * Maps each requested item to one of its configured states by evaluating each state's boolean
 * condition in turn, using the expression building, evaluation and register collection of
 * LogicalExpressionReadCommand. GetReadCommandParameters walks every state's condition and gathers
 * the registers those conditions read into _ReadCommandParameters. Read then evaluates the states
 * in configuration order against the register results and reports the value of the first state
 * that holds. Results and diagnostics are appended once per requested item, so index i of each
 * output collection belongs to item i.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using ElementDefinition = SOLRELIO.Configuration.ElementDefinition;

namespace SOLRELIO.RTSACP;

public class BitStateItemReadCommand : LogicalExpressionReadCommand
{
    public BitStateItemReadCommand(IRTSACPDataSource dataSource)
        : base(dataSource)
    {
    }

    /// <summary>
    /// Method to get the Read Command parameters
    /// Applicable to Specific Implementations
    /// </summary>
    public override RTSACPItemCollection GetReadCommandParameters(
        ItemCollection itemsToRead)
    {
        // The list belongs to the command instance and is rebuilt on every call, so registers from
        // an earlier request do not carry over.
        _ReadCommandParameters.Clear();
        foreach (var item in itemsToRead)
            try
            {
                // Only items configured as a BitStateCommandDefinition with at least one state are
                // expanded. Anything else, including a bit-state definition with no states, is
                // logged and adds no registers. The foreach below casts every child to
                // StateItemDefinition, so the children are expected to be states.
                if (_DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) is
                    BitStateCommandDefinition bitStateCommandDefinition &&
                    bitStateCommandDefinition.Children.Count > 0)
                    foreach (StateItemDefinition stateItem in bitStateCommandDefinition.Children)
                    {
                        // A state with no children adds no items.
                        if (stateItem.Children.Count > 0)
                        {
                            // Only a state's first child is its condition; further children are
                            // ignored. A first child that is not an ExpressionDefinition becomes
                            // null, and ParseExprnAndAddRTSACPItem skips it.
                            var exprnItem = stateItem.Children.ElementAt(0) as ExpressionDefinition;
                            ParseExprnAndAddRTSACPItem(exprnItem);
                        }
                                }
                else
                {
                    // The log source is built by reflection from the assembly name, the declaring
                    // type and the method name, joined by dots.
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                            .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                            .GetCurrentMethod()?.Name, string.Format(
                            "BitStateItemReadCommand::GetRTSACPItemCollection: RTSACPStateCommandDefinition is not defined for {0}",
                            item.Name));
                }
            }
            catch (ConfigurationException ex)
            {
                // A configuration failure on one item is logged and the loop moves on, so the
                // returned list still holds the registers of every item that succeeded.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                        .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                        .GetCurrentMethod()?.Name, "Problem Reading Command Parameters",
                    ex);
            }

        return _ReadCommandParameters;
    }

    /// <summary>
    /// Method to perform Read on the RTSACP Items
    /// Applicable to Specific Implementations
    /// </summary>
    public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
        out ItemValueResultCollection values,
        out DiagnosticInfoCollection diagnosticInfoCollection)
    {
        // Starts Good and can only move to Bad; nothing sets it back.
        var error = StatusCode.Good;
        values = new ItemValueResultCollection();
        diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

        foreach (var item in itemsToRead)
        {
            ItemValueResult value = null;
            // The diagnostic starts Bad and takes the evaluation status only when a state matches.
            var diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            try
            {
                    var bitStateItemCmdDef =
                        _DataSource.RTSACPConfiguration.GetDataItemDefinition(
                            item.Name) as BitStateCommandDefinition;
                    if (bitStateItemCmdDef != null)
                    {
                        // States are tried in configuration order and the first true condition
                        // wins. When two conditions hold at once, the earlier state is reported:
                        // with states A then B both true, A's value is returned.
                        foreach (StateItemDefinition stateItem in bitStateItemCmdDef.Children)
                        {
                            if (stateItem.Children.Count > 0)
                            {
                                // Each call rebuilds and compiles the state's condition against
                                // the register results as they are at this moment.
                                value = RunExpression(stateItem.Children.ElementAt(0) as
                                    ExpressionDefinition);
                                // When no state matches, the diagnostic stays Bad.
                                if (value.Value != null && Convert.ToBoolean(value.Value))
                                {
                                    // The boolean result is replaced by the state's configured
                                    // value. The diagnostic takes the evaluation status, which is
                                    // Good after a successful run.
                                    value.Value = stateItem.Value;
                                    diagnosticInfo.StatusCode = value.StatusCode;
                                    break;
                                }
                            }
                        }

                        // The name is set on whichever result the loop ended with: the matching
                        // state's result, or the last evaluated state's result when none matched.
                        value.Name = item.Name;
                        // With no state holding, the value is the configured default state rather
                        // than the last false result.
                        if (value.Value is bool)
                            value.Value = bitStateItemCmdDef.DefaultState;
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                                .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                                .GetCurrentMethod()?.Name, string.Format(
                                "BitStateItemReadCommand::Read: RTSACPStateDataItemDefinition is not defined for {0}",
                                item.Name));
                    }
                }
                    catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                            .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                            .GetCurrentMethod()?.Name,
                        "Failed to Configure BitStateItemReadCommand", ex);
                    // A ConfigurationException carries its own status and diagnostic. The status
                    // is copied onto the partial result when one exists, and the exception's
                    // diagnostic replaces the Bad default.
                    if (value != null)
                        value.StatusCode = (StatusCode)ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                    catch (Exception ex)
                {
                    // Any other failure is only logged. The diagnostic keeps its Bad default, and
                    // the result added below may be null or partly filled.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                            .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                            .GetCurrentMethod()?.Name, "Failed to Read BitStateItemReadCommand",
                        ex);
                }
            finally
            {
                // Both entries are added in finally, so every requested item yields exactly one
                // result and one diagnostic, even after an exception.
                diagnosticInfoCollection.Add(diagnosticInfo);
                values.Add(value);
                //Overall error code will be latest unhealthy
                //(ie, greater than success code)
                foreach (var v in values)
                    if (v == null || StatusCode.IsError(v.StatusCode))
                    {
                        // The whole list is rescanned after each item, so one null or error result
                        // anywhere keeps the overall status Bad from then on. When no state
                        // matched, the result's own status is still Good and only the diagnostic
                        // is Bad, so that case does not change the overall status.
                        error = StatusCode.Bad;
                        break;
                    }
            }
        }

        return error;
    }
}
