/*
 * Returns a value's ToString text, or an empty string for null, ignoring formatString.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class StringFormater : FormatterBase, IValueFormatter, IDisposable
    {
        public StringFormater()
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
                // Each value goes through its own ToString override, so a double such as 3.5 is
                // written in the current culture.
                if (value != null)
                    return value.ToString().ToString();
                else
                    return string.Empty;
            }

            catch (Exception ex)
            {
                // If that override throws, the error is logged without the value, and an empty
                // string is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in String Formater", ex);
            }

            return (string.Empty);
        }

    }
}
