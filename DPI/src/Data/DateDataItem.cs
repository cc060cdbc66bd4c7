/*
 * Turns a device data item's value into date text. A DateTime value gives its date part. Any other
 * value counts seconds from 1 January 1996 and is shown with the definition's format string. A
 * failed conversion is logged and gives an empty string.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Localization;

namespace SOLRELIO.Data
{
    public class DateDataItem : DataItem
    {
        private string _Format = string.Empty;
        public DateDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            _Format = dataItemDefinition.FormatString;
        }

        /// <summary>
        /// Gets the formated text.
        /// </summary>
        /// <returns></returns>
        public override string GetFormatedText()
        {
            try
            {
                // some Velledex instruments give data as dateTime in 1996 year, some give data as secconds.
                if (Value is DateTime)
                {
                    DateTime value = Convert.ToDateTime(Value);
                    // The time of day is zeroed and _Format is not used here.
                    return value.Date.ToString();
                }
                else
                {
                    TimeSpan span = TimeSpan.FromSeconds(Convert.ToDouble(Value));
                    // Values that round to 0, such as 0.4, also give "None".
                    if (Convert.ToInt32(Value) == 0)
                        return "None";
                    DateTime baseDate = new DateTime(1996, 1, 1);
                    DateTime myDate = new DateTime(span.Ticks);
                    // For example, 86400 seconds gives 2 January 1996.
                    myDate = baseDate + span;

                    // Without a format string, even a valid nonzero value shows as empty text.
                    if (string.IsNullOrEmpty(_Format)) return string.Empty;
                    return string.Format(_Format, myDate);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Unable to Set Formatted Date Time ", ex);
            }
            return string.Empty;
        }
    }
}
