using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Represents an IntFormatter
	/// </summary>
	public class IntFormatter : FormatterBase, IValueFormatter, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IntFormatter"/> class.
		/// </summary>
		public IntFormatter()
		{
		}

		/// <summary>
		/// Format value string
		/// </summary>
		/// <param name="value"></param>
		/// <param name="formatString"></param>
		/// <returns></returns>
		public string Format(object value, string formatString)
		{
			try
			{
				if (value != null && string.IsNullOrEmpty(formatString) == false)
				{
					// formatString is spliced into a composite format, so "X4" with 255 gives
					// "00FF". Values outside the int range throw and fall to the raw text below.
					return (String.Format("{0:" + formatString.ToString() + "}", Convert.ToInt32(value)));
				}
				else
				{
					// A null value formats as an empty string here.
					return (string.Format("{0}", value));
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Int Formatter for value: " + value.ToString(), ex);
			}

			// Reached only after an exception; the unformatted text is returned.
			if (value != null)
				return (value.ToString());
			return null;

		}
	}
}
