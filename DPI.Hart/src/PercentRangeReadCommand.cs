/*
 * Converts a register's integer count to and from a scaled percentage-style value using the
 * Minimum, Maximum and ScalingFactor of its definition. Reading rescales the result of the
 * inherited composite-integer read, and writing reverses the formula before handing the count to
 * the base Write. Both directions scale only when Minimum is not negative and Maximum is positive.
 * Both choose their formula by whether ParameterType is set.
 */
using System;
using System.Linq.Expressions;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;

namespace SOLRELIO.HART
{
    public class PercentRangeReadCommand : CompositeIntegerReadCommand
    {
        public PercentRangeReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public PercentRangeReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition,IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        protected override ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemResult = base.GetItemValueResult(compositeIntDataItemDef);

            // Otherwise the raw count passes through unchanged, as does a null result or a null
            // value.
            if (compositeIntDataItemDef.Minimum >= 0 && compositeIntDataItemDef.Maximum > 0 && itemResult != null && itemResult.Value != null)
            {
                // Counts above Maximum are clamped, which caps the output at ScalingFactor. Counts
                // below Minimum are not clamped: with Minimum 200, a count of 100 gives -12.5,
                // which becomes -12 after the Int16 rounding.
                if (Convert.ToInt32(itemResult.Value) > compositeIntDataItemDef.Maximum)
                    itemResult.Value = compositeIntDataItemDef.Maximum;
                // With ParameterType set, Minimum is ignored: 500 with Maximum 1000 and
                // ScalingFactor 100 gives 50.0 as a double. Without it, (count − Minimum) /
                // (Maximum − Minimum) × ScalingFactor is rounded to a short, with halves rounded
                // to even: 600 with Minimum 200 gives 50.
                if(!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                    itemResult.Value =Convert.ToDouble(Convert.ToSingle(itemResult.Value) / Convert.ToSingle(compositeIntDataItemDef.Maximum) * Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
                else
                    itemResult.Value =Convert.ToInt16((Convert.ToSingle(itemResult.Value) - compositeIntDataItemDef.Minimum) / Convert.ToSingle(compositeIntDataItemDef.Maximum - compositeIntDataItemDef.Minimum) * Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
            }
            return itemResult;
        }

        /// <summary>
        /// The scaled value is turned back into counts before the base write: 50 * 1000 / 100 =
        /// 500. Without ParameterType, Minimum is applied as on read. The caller's ItemValue is
        /// changed in place and holds the count afterwards. A null value is logged and returns Bad
        /// with null result and diagnostic.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Stays Bad unless the base Write runs and returns another code.
            StatusCode returnCode = StatusCode.Bad;
            result = null;
            diagnosticInfo = null;
            try
            {
                ModbusOverHartCommandDefinition modbusCommandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToWrite.Name);
                
                if (itemToWrite.Value != null)
                {
                    object itemValue = itemToWrite.Value;

                    // This is the same guard as on read, so an item read unscaled is also written
                    // unscaled.
                    if (modbusCommandDefinition.Minimum >= 0 && modbusCommandDefinition.Maximum > 0)
                    {
                        // The second formula adds Minimum back: 50 with Minimum 200, Maximum 1000
                        // and ScalingFactor 100 gives 50 × 800 / 100 + 200 = 600. The result is a
                        // double and is not rounded here.
                        if (!string.IsNullOrEmpty(modbusCommandDefinition.ParameterType))
                            itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(itemValue) * Convert.ToSingle(modbusCommandDefinition.Maximum) / Convert.ToDouble(modbusCommandDefinition.ScalingFactor));
                        else
                            itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(itemValue) * Convert.ToSingle(modbusCommandDefinition.Maximum - modbusCommandDefinition.Minimum) / Convert.ToDouble(modbusCommandDefinition.ScalingFactor) + modbusCommandDefinition.Minimum);
                    }

                    returnCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(String.Format("PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name));
                }
            }
            catch (SOLRELIO.Definitions.ConfigurationException ex)
            {
                // A configuration error is only logged, and Bad is returned with a null result and
                // a null diagnostic. Exceptions of other types leave Write.
                Log.ErrorException("Configuration Exception in Write:PercentRangeWriteCommand", ex);
            }
            return returnCode;
        }
    }
}
