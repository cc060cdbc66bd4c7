/*
 * Writes a signed value as a single byte: when the item's range allows negatives, the value is
 * narrowed to one byte in two's complement and the write then goes through WriteCommand.Write.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Core;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{

    public class NegativeByteWriteCommand : WriteCommand
    {
        public NegativeByteWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
            _DataSource = dataSource;
        }


        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result,
                                         out DiagnosticInfo diagnosticInfo)
        {
            var returnStatusCode = StatusCode.Bad;

            // When the value is null nothing is written, so the caller gets Bad with a null result
            // and diagnostic.
            result = null;
            diagnosticInfo = null;

            try
            {
                RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);
                if (itemToWrite.Value != null)
                {
                    object value = itemToWrite.Value;
                    string val = value.ToString();
                    // Only a negative Minimum with a non-zero Maximum triggers narrowing; other
                    // values pass through unchanged. Example: -5 becomes the 16-bit value 0xFFFB,
                    // GetBytes gives FB FF on a little-endian host, and the byte 0xFB (251) is
                    // written. Values outside the 16-bit range throw OverflowException, which is
                    // not caught here.
                    if ((dataItemDefinition.Minimum < 0) && (dataItemDefinition.Maximum != 0))
                    {
                        byte[] writeValue = BitConverter.GetBytes(Convert.ToInt16(itemToWrite.Value));
                        // This replaces the caller's ItemValue.Value, so the caller sees the byte
                        // after the call.
                        itemToWrite.Value = writeValue[0];
                    }
                    returnStatusCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                        "PercentRangeWriteCommand::Write: Value for the item {0} is Null",
                        itemToWrite.Name);
                }
            }
            catch (ConfigurationException cEx)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                  MethodBase.GetCurrentMethod().Name,
                                  "Configuration Exception in Write:PercentRangeWriteCommand", cEx);
            }
            return returnStatusCode;
        }
    }

}
