namespace SOLRELIO.XTERS232
{
    using System;
    using Common;
    using System.Threading;
    using Definitions;
    using Configuration;
    using Data;
    using System.Reflection;

    /// <summary>
    /// Writes percentage values scaled to the range of the command as a single byte.
    /// </summary>
    public class PercentRangeOnlyWriteCommand : WriteCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PercentRangeOnlyWriteCommand" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public PercentRangeOnlyWriteCommand(IXTERS232DataSource dataSource) : base(dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Writes the specified context.
        /// This method would set the value as per the scaling factor and range.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Stays Bad when the value is null. In that case the write is skipped and result and
            // diagnosticInfo remain null.
            StatusCode statusCode = StatusCode.Bad;
            result = null;
            diagnosticInfo = null;
            try
            {
                XTERS232CommandDefinition commandDefinition = (XTERS232CommandDefinition)_DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name);
                if (itemToWrite.Value != null)
                {
                    object itemValue = itemToWrite.Value;
                    string val = itemValue.ToString();
                    // The Minimum test holds for every value, so only a non-zero Maximum decides
                    // whether scaling happens. With Maximum zero, the value is passed on unscaled.
                    if ((commandDefinition.Minimum >= 0 || commandDefinition.Minimum < 0) && commandDefinition.Maximum != 0)
                    {
                        // Scales by value * Maximum / ScalingFactor and rounds to a signed byte.
                        // For example, 40 with Maximum 127 and ScalingFactor 100 gives 50.8, which
                        // rounds to 51. Results outside -128 to 127 throw OverflowException, which
                        // is not caught here.
                        itemToWrite.Value = Convert.ToSByte((Convert.ToSingle(itemValue) * Convert.ToSingle(commandDefinition.Maximum)) / Convert.ToDouble(commandDefinition.ScalingFactor));
                        byte[] bba = BitConverter.GetBytes(Convert.ToInt16(itemToWrite.Value));
                        // The low byte carries the two's complement form, so -51 is sent as 0xCD
                        // (205).
                        itemToWrite.Value = bba[0];
                    }
                    statusCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, $"PercentRangeWriteCommand::Write: Value for the item {itemToWrite.Name} is Null");
                }
            }
            catch (ConfigurationException configurationException)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:PercentRangeWriteCommand", configurationException);
            }
            return statusCode;
        }
    }
}
