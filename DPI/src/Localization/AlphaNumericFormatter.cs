/*
 * Strips a value's text down to letters, digits and spaces, ignoring formatString; if that throws,
 * the error is logged and the value is instead converted to a double and written with five
 * decimals.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class AlphaNumericFormatter : FormatterBase, IValueFormatter, IDisposable
    {
        public AlphaNumericFormatter()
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
                // Matches any character other than a letter, digit or space, and also an s that
                // directly follows a quote, so "Tom's 5%" becomes "Tom 5".
                Regex oldRegex = new Regex(@"(?:[^a-z0-9 ]|(?<=['""])s)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
                string temp = oldRegex.Replace(value.ToString(), string.Empty);
                return (oldRegex.Replace(value.ToString(), string.Empty));
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in AlphaNumeric formatter for value: " + value, ex);

            }

            // Reached only after an exception; a null value converts to 0 here, giving "0.00000".
            return (String.Format("{0:0.00000}", Convert.ToDouble(value)));
        }
    }
}
