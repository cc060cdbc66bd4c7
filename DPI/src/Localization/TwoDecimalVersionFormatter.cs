/*
 * Formats a version value by dividing it by ten, and chooses the pattern by whether the device
 * reports the "IsHart" feature. Input that makes the conversion throw is logged and shown as its
 * own text, and null becomes an empty string.
 */
using SOLRELIO.Network;
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format generic values 
	/// </summary>
    public class TwoDecimalVersionFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the Object class.
		/// </summary>
        public TwoDecimalVersionFormatter()
			: base()
		{

        }
        #endregion

        #region - Override

        public string Format(object value, string formatString)
        {
            try
            {
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(value.ToString()))
                    {
                        if (Device.IsFeatureEnabled("IsHart"))
                        {
                            // In "0.0x" the trailing x is copied as a literal character, so 12
                            // becomes "1.2x". Both patterns round to one decimal, so 1234 shows as
                            // "123.4x" here and "123.4" below.
                            return string.Format("{0:0.0x}", (Convert.ToDouble(value) / 10));
                        }
                        else
                        {
                            return string.Format("{0:0.0}", (Convert.ToDouble(value) / 10));
                        }
                    }   
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in TwoDecimalVersion Formatter for value: " + value.ToString() + "", ex);
            }
            // Reached for an empty string or after a failed conversion, so the raw value is still
            // displayed.
            if (value != null)
            {
                return value.ToString();
            }
            // Return empty string instead of zero
            return string.Empty;
        }

        #endregion
	}
}
