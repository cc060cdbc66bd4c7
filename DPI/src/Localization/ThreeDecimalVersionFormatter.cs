/*
 * Formats a numeric version value as text with two decimal places. It divides by ten when the
 * device reports the "IsSimulation" feature and by a hundred otherwise. Input that makes the
 * conversion throw is logged and shown as its own text, and null gives an empty string.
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
    public class ThreeDecimalVersionFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the Object class.
		/// </summary>
        public ThreeDecimalVersionFormatter()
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
                        if (Device.IsFeatureEnabled("IsSimulation"))
                        {
                            // Example: 123 with simulation becomes 12.3 and prints "12.30";
                            // without it, 123 / 100 prints "1.23".
                            return string.Format("{0:0.00}", (Convert.ToDouble(value) / 10));
                        }
                        else
                        {
                            return string.Format("{0:0.00}", (Convert.ToDouble(value) / 100));
                        }
                        
                    }
                    
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in ThreeDecimalVersion Formatter for value: " + value.ToString() + "", ex);
            }

            // Reached for an empty string or after a failed conversion; for example "abc" is
            // returned unchanged.
            if (value != null)
            {
                return value.ToString();
            }
            
            return string.Empty;
        }

        #endregion
	}
}
