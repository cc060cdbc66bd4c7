/*
 * Rescales the value that the base composite-integer read returns for one item, using the
 * definition's Minimum, Maximum, ScalingFactor and ParameterType; only result.Value is rewritten.
 * Minimum and Maximum choose between mapping onto a range and plain division by ScalingFactor,
 * which is a string parsed under the current culture. A non-empty ParameterType gives a double
 * result and an empty one an integer.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;
using SOLRELIO.Modbus;


namespace SOLRELIO.Modbus
{
    public class PercentRangeReadCommandRTSModbus : CompositeIntegerReadCommandRTSModbus
    {

        #region Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="dataSource">Data source instance</param>
        public PercentRangeReadCommandRTSModbus(IModbusDataSource dataSource)
            : base(dataSource)
        { }
        #endregion

        protected override ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinitionRTSModbus compositeIntDataItemDef)
        {
            ItemValueResult result = base.GetItemValueResult(compositeIntDataItemDef);

            if ((compositeIntDataItemDef.Minimum >= 0) && (compositeIntDataItemDef.Maximum > 0) && (result != null) && (result.Value != null) && !string.IsNullOrEmpty(compositeIntDataItemDef.ScalingFactor))
            {


                // Only the top of the range is clamped: with Maximum 1000 a raw 1200 becomes 1000
                // and so scales to the full ScalingFactor.
                if (Convert.ToInt32(result.Value) > compositeIntDataItemDef.Maximum)
                {
                    result.Value = compositeIntDataItemDef.Maximum;
                }
                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                {
                    // This path divides by Maximum alone and does not subtract Minimum: raw 500,
                    // Maximum 1000 and ScalingFactor "100" give 50.0.
                    result.Value = (Convert.ToDouble((Convert.ToSingle(result.Value) / Convert.ToSingle(compositeIntDataItemDef.Maximum)) * Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)));
                }
                else
                {
                    // Minimum 200, Maximum 1200, ScalingFactor "100" and raw 700 give 500 / 1000 *
                    // 100 = 50; Convert.ToInt16 rounds a fractional result to the nearest integer.
                    result.Value = Convert.ToInt16(((Convert.ToSingle(result.Value) - compositeIntDataItemDef.Minimum) / Convert.ToSingle(compositeIntDataItemDef.Maximum - compositeIntDataItemDef.Minimum) * Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)));
                }
            }
             else if ((compositeIntDataItemDef.Minimum == 0) && (compositeIntDataItemDef.Maximum == 0) && !string.IsNullOrEmpty(compositeIntDataItemDef.ScalingFactor))
            {
                // Both limits at 0 mean plain division, e.g. raw 235 with ScalingFactor "10" gives
                // 23.5 on the double path.
                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                {
                    double temp;
                    // If the round trip through a string fails to parse, temp stays 0 and that 0
                    // becomes the value.
                    double.TryParse(Convert.ToString(Convert.ToDouble(result.Value)/ Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)), out temp);
                    result.Value = temp;
                }
                else
                {
                    int tempInt;
                    // The quotient is rounded first, so a result like 123.4 gives 123 and not 0.
                    int.TryParse(Convert.ToString(Math.Round(Convert.ToDouble(result.Value) / Convert.ToDouble(compositeIntDataItemDef.ScalingFactor))), out tempInt);
                    result.Value = tempInt;
                }
            }
            else if ((compositeIntDataItemDef.Minimum <= 0) && (compositeIntDataItemDef.Maximum > 0) && !string.IsNullOrEmpty(compositeIntDataItemDef.ScalingFactor))
            {
                // A Minimum of 0 or more is handled by the first branch when a value is present,
                // so this branch mainly serves a negative Minimum and divides exactly as the
                // zero-limit branch does.
                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                { 
                  double temp;
                  double.TryParse(Convert.ToString(Convert.ToDouble(result.Value) / Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)), out temp);
                  result.Value = temp;
                }
                else
                {
                    int tempInt;
                    int.TryParse(Convert.ToString(Math.Round(Convert.ToDouble(result.Value) / Convert.ToDouble(compositeIntDataItemDef.ScalingFactor))), out tempInt);
                    result.Value = tempInt;
                }
            }
            // With an empty ScalingFactor, a Maximum below 0, or a Maximum of 0 with a nonzero
            // Minimum, no branch matches and the base result is returned unchanged.
            return result;
        }
    }
}
