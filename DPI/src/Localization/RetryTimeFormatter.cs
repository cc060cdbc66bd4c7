/*
 * Converts a value to an unsigned 32-bit count, multiplies it by 312.5 / 10000000 (0.00003125) and
 * returns the product's default text, ignoring formatString.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class RetryTimeFormatter : FormatterBase, IValueFormatter, IDisposable
    {

        public RetryTimeFormatter()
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
            string unitStr = string.Empty;
            try
            {
                UInt32 number = System.Convert.ToUInt32(value);
                // E.g. 32000 gives 1 and prints "1"; a null value converts to 0 and prints "0".
                unitStr = (number * (312.5 / 10000000)).ToString();
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Retry Time Formatter for value: " + value.ToString(), ex);
            }

            // Negative, too large or non-numeric input throws, is logged, and leaves the empty
            // string.
            return unitStr;

        }
    }
}
