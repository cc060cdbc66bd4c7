/*
 * Writes a value that may be negative as a single byte for commands whose range goes below zero.
 * When Minimum is below 0 and Maximum is not 0, the value is turned into an Int16 and only its low
 * byte is kept, which gives the two's complement form. The possibly changed item then goes to the
 * base WriteCommand.Write. A null value or a ConfigurationException is logged and Bad is returned,
 * with the result and diagnostic left null.
 */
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
    /// Writes negative values as a single byte.
    /// </summary>
    public class NegativeByteWriteCommand : WriteCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NegativeByteWriteCommand" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public NegativeByteWriteCommand(IXTERS232DataSource dataSource) : base(dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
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
                    // Commands with Minimum of 0 or more, or with Maximum of 0, send the value to
                    // the base write unchanged.
                    if (commandDefinition.Minimum < 0 && commandDefinition.Maximum != 0)
                    {
                        // The low byte of the little-endian Int16 is kept, so -5 (0xFFFB) is sent
                        // as 0xFB, which is 251, and 100 stays 100.
                        byte[] bba = BitConverter.GetBytes(Convert.ToInt16(itemToWrite.Value));
                        itemToWrite.Value = bba[0];
                    }
                    // The converted value replaces the item's own Value, so the caller's item
                    // holds the byte after this call.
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
