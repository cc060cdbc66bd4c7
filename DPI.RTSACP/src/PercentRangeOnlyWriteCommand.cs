/*
 * Scales a percentage to the device's range and writes it as a single byte through
 * WriteCommand.Write. The value is multiplied by the definition's Maximum, divided by
 * ScalingFactor and narrowed to a signed byte.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO.Core;

namespace SOLRELIO.RTSACP
{

    public class PercentRangeOnlyWriteCommand : WriteCommand
    {
        public PercentRangeOnlyWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
            _DataSource = dataSource;
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result,
                                         out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnStatusCode = StatusCode.Bad;

            // With a null value nothing is written, and the caller gets Bad with a null result and
            // diagnostic.
            result = null;
            diagnosticInfo = null;

            try
            {
               RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);
                if (itemToWrite.Value != null)
                {
                    object value = itemToWrite.Value;

                    string val = value.ToString();
                    // The Minimum test passes for any ordinary number, so a non-zero Maximum alone
                    // selects scaling; with Maximum 0 the value is written as given.
                    if (((dataItemDefinition.Minimum >= 0)||(dataItemDefinition.Minimum < 0)) && (dataItemDefinition.Maximum != 0))
                    {
                        // Example: value 50, Maximum 100 and ScalingFactor 100 give 50; value -50
                        // gives -50, whose low byte 0xCE (206) is written. ToSByte rounds to the
                        // nearest integer and throws OverflowException outside -128 to 127,
                        // including on the infinity from a zero ScalingFactor; only
                        // ConfigurationException is caught.
                        itemToWrite.Value = Convert.ToSByte((Convert.ToSingle(value) *
                                                            Convert.ToSingle(dataItemDefinition.Maximum) /
                                                            Convert.ToDouble(
                                                                dataItemDefinition.ScalingFactor)));
                        byte[] writeValue = BitConverter.GetBytes(Convert.ToInt16(itemToWrite.Value));
                        // The caller's ItemValue.Value is overwritten with the final byte.
                        itemToWrite.Value = writeValue[0];
                    }
                    returnStatusCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                        "PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name);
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
