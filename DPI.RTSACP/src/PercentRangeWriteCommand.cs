/*
 * Rescales an item's value against its configured Maximum and ScalingFactor, then hands the write
 * to the CompositeIntegerWriteCommand base. The item definition is looked up by item name in the
 * data source configuration. A null value is logged, the write is skipped and the method returns
 * Bad. A ConfigurationException is also logged and yields Bad, while other exceptions propagate.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{
    public class PercentRangeWriteCommand : CompositeIntegerWriteCommand
    {
        public PercentRangeWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
            _DataSource = dataSource;
        }

        public override StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            result = null;
            diagnosticInfo = null;

            try
            {
                RTSACPCommandDefinition rtsACPItemInfo = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name);

                if(itemToWrite.Value != null)
                {
                    object input = itemToWrite.Value;
                    // When Minimum is negative or Maximum is zero, the value passes through
                    // unscaled.
                    if(rtsACPItemInfo.Minimum >= 0 && rtsACPItemInfo.Maximum != 0)
                    {
                        // The product is taken in single precision, then divided as a double. For
                        // example, input 0.5 with Maximum 200 and ScalingFactor 10 gives 0.5 × 200
                        // / 10 = 10.0. The result replaces itemToWrite.Value, so the caller's item
                        // keeps the scaled value afterwards.
                        itemToWrite.Value = Convert.ToDouble((Convert.ToSingle(input) * Convert.ToSingle(rtsACPItemInfo.Maximum)/Convert.ToDouble(rtsACPItemInfo.ScalingFactor)));
                    }

                    statusCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, String.Format("{0}.{1}.{2}",Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), String.Format("PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name));
                }
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, String.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name), "Configuration Exception in Write:PercentRangeWriteCommand", ex);
            }
            return statusCode;
        }
    }
}
