using System;
using SOLRELIO.Util;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format generic values 
	/// </summary>
	public class TimeFormatter : FormatterBase, IValueFormatter
	{
		#region Constructor & Destructor

		/// <summary>
        ///  Initializes a new instance of the TimeFormatter class.
		/// </summary>
        public TimeFormatter()
			: base()
		{

		}
		#endregion

		#region - Override

        /// <summary>
        /// Format the given data into type specific format like "HH:mm:ss"
        /// </summary>
        /// <param name="value">Actual data which is having time information</param>
        /// <param name="formatString">Formatting string that needs to apply for the given data</param>
        /// <returns>Time related information in the formatted string would be returned</returns>
        public string Format(object value, string formatString)
        {
            // The time text is parsed with the current culture and then re-rendered with
            // formatString. If it cannot be parsed, the original text is returned.
            string returnVal = string.Empty;

            if (value == null)
            {
                Log.Error("TimeFormatter :: Format : Failed to get the format and the value is null");
                return returnVal;
            }
            else
            {
                returnVal = value.ToString();
            }

            if (string.IsNullOrEmpty(formatString))
            {
                Log.Error("TimeFormatter :: Format : Failed to get the format and the formatString is null");
                return returnVal;
            }

            DateTime time;
            bool parsed = DateTime.TryParse(returnVal.ToString(), out time);
            if (parsed)
            {
                returnVal = time.ToString(formatString);
            }
            else
            {
                Log.Error(string.Format("TimeFormatter :: Format : Failed to get the format. Value {0} is not able to convert to DateTime type", returnVal));
                return returnVal;
            }

            return returnVal;
        }

        #endregion
	}
}
