/*
 * Turns a hardware revision value into display text. A value whose text form is exactly "0"
 * becomes the string looked up under the key "NotAvailable", any other non-null value is shown as
 * its own text, and null gives an empty string. An exception during the lookup is logged, and the
 * value's plain text is returned instead.
 */
using System;
using System.Text;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format generic values 
	/// </summary>
    public class HardwareRevisionFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the Object class.
		/// </summary>
        public HardwareRevisionFormatter()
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
                    // The test is on the string form, so the integer 0 and the string "0" both
                    // match, but "00" or " 0" do not.
                    if (value.ToString().Equals("0"))
                    {
                        return Device.ResourceProvider.GetString("NotAvailable");
                    }
                    else
                    {
                        return value.ToString();
                    }

                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in HardwareRevision Formatter for value: " + value.ToString() + "", ex);
            }

            // Only reached after a caught exception or for null, so a failed lookup still shows
            // the raw revision rather than nothing.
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
