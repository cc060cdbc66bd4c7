using SOLRELIO.Network;
using System;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format date values 
	/// </summary>
    public class DateFormatter : FormatterBase, IValueFormatter
    {
		#region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the DateFormatter class.
		/// </summary>
        public DateFormatter()
			: base()
		{

        }
        #endregion

        #region - Override

        /// <summary>
        /// Format the given data into type specific format like "dd/MM/yyyy"
        /// </summary>
        /// <param name="value">Actual data which is having date information</param>
        /// <param name="formatString">Formatting string that needs to apply for the given data</param>
        /// <returns>Date related information in the formatted string would be returned</returns>
        public string Format(object value, string formatString)
        {
            // Whenever parsing fails, the raw ToString text of the value is returned, so callers
            // may get an unformatted string rather than an empty one.
            string returnVal = string.Empty;

            if (value == null)
            {
                // A null value gives an empty string, not the raw text.
                Log.Error("DateFormatter :: Format : Failed to get the format and the value is null");
                return returnVal;
            }
            else
            {
                // The comparisons below always run on the string form of the value, whatever its
                // original type is.
                returnVal = value.ToString();
            }

            if (string.IsNullOrEmpty(formatString))
            {
                // A null or empty format returns the value's ToString text unchanged.
                Log.Error("DateFormatter :: Format : Failed to get the format and the formatString is null");
                return returnVal;
            }

            DateTime time;
            bool parsed = false;
            //Support for formatting date in format MM/DD.
            //When device protocol is Fieldbus the date format will be DD/MM. need to skip and pass to else part
            if (Device.Identity.ProtocolType == "HART")
            {
                // Reorders an MM/DD/YYYY string into DD-MM-YYYY before parsing with the invariant
                // culture. "03/25/2021" becomes "25-03-2021". It needs at least 10 characters, or
                // Substring throws.
                returnVal = returnVal.Substring(3, 2) + "-" + returnVal.Substring(0, 2) + "-" + returnVal.Substring(6, 4);
                // The protocol match is exact and case-sensitive, so "Hart" takes the other
                // branch.
                parsed = DateTime.TryParseExact(returnVal, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time);
            }
            else
            {
                // Any other protocol is parsed with the current culture, so the same text can be
                // read differently on machines set to different cultures.
                parsed = DateTime.TryParse(returnVal, out time);
            }
            if (parsed)
            {
                // The format string is applied with the current culture, and an invalid one throws
                // FormatException.
                returnVal = time.ToString(formatString);
            }
            else
            {
                // Only for these two Fieldbus models, a value that failed to parse has its first
                // two slash-separated parts swapped and is then parsed again.
                if (Device.Identity.ProtocolType == "Fieldbus" && (Device.Identity.DeviceModel == "M2CP" || Device.Identity.DeviceModel == "MPA"))
                {
                    string[] tokenArray = returnVal.Split('/');
                    if (tokenArray != null && tokenArray.Length > 2)
                    {
                        // "25/03/2021" becomes "03/25/2021". Any text after the third slash is
                        // dropped.
                        returnVal = tokenArray[1] + "/" + tokenArray[0] + "/" + tokenArray[2];
                        // The retry also parses with the current culture.
                        parsed = DateTime.TryParse(returnVal, out time);
                        if (parsed)
                        {
                            returnVal = time.ToString(formatString);
                        }
                    }
                }
                else
                {
                    // Other devices get no second attempt, and the unparsed text is returned as it
                    // is.
                    Log.Error(string.Format("DateFormatter :: Format : Failed to get the format. Value {0} is not able to convert to DateTime type", returnVal));
                }
            }

            // After a failed parse the returned text may be reordered. A HART value comes back as
            // "DD-MM-YYYY", and an M2CP or MPA value comes back with its first two parts swapped.
            return returnVal;
        }

        #endregion
    }
}
