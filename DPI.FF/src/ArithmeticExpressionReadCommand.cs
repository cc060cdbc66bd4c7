/*
 * Computes item values from configured arithmetic expressions. Read looks up each requested item's
 * expression definition and passes its first child to RunExpression. RunExpression compiles the
 * tree from the base class's BuildExpression and runs it. That tree gets its leaves from the two
 * overrides below: constants become doubles, and operands are bytes sliced from
 * _ItemResultCollection by register name and converted by GetHostValue. Each item adds exactly one
 * value and one diagnostic.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    public class ArithmeticExpressionReadCommand : LogicalExpressionReadCommand
    {
        public ArithmeticExpressionReadCommand(IFFDataSource datasource) : base(datasource)
        {
             
        }

        public ArithmeticExpressionReadCommand(IDataSource dataSource,
            ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration config, IChannel channel)
            : base(dataSource, commandDefinition, config, channel)
        {
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, 
            out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var result = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();
            // Validate.
            if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration == null)
            {
                // Without a data source or device configuration, Bad is returned and both output
                // collections stay empty.
                return result = StatusCode.Bad;
            }

            foreach (var item in itemsToRead)
            {
                var itemResult = default(ItemValueResult);
                // The diagnostic starts as Bad and is only raised when the expression runs without
                // throwing.
                var diagInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad.Code };
                try
                {
                    var logicalExprnDef = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    if (logicalExprnDef == null)
                    {
                        // The finally block still runs on this return, so this item gets a Bad
                        // result and a Bad diagnostic, and the remaining items are skipped.
                        return result = StatusCode.Bad;
                    }
                    // Only the first child is used; when there are no children, null is passed on.
                    var expressionDefinition = logicalExprnDef.Children.ElementAtOrDefault(0) as ExpressionDefinition;

                    itemResult = RunExpression(expressionDefinition);
                    itemResult.Name = item.Name;
                    diagInfo.StatusCode = itemResult.StatusCode;
                    if (StatusCode.IsError(itemResult.StatusCode))
                    {
                        // The overall status keeps the most recent error, and later good items do
                        // not reset it. For example, with the results Good, Bad, Good, the overall
                        // status is Bad.
                        result = itemResult.StatusCode;
                    }
                }
                catch (ConfigurationException configException)
                {
                    diagInfo = configException.DiagnosticInfo;
                    itemResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                    Log.ErrorException("Problem Reading value in itemsToRead as set as Configuration", configException);
                }
                finally
                {
                    // itemResult is still null after the early return or after an exception that
                    // is not caught here, so a Bad placeholder keeps values aligned with the
                    // diagnostics.
                    values.Add(itemResult ?? new ItemValueResult { Name = item.Name, StatusCode = StatusCode.Bad.Code });
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }
            return result;
        }

        protected override ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            var result = new ItemValueResult() { StatusCode = StatusCode.Good.Code, Timestamp = DateTime.Now, TimestampSpecified = true , QualitySpecified = false};
            try
            {
                 // The body is converted to object so that a value-typed result, such as a double,
                 // fits Func<object>.
                 var funcInstance = Expression.Lambda<Func<object>>(Expression.Convert(BuildExpression(expressionDefinition), typeof(object))).Compile();
                 result.Value = funcInstance();

                 // A result whose text form is NaN, such as 0.0/0.0, is reported as 0.
                 if (result.Value != null && result.Value != null && result.Value.ToString() == "NaN")
                 {
                     result.Value = 0;
                 }


            }
            catch (Exception ex)
            {
                Log.ErrorException("Problem in Build or Run Expression :", ex);
                // Any exception while building, compiling or running the expression leaves Value
                // unset and marks the result Bad.
                result.StatusCode = StatusCode.Bad.Code;
            }


            return result;
        }

        protected override Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            if (constExprn.ConstantValue == null)
            {
                Log.Error(string.Format("ArithmeticExpressionReadCommand::BuildExpression: CreateConstantExpression {0} value is null", constExprn.Name));
            }
            return Expression.Constant(Convert.ToDouble(constExprn.ConstantValue));
        }

        protected override object GetValue(OperandExpressionDefinition operandExprn)
        {
            object resultValue = null;
            // The first result whose name equals the register is used. If there is no match or its
            // value is null, null is returned.
            var value = _ItemResultCollection.Where(I => I.Name == operandExprn.Register).FirstOrDefault();
            if (value != null && value.Value != null)
            {
                // When Length is below 2 the register bytes are reversed before slicing. Otherwise
                // they are used in stored order. Example: Length 1, Index 1, bytes {0x0A,0x0B}
                // become {0x0B,0x0A}, and copying from offset 1 gives {0x0A}.
                var bytes = operandExprn.Length < 2 ? (value.Value as byte[]).Reverse().ToArray() : value.Value as byte[];
                var reqByteArry = new byte[operandExprn.Length];
                // Index is the byte offset the copy starts at.
                var indexStart = operandExprn.Index;
                // If Index plus Length runs past the end of the source bytes, BlockCopy throws an
                // ArgumentException.
                Buffer.BlockCopy(bytes, indexStart, reqByteArry, 0, operandExprn.Length);
                resultValue = GetHostValue(reqByteArry, operandExprn.Type);
            }
            return resultValue;
        }
    }
}
