/*
 * Renders a value as "0x" plus uppercase hexadecimal, so 255 becomes "0xFF"; formatString only
 * decides whether to try, and its content is not used.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class HexaFormatter : FormatterBase, IValueFormatter, IDisposable
    {
        public HexaFormatter()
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
                if (value != null || string.IsNullOrEmpty(formatString) == false)
                {
                    // Types that reject the "X" specifier, such as double, throw here and are
                    // logged, so their plain ToString text is returned below.
                    return "0x" + String.Format("{0:X}", value);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Hexa Formatter for value: " + value.ToString(), ex);
            }

            // A null value with an empty formatString ends here with an empty string.
            if (value != null)
                return (value.ToString());
            else
                return (string.Empty);
        }
    }
}
