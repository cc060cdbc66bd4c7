/*
 * Rescales the integer that CompositeIntegerReadCommand reads for a definition, choosing the
 * formula from the definition's Minimum, Maximum, ScalingFactor and ParameterType. With a
 * non-negative Minimum and a positive Maximum, the raw value is clamped at Maximum and mapped onto
 * a 0-to-ScalingFactor range. Otherwise, when a ScalingFactor is set, the raw value is divided by
 * it. A non-empty ParameterType gives a double, and an empty one gives an integer. A result that
 * matches no branch is returned as the base produced it.
 */
using System;
using SOLRELIO.Data;

namespace SOLRELIO.RTSACP;

/// <summary>
/// Class to implement the Reading of Percent Range value of a Register
/// </summary>
public class PercentRangeReadCommand : CompositeIntegerReadCommand
{
    public PercentRangeReadCommand(IRTSACPDataSource dataSource)
        : base(dataSource)
    {
    }

    protected override ItemValueResult GetItemValueResult(
        CompositeIntegerCommandDefinition compositeIntDataItemDef)
    {
        // The branches below change this base result in place.
        var itemValueResult = base.GetItemValueResult(compositeIntDataItemDef);

        // Example: Minimum 200, Maximum 1000, ScalingFactor "100" and raw 600 give
        // (600-200)/800*100 = 50 as a short, rounded to the nearest integer with ties to even.
        // With ParameterType set, Minimum is ignored and the same raw value gives 600/1000*100 =
        // 60.0. ScalingFactor is not checked for emptiness in this branch.
        if (compositeIntDataItemDef.Minimum >= 0 && compositeIntDataItemDef.Maximum > 0 &&
            itemValueResult != null &&
            itemValueResult.Value != null)
        {
            // Only the upper bound is clamped, so raw 1500 with Maximum 1000 becomes 1000 and then
            // 100 percent. A raw value below Minimum is left as it is and can give a negative
            // result.
            if (Convert.ToInt32(itemValueResult.Value) > compositeIntDataItemDef.Maximum)
                itemValueResult.Value = compositeIntDataItemDef.Maximum;
            //Convert raw value to a Percentage value
            if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
                itemValueResult.Value =
                    Convert.ToDouble(
                        Convert.ToSingle(itemValueResult.Value) /
                        Convert.ToSingle(compositeIntDataItemDef.Maximum) *
                        Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
            else
                itemValueResult.Value = Convert.ToInt16((Convert.ToSingle(itemValueResult.Value) -
                                                         compositeIntDataItemDef.Minimum) /
                                                        Convert.ToSingle(
                                                            compositeIntDataItemDef.Maximum -
                                                            compositeIntDataItemDef.Minimum) *
                                                        Convert.ToDouble(
                                                            compositeIntDataItemDef.ScalingFactor));
        } //if raw value is a double also and needs a multiplication/division factor

        else if (compositeIntDataItemDef.Minimum == 0 && compositeIntDataItemDef.Maximum == 0 &&
                 itemValueResult != null && itemValueResult.Value != null &&
                 !string.IsNullOrEmpty(compositeIntDataItemDef.ScalingFactor))
        {
            // Applies only when both bounds are 0. The raw value is divided by ScalingFactor, not
            // multiplied.
            if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
            {
                // The quotient goes through a string and back in the current culture, and a failed
                // parse leaves 0. Example: raw 4321 with ScalingFactor "10" gives 432.1.
                double.TryParse(
                    Convert.ToString(Convert.ToDouble(itemValueResult.Value) /
                                     Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)),
                    out var percentValue);
                itemValueResult.Value = percentValue;
            }
            else
            {
                // The quotient is rounded first, so a result like 432.1 gives 432 and not 0.
                int.TryParse(
                    Convert.ToString(Math.Round(Convert.ToDouble(itemValueResult.Value) /
                                     Convert.ToDouble(compositeIntDataItemDef.ScalingFactor))),
                    out var percentValue);
                // Math.Round rounds ties to even, so 25 / 10 = 2.5 becomes 2. A quotient outside
                // the int range fails to parse and gives 0.
                itemValueResult.Value = percentValue;
            }
        } //if raw value is a number and needs a multiplication/division factor

        else if (compositeIntDataItemDef.Minimum <= 0 && compositeIntDataItemDef.Maximum > 0 &&
                 itemValueResult != null && itemValueResult.Value != null &&
                 !string.IsNullOrEmpty(compositeIntDataItemDef.ScalingFactor))
        {
            // A Minimum of 0 with a positive Maximum is taken by the first branch, so this branch
            // is reached only with a negative Minimum. It uses the same divide-by-ScalingFactor
            // formulas as the branch above and ignores both bounds.
            if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType))
            {
                double.TryParse(
                    Convert.ToString(Convert.ToDouble(itemValueResult.Value) /
                                     Convert.ToDouble(compositeIntDataItemDef.ScalingFactor)),
                    out var percentValue);
                itemValueResult.Value = percentValue;
            }
            else
            {
                int.TryParse(
                    Convert.ToString(Math.Round(Convert.ToDouble(itemValueResult.Value) /
                                     Convert.ToDouble(compositeIntDataItemDef.ScalingFactor))),
                    out var percentValue);
                itemValueResult.Value = percentValue;
            }
        }

        // When no branch matched, this is the base result as it was, which may be null.
        return itemValueResult;
    }
}
