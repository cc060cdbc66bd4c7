/*
 * Evaluates configured boolean logic over single bits of register values. BuildExpression turns a
 * definition tree of AND, OR, NOT and bit-equal nodes into a System.Linq.Expressions tree. While
 * the tree is built, each bit-equal leaf is read as a constant from _RTSACPItemResultCollection.
 * RunExpression then compiles the tree to a Func<bool> and invokes it. GetReadCommandParameters
 * walks the same trees to list the register items the comparisons refer to, and Read evaluates
 * each item's root expression into a boolean with a status and a diagnostic. A register with no
 * entry in the results collection reads as false.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using Console = System.Console;

namespace SOLRELIO.RTSACP;

public class LogicalExpressionReadCommand : ReadCommand, IReadCommand
{
    public LogicalExpressionReadCommand(IRTSACPDataSource datasource)
        : base(datasource)
    {
    }

    /// <summary>
    /// Method to get the Read Command parameters
    /// Applicable to Specific Implementations
    /// </summary>
    public override RTSACPItemCollection GetReadCommandParameters(
        ItemCollection itemsToRead)
    {
        // Rebuilt on each call; the duplicate check in AddRTSACPItem compares only against items
        // added since this clear.
        _ReadCommandParameters.Clear();
        foreach (var item in itemsToRead)
            try
            {
                if (_DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) is
                    LogicalExpressionCommandDefinition
                    logicalExpressionCommandDefinition)
                {
                    // Only the first child is the root expression. ElementAtOrDefault gives null
                    // for a definition with no children, and ParseExprnAndAddRTSACPItem ignores
                    // null.
                    var exprn = logicalExpressionCommandDefinition.Children.ElementAtOrDefault(0) as
                        ExpressionDefinition;
                    ParseExprnAndAddRTSACPItem(exprn);
                            }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                            .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                            .GetCurrentMethod()?.Name, string.Format(
                            "LogicalExpressionReadCommand::GetRTSACPItemCollection: " +
                            "RTSACPCompositeBoolDataItemDefinition is not found for {0}",
                            item.Name));
                }
            }
            catch (ConfigurationException configurationException)
            {
                // Logged per item, so the remaining items are still collected.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." +
                    MethodInfo.GetCurrentMethod().DeclaringType?.Name + "." +
                    MethodInfo.GetCurrentMethod()?.Name,
                    "Error while Configuring in LogicalExpressionReadCommand",
                    configurationException);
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
        // Becomes Bad once any result so far is null or in error, and is never reset to Good.
        var error = StatusCode.Good;
        values = new ItemValueResultCollection();
        diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
        foreach (var item in itemsToRead)
        {
            ItemValueResult value = null;
            var diagnosticInfo = new DiagnosticInfo
                { StatusCode = StatusCode.Bad };
            try
            {
                    var logicalExpressionCommandDefinition =
                        _DataSource.RTSACPConfiguration.GetDataItemDefinition(
                            item.Name) as LogicalExpressionCommandDefinition;
                    // If the item is not a LogicalExpressionCommandDefinition, exprn is null and
                    // the item is reported with a Bad status.
                    var exprn = logicalExpressionCommandDefinition
                        ?.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                    // RunExpression catches its own failures and returns a result object, so value
                    // is non-null from here on.
                    value = RunExpression(exprn);
                    // RunExpression returns a Bad result when the root builds to no expression.
                    value.Name = item.Name;
                    // The diagnostic mirrors the evaluation status: Good after a successful
                    // compile and run, Bad otherwise. A Good status can carry a false value.
                    diagnosticInfo.StatusCode = value.StatusCode;
                }
                    catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                            .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                            .GetCurrentMethod()?.Name,
                        "Exception occurred while calculating LogicalExpressionCommandDefinition",
                        ex);
                    // Only ConfigurationException is caught here. The diagnostic it carries
                    // replaces the Bad default.
                    diagnosticInfo = ex.DiagnosticInfo;
                }
            finally
            {
                // Added in finally, so the output collections stay aligned one-to-one with
                // itemsToRead.
                diagnosticInfoCollection.Add(diagnosticInfo);
                values.Add(value);
                //Overall error code will be latest unhealthy
                //(ie, greater than success code)
                foreach (var v in values)
                    if (v == null || StatusCode.IsError(v.StatusCode))
                    {
                        error = StatusCode.Bad;
                        break;
                    }
            }
        }

        return error;
    }

    protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
    {
        // Starts as a Bad result with no value, and callers get exactly that when the tree is
        // empty or any step throws.
        var itemValueResult = new ItemValueResult
            { StatusCode = (StatusCode)StatusCode.Bad.Code };
        try
        {
            var expression = BuildExpression(expressionDefinition);
            if (expression == null) return itemValueResult;
            // Lambda<Func<bool>> needs a bool root, or it throws and the failure is logged below.
            // The tree is built and compiled anew on every call, so each evaluation uses the bit
            // values read during that build.
            var expressionToBeCompiled = Expression.Lambda<Func<bool>>(expression);
            var func = expressionToBeCompiled.Compile();
            var result = func();
            itemValueResult.Value = result;
            itemValueResult.StatusCode = (StatusCode)StatusCode.Good.Code;
            // Stamped with the local time of this evaluation.
            itemValueResult.Timestamp = DateTime.Now;
            itemValueResult.TimestampSpecified = true;
            itemValueResult.QualitySpecified = false;
        }
        catch (Exception ex)
        {
            Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                .GetCurrentMethod()?.Name,
                "Error captured in RunExpression ", ex);
        }

        return itemValueResult;
    }

    /// <summary>
    /// Returns true or throws. A node with fewer than two children ends the whole build with an
    /// exception, which RunExpression logs and turns into a Bad result.
    /// </summary>
    protected bool IsValidExpression(ExpressionDefinition exprn)
    {
        if (exprn.Children.Count < 2)
            throw new Exception(
                $"LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {exprn.Name}, should have atleast two parameters");
        return true;
    }

    private Expression CreateAndExpression(AndExprDefinition andExprn)
    {
        Expression expression = null;
        try
        {
            if (!IsValidExpression(andExprn)) return expression;
            var leftExpression = BuildExpression(andExprn.Children.ElementAtOrDefault(0) as
                ExpressionDefinition);
            var rightExpression = BuildExpression(andExprn.Children.ElementAtOrDefault(1) as
                ExpressionDefinition);
            // Expression.And on bool operands is a logical AND that evaluates both sides; every
            // leaf is a constant, so this has no side effects. A child that is not one of the four
            // handled node kinds builds to null, and Expression.And then throws.
            expression = Expression.And(leftExpression, rightExpression);

            // Further children are folded in from the left: children a, b, c, d give ((a And b)
            // And c) And d.
            if (andExprn.Children.Count > 2)
                for (var i = 2; i < andExprn.Children.Count; i++)
                    expression = Expression.And(expression,
                        BuildExpression(
                            andExprn.Children.ElementAtOrDefault(i) as
                                ExpressionDefinition));
        }
        catch (Exception ex)
        {
            Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                .GetCurrentMethod()?.Name,
                "Exception raised:" + ex.Message,
                ex);
            // Rethrown after logging, so RunExpression still sees the failure and returns a Bad
            // result.
            throw;
        }

        return expression;
    }

    private Expression CreateOrExpression(OrExprDefinition orExprn)
    {
        Expression expression = null;

        if (!IsValidExpression(orExprn)) return expression;
        var leftExpression = BuildExpression(orExprn.Children.ElementAtOrDefault(0) as
            ExpressionDefinition);
        var rightExpression = BuildExpression(orExprn.Children.ElementAtOrDefault(1) as
            ExpressionDefinition);
        // Same left fold as the AND case, using Expression.Or. There is no catch here, so errors
        // go straight to the caller.
        expression = Expression.Or(leftExpression, rightExpression);

        if (orExprn.Children.Count > 2)
            for (var i = 2; i < orExprn.Children.Count; i++)
                expression = Expression.Or(expression,
                    BuildExpression(
                        orExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));

        return expression;
    }

    private Expression CreateNotExpression(NotExprDefinition notExprn)
    {
        // Exactly one child is accepted; zero children, or two or more, throw.
        if (notExprn.Children.Count < 1 || notExprn.Children.Count > 1)
            throw new Exception(
                $"LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {notExprn.Name}, should have only one parameter");
        var expression = BuildExpression(
            notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        return Expression.Not(expression);
    }

    private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
    {
        // The bit is read now, so the tree holds a constant and not a live reference to the
        // register.
        var actualBitValue = GetBitValue(bitEqualExprn);
        if (bitEqualExprn.PreCondition == null)
        {
            return Expression.Constant(actualBitValue);
        }
        else
        {
            var expected = Expression.Constant(actualBitValue);
            // With a PreCondition, the leaf is true only when the bit equals the PreCondition
            // converted by Convert.ToBoolean. Example: bit 1 with a false PreCondition gives
            // Equal(true, false), which is false; bit 0 with the same PreCondition gives true.
            var actual = Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition));
            return Expression.Equal(expected, actual);
        }
    }


    /// <summary>
    /// Dispatches on the concrete definition type. A null definition or any other type returns
    /// null; the AND, OR and NOT builders throw on such a child, and RunExpression treats a null
    /// root as an empty tree.
    /// </summary>
    protected virtual Expression BuildExpression(ExpressionDefinition elementDefinition)
    {
        Expression expression = null;
        if (elementDefinition is BitEqualExpressionDefinition)
            expression = CreateBitEqualExpression(elementDefinition as
                    BitEqualExpressionDefinition);
        else if (elementDefinition is AndExprDefinition)
            expression = CreateAndExpression(elementDefinition as AndExprDefinition);
        else if (elementDefinition is OrExprDefinition)
            expression = CreateOrExpression(elementDefinition as OrExprDefinition);
        else if (elementDefinition is NotExprDefinition)
            expression = CreateNotExpression(elementDefinition as NotExprDefinition);

        return expression;
    }

    /// <summary>
    /// Recursively registers every comparison node it reaches: the node itself, then each child,
    /// descending through non-comparison children into their children. The children of a comparison
    /// node are not visited. A grandchild that is not an ExpressionDefinition becomes null and ends
    /// its branch.
    /// </summary>
    protected virtual void ParseExprnAndAddRTSACPItem(ExpressionDefinition elementDefinition)
    {
        if (elementDefinition != null)
        {
            if (elementDefinition is ComparisionExpressionDefinition)
                AddRTSACPItem(elementDefinition as ComparisionExpressionDefinition);
            elementDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                    AddRTSACPItem(C as ComparisionExpressionDefinition);
                else
                    C.Children.ToList().ForEach(E =>
                    {
                        ParseExprnAndAddRTSACPItem(E as ExpressionDefinition);
                    });
            });
        }
    }

    protected void AddRTSACPItem(ComparisionExpressionDefinition bitExpression)
    {
        RTSACPItem rtsACPDataItem = null;
        // The register name is looked up as a data item name in the same configuration, so each
        // register must have its own item definition.
        var dataItemDefinition =
            _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitExpression.Register.ToString());
        if (dataItemDefinition != null)
        {
            rtsACPDataItem = new RTSACPItem(dataItemDefinition);
        }
        else
        {
            // A register with no definition is logged and skipped, so that register is not read
            // and its bits later evaluate as false.
            Log.Error(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                .GetCurrentMethod()?.Name,
                string.Format(
                    "LogicalExpressionReadCommand::AddRTSACPItem: RTSACPDataItemDefinition is not found for {0}",
                    bitExpression.Register.ToString()));
            return;
        }

        // Duplicates are found by reference identity of Tag, because both sides are cast to
        // object. Two items whose Tags are equal in value but are different objects are both
        // added.
        if (_ReadCommandParameters.Find((p) => (object)p.Tag == (object)rtsACPDataItem.Tag) == null)
            _ReadCommandParameters.Add(rtsACPDataItem);
    }

    private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
    {
        var actualValue = false;
        try
        {
            // Matches the register by tag name and takes the first result. A missing result or a
            // null value gives false.
            var itemValueResult =
                _RTSACPItemResultCollection
                    .Where(I => I.Tag.Name == bitExprn.Register.ToString())
                    ?.FirstOrDefault();
            if (itemValueResult == null || itemValueResult.Value == null)
                return actualValue;
            // Value must be a byte array of at least two bytes. Any other type makes Array.Copy
            // throw on its null source, and a shorter array makes ToUInt16 throw; both are caught
            // below and read as false.
            var reverseBytes = new byte[(itemValueResult.Value as byte[])?.Length ?? 0];
            Array.Copy(itemValueResult.Value as byte[], 0, reverseBytes, 0,
                (itemValueResult.Value as byte[])?.Length ?? 0);
            // The register bytes are treated as big-endian; reversing them on a little-endian
            // machine lets BitConverter read them as a native ushort. Only the first two bytes
            // after reversal are read, which are the last two of a longer array.
            if (BitConverter.IsLittleEndian) Array.Reverse(reverseBytes);
            var uShort = BitConverter.ToUInt16(reverseBytes, 0);

            // Converting back to native bytes puts the low byte first on little-endian hardware,
            // so BitPosition 0 is the least significant bit. Example: bytes 0x01 0x02 give 258,
            // whose bits 1 and 8 are set. A position of 16 or more throws and reads as false.
            var bitArray = new BitArray(BitConverter.GetBytes(uShort).ToArray());
            actualValue = bitArray.Get(bitExprn.BitPosition);
        }
        catch (Exception ex)
        {
            Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo
                .GetCurrentMethod().DeclaringType?.Name + "." + MethodInfo
                .GetCurrentMethod()?.Name, ex.Message, ex);
        }

        return actualValue;
    }
}
