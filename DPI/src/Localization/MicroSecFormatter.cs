/*
 * Scales a numeric value by one million and formats it with formatString, falling back to
 * five-decimal double text and then to null.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class MicroSecFormatter : FormatterBase, IValueFormatter, IDisposable
    {
        public MicroSecFormatter()
        {
        }
		/// <summary>
		/// Format
		/// </summary>
		/// <param name="value"></param>
		/// <param name="formatString"></param>
		/// <returns></returns>
        public string Format(object value, string formatString)
        {
            try
            {
                Single samples;
                // Parses with the current culture; a null value throws here, is logged, and then
                // fails the check below, so null is returned.
                if (Single.TryParse(value.ToString(), out samples))
                {
                    // E.g. "0.5" becomes 500000, which prints as "500000" with formatString "0".
                    samples = samples * 1000000;
                    return string.Format("{0:" + formatString + "}", samples);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in MicroSec Formatter for value: " + value, ex);
            }

            if (value != null && string.IsNullOrEmpty(value.ToString()) == false)
            {
                try
                {
                    return (String.Format("{0:0.00000}", Convert.ToDouble(value)));
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
            return null;
        }
    }
}
