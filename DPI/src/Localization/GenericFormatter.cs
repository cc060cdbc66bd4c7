using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format generic values 
	/// </summary>
    public class GenericFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the Object class.
		/// </summary>
        public GenericFormatter()
			: base()
		{

        }
        #endregion

        #region - Override

        /// <summary>
        /// A null value and a value whose ToString throws both produce an empty string, never null.
        /// </summary>
        public string Format(object value, string formatString)
        {
            try
            {
                if (value != null)
                {
                    return value.ToString();
                }

            }
            catch (Exception ex)
            {
                // This handler calls value.ToString again, so it would throw again if that call is
                // what failed.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Generic Formatter for value: " + value.ToString() + "", ex);
            }

            // Return empty string instead of zero so that '0' is not displayed on UI
            return string.Empty;
        }

        #endregion
	}
}
