using System;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Definitions;

using System.Linq.Expressions;
using System.Xml.Serialization;
using SOLRELIO.Core;


namespace SOLRELIO.HART
{
	/// <summary>
	/// This class handles calculation associated with arithmetic expressions.
	/// </summary>
	public class ArithmeticExpressionReadCommand : LogicalExpressionReadCommand
	{ 
		#region Constructors

		/// <summary>
		/// Constructor that initializes the HARTDataSource object.
		/// </summary>
		/// <param name="datasource"></param>
		public ArithmeticExpressionReadCommand(IHartDataSource datasource)
			:base(datasource)
		{
		}

		/// <summary>
		/// Constructor that initialized the member variables.
		/// </summary>
		/// <param name="dataSource"></param>
		/// <param name="commandDefinition"></param>
		/// <param name="config"></param>
		/// <param name="channel"></param>
		public ArithmeticExpressionReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration config, IChannel channel)
			:base(dataSource,commandDefinition,config,channel)
		{  
		}
		#endregion  

		#region Public Methods

		/// <summary>
		/// Reads a set of arithmetic expression configuration elements and calculates the result based on the expression defintions.
		/// </summary>
		/// <param name="itemsToRead"></param>
		/// <param name="values"></param>
		/// <param name="diagnosticInfoCollection"></param>
		/// <returns></returns>
		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
			out ItemValueResultCollection values,  out DiagnosticInfoCollection diagnosticInfoCollection)
		{
			StatusCode retVal = StatusCode.Good;

			diagnosticInfoCollection = new DiagnosticInfoCollection();
			values = new ItemValueResultCollection();
			foreach (Item item in itemsToRead)
			{
				ItemValueResult valueResult = null;
				Common.DiagnosticInfo diagnosticInfo = new Common.DiagnosticInfo() { StatusCode = (Common.StatusCode)StatusCode.Bad.Code };
				try
				{
					LogicalExpressionCommandDefinition commandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
					if (commandDefinition == null)
					{
						Log.Error(String.Format("ArithmeticExpressionReadCommand::Read: LogicalExpressionCommandDefinition is not found for {0}", item.Name));
						retVal = StatusCode.Bad;
						continue;
					}
					// Only the first child expression is evaluated, and further children are
					// ignored.
					ExpressionDefinition expressionDefinition = commandDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition;
					valueResult = RunExpression(expressionDefinition);
					valueResult.Name = item.Name;
					diagnosticInfo.StatusCode = valueResult.StatusCode;
					// retVal keeps the last error seen, and later good items do not reset it, so
					// one bad item makes the whole read report that error.
					if (Common.StatusCode.IsError(valueResult.StatusCode)) retVal = valueResult.StatusCode;
				}
				catch (ConfigurationException e)
				{
					diagnosticInfo = e.DiagnosticInfo;
					valueResult = new ItemValueResult() { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = item.Name };

					Log.ErrorException("Problem Reading value in itemsToRead as set as Configuration", e);
				}
				finally
				{
					// Adding in finally keeps values and diagnostics at one entry per requested
					// item, in input order.
					values.Add(valueResult ?? new ItemValueResult() { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = item.Name });
					diagnosticInfoCollection.Add(diagnosticInfo);
				}
			}

			return retVal;
		}
		#endregion

		#region PrivateMethods

		/// <summary>
		/// Returns a result based on a specified expression 
		/// </summary>
		/// <param name="expressionDefinition"></param>
		/// <returns></returns>
		protected override ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
		{
			ItemValueResult result = new ItemValueResult() { StatusCode = (StatusCode)StatusCode.Good.Code, Timestamp = DateTime.Now, TimestampSpecified = true, QualitySpecified = false };

			try
			{
				Expression expression = BuildExpression(expressionDefinition);

				// Boxing to object is required because Expression.Lambda<Func<object>> rejects a
				// body of value type such as double.
				expression = Expression.Convert(expression, typeof(object));

				Expression<Func<object>> lambdaExpression = Expression.Lambda<Func<object>>(expression);
				// The expression tree is built and compiled again on every read.
				Func<object> expressionReturnFunction = lambdaExpression.Compile();
				result.Value = expressionReturnFunction();

				// there was a bug with using the atan2 function where it returned NaN rather than the specified value.
				// this is a bit of a hack to deal with that.
                if (result.Value != null && result.Value != null && result.Value.ToString() == "NaN") result.Value = 0;

			}

			catch (Exception e)
			{
				// Any build or evaluation failure gives a Bad result with a null value instead of
				// throwing.
				Log.ErrorException("Problem in Build or Run Expression :", e);
				result.StatusCode = (StatusCode)StatusCode.Bad.Code;

			}
			return result;
		}

		/// <summary>
		/// Creates a constant expression from the ConstantExprDefinition and returns a LINQ expression
		/// that is just a constant object which specifies an expression that has a constant value
		/// </summary>
		/// <param name="constExprn">Constant Expression Definition</param>
		/// <returns>Returns a constant </returns>
		protected override Expression CreateConstantExpression(ConstantExprDefinition constExprn)
		{
			if (constExprn.ConstantValue == null)
			{
				Log.Error(string.Format("ArithmeticExpressionReadCommand::BuildExpression: CreateConstantExpression {0} value is null", constExprn.Name));
			}

			double value = Convert.ToDouble(constExprn.ConstantValue);
			return Expression.Constant(value);
		}

		/// <summary>
		/// Geta the values pertinent to the calling method
		/// </summary>
		/// <param name="operandExprn"></param>
		/// <returns></returns>
		protected override object GetValue(OperandExpressionDefinition operandExprn)
		{
			object value = null;

			// get the result object specified in the expression definition
			ItemValueResult equationCheckerRegisterReading = _ItemResultCollection.Where(I => I.Name == ((ComparisionExpressionDefinition)operandExprn).Register).FirstOrDefault();
			// A missing register or a null reading gives null rather than an error.
			if (equationCheckerRegisterReading == null || equationCheckerRegisterReading.Value == null)
			{
				return value;
			}
			// we need to reverse the bytes because modbus has the LSB first.
			byte[] bytes = ((ComparisionExpressionDefinition)operandExprn).Length < 2 ? (equationCheckerRegisterReading.Value as byte[]).Reverse().ToArray() : equationCheckerRegisterReading.Value as byte[];

			byte[] relevantBytes = new byte[((ComparisionExpressionDefinition)operandExprn).Length];
			// Index is the byte offset. For a reading {0x12, 0x34} with Length 1, the bytes are
			// reversed to {0x34, 0x12}, so Index 0 gives 0x34 and Index 1 gives 0x12.
			int offset = ((ComparisionExpressionDefinition)operandExprn).Index;

			// This throws when offset plus Length exceeds the reading's length, such as Length 2
			// with Index 1 on a 2-byte reading, or when the reading is not a byte[].
			Buffer.BlockCopy(bytes, offset, relevantBytes, 0, ((ComparisionExpressionDefinition)operandExprn).Length);
			value = GetHostValue(relevantBytes, operandExprn.Type);
			return value;
		}
		#endregion
	}
}
