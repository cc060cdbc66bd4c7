/*
 * Returns the part of a value's text before the first slash, so "m/s" gives "m", and ignores
 * formatString; null or empty input yields an empty string.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
    public class UnitFormatter : FormatterBase, IValueFormatter, IDisposable
    {
        public UnitFormatter()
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
                if (value != null)
                {
                    string str = value.ToString();
                    if (string.IsNullOrEmpty(str) == false)
                    {
                        // Empty pieces are dropped, so "/s" yields "s" rather than an empty first
                        // part.
                        string[] strSplit = str.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        // A value made only of slashes, such as "/", leaves no pieces, so indexing
                        // throws; the error is logged and the empty string is returned.
                        if (string.IsNullOrEmpty(strSplit[0]) == false)
                        {
                            return strSplit[0];
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Unit Formatter for value: " + value.ToString(), ex);

            }

            return (string.Empty);
        }



    }
}
