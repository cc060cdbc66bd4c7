using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format generic values 
	/// </summary>
    public class TwoDecimalSoftwareVersionFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the Object class.
		/// </summary>
        public TwoDecimalSoftwareVersionFormatter()
			: base()
		{

        }
        #endregion

        #region - Override

        /// <summary>
        /// Shows the raw value divided by ten, with one digit, a decimal point, one digit and then
        /// a literal 'x'. A raw value of 12 gives "1.2x".
        /// </summary>
        public string Format(object value, string formatString)
        {
            try
            {
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(value.ToString()))
                    {
                        return string.Format("{0:0.0x}", (Convert.ToDouble(value) / 10));
                    }
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in TwoDecimalSoftwareVersion Formatter for value: " + value.ToString() + "", ex);
            }

            // If the value exists but is empty or cannot be converted, its raw text is returned
            // unchanged.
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
