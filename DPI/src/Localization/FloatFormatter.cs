/*
 * Turns a value into float text, rounded to five decimals and shaped by formatString when one is
 * given, or by "0.00000" otherwise. Values whose default text has an exponent stay in plain form
 * only between 0.00001 and 0.00009; the rest are written in "e9" exponent notation. Text that does
 * not parse comes back unchanged, and null comes back as null.
 */
using System;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Represents an FloatFormatter
	/// </summary>
	public class FloatFormatter : FormatterBase, IValueFormatter, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FloatFormatter"/> class.
		/// </summary>
		public FloatFormatter()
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
				// A value that fails to parse here falls through to the five-decimal path below,
				// which parses it again.
				if (value != null && string.IsNullOrEmpty(formatString) == false)
				{
					string tempValueStr = string.Empty;
					float tempFloatValue;
					bool bRet = float.TryParse(value.ToString(), out tempFloatValue);
					if (bRet)
					{
						// The float's default text uses an exponent for very small or very large
						// magnitudes, so 0.00005 shows as "5E-05" and takes this branch.
						if ((tempFloatValue.ToString().Contains("e") || tempFloatValue.ToString().Contains("E")))
						{
							if ((tempFloatValue >= 0.00001) && (tempFloatValue <= 0.00009))
							{
								// E.g. "0.00005" with formatString "0.000000" rounds to 0.00005
								// and yields "0.000050".
								return (String.Format("{0:" + formatString.ToString() + "}", Math.Round(Convert.ToDouble(tempFloatValue), 5)));
							}
							else
							{
								// Values outside the range, such as 1E-07, get nine mantissa
								// decimals plus an exponent.
								tempValueStr = tempFloatValue.ToString("e9");
							}
						}
						else
						{
							tempValueStr = (String.Format("{0:" + formatString.ToString() + "}", Math.Round(Convert.ToDouble(tempFloatValue), 5)));
						}

						return tempValueStr;
					}
				}

				// Fallback to original 5-digit precision.
				if (value != null)
				{
					float tempFloatValue;
					bool bRet = float.TryParse(value.ToString(), out tempFloatValue);
					if (bRet)
					{
						if ((tempFloatValue.ToString().Contains("e") || tempFloatValue.ToString().Contains("E")))
						{
							if ((tempFloatValue >= 0.00001) && (tempFloatValue <= 0.00009))
							{
								return (String.Format("{0:0.00000}", Math.Round(Convert.ToDouble(tempFloatValue), 5)));
							}
							else
							{
								return tempFloatValue.ToString("e9");
							}
						}
						else
						{
							return (String.Format("{0:0.00000}", Math.Round(Convert.ToDouble(value), 5)));
						}
					}
					else
					{
						// Text that is not a number under the current culture is returned as it
						// is.
						return value.ToString();
					}
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in Float Formatter for value: " + value.ToString(), ex);
			}

			if (value != null)
				return (value.ToString());
			return null;

		}
	}
}
