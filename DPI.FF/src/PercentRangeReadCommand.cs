/*
 * Converts composite integer register values to and from scaled engineering values, using the
 * definition's Minimum, Maximum and ScalingFactor. On read, the base class produces the raw value,
 * which is capped at Maximum and then scaled down. On write, the engineering value is scaled back
 * up into ItemValue.Value before the base Write sends it. Both directions convert only when
 * Minimum is at least 0 and Maximum is above 0. Otherwise the value passes through unchanged.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    public class PercentRangeReadCommand : CompositeIntegerReadCommand
    {
        public PercentRangeReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        public PercentRangeReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel):base(
            dataSource, commandDefinition, ffDeviceConfiguration, channel)
        {
               
        }

        protected override ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemvalueresult = base.GetItemValueResult(compositeIntDataItemDef);
            
            // A null result or null value is returned as the base produced it. The cap applies
            // only at Maximum, so a raw value below Minimum is still scaled.
            if (compositeIntDataItemDef.Minimum >= 0 && compositeIntDataItemDef.Maximum > 0 && itemvalueresult!=null && itemvalueresult.Value!=null)
            {
                if (Convert.ToInt32(itemvalueresult.Value) > compositeIntDataItemDef.Maximum)
                {
                    itemvalueresult.Value = compositeIntDataItemDef.Maximum;
                }
                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                {
                    // With ParameterType set, Minimum is ignored and the result is a double. For
                    // example, raw 500 with Maximum 1000 and factor 100 gives 500/1000*100 = 50.0.
                    itemvalueresult.Value = Convert.ToDouble(Convert.ToSingle(itemvalueresult.Value) / Convert.ToSingle(compositeIntDataItemDef.Maximum) *
                                            Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
                }
                else
                {
                    // The result is an Int16, and Convert.ToInt16 rounds the double to the nearest
                    // whole number. For example, raw 600 with Minimum 200, Maximum 1000 and factor
                    // 100 gives (600-200)/800*100 = 50.
                    itemvalueresult.Value = Convert.ToInt16((Convert.ToSingle(itemvalueresult.Value) - compositeIntDataItemDef.Minimum) /
                                                            Convert.ToSingle(compositeIntDataItemDef.Maximum - compositeIntDataItemDef.Minimum) *
                                                            Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
                }
            }
            return itemvalueresult;
        }

        /// <summary>
        /// Writes the specified <see cref="ItemValue"/> value.
        /// </summary>
        /// <param name="itemToWrite">The ItemValue to write.</param>
        /// <returns>The operation status code.</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The status stays Bad, and the result stays null, unless the base Write is reached.
            StatusCode statusCode = StatusCode.Bad;
            result = null;
            diagnosticInfo = null;

            try
            {
                // A ConfigurationException from this lookup is logged below and returns Bad. Other
                // exceptions propagate to the caller.
                ModbusOverFFCommandDefinition commandDef = this._FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToWrite.Name);
                if (itemToWrite.Value != null)
                {
                    object value = itemToWrite.Value;
                    if (commandDef.Minimum >= 0 && commandDef.Maximum > 0)
                    {
                        // With ParameterType set: engineering value * Maximum / ScalingFactor, with
                        // Minimum not used. For example, 50 with Maximum 1000 and factor 100 writes
                        // 500.0. Otherwise value * (Maximum - Minimum) / ScalingFactor + Minimum.
                        CompositeIntegerCommandDefinition compositeDef = commandDef as CompositeIntegerCommandDefinition;
                        if (compositeDef != null && string.IsNullOrEmpty(compositeDef.ParameterType))
                        {
                            // For example, 50 with Minimum 200, Maximum 1000 and factor 100 writes
                            // 50*800/100+200 = 600.0, which reverses the read example.
                            itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(value) * Convert.ToSingle(commandDef.Maximum - commandDef.Minimum) / Convert.ToDouble(commandDef.ScalingFactor) + commandDef.Minimum);
                        }
                        else
                        {
                            itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(value) * Convert.ToSingle(commandDef.Maximum) / Convert.ToDouble(commandDef.ScalingFactor));
                        }
                    }
                    // The scaled value was stored into the caller's ItemValue, so after this call
                    // that object holds the raw value rather than the value passed in.
                    statusCode = base.Write(context,itemToWrite, out result, out diagnosticInfo);

                }
                else
                {
                    // With a null value nothing is written, and Bad is returned.
                    Log.Error(string.Format("PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name));
                }
            }
            catch (ConfigurationException cex)
            {
                Log.ErrorException("Configuration Exception in Write:PercentRangeWriteCommand", cex);
            }

            return statusCode;
        }
    }
}
