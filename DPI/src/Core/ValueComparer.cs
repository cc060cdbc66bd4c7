/*
 * Compares two values after converting them according to a data-type name fixed at construction.
 * Comapre handles nulls first. It then tests "Float"/"Real" and "Double" values for equality only.
 * Every other type runs both sides through ConvertTo and a culture-aware Collections.Comparer.
 * ConvertTo picks a conversion from the type name, and any unknown name falls back to comparing
 * strings.
 */
using System;
using Collections = System.Collections;
using Globalization = System.Globalization;
using IO = System.IO;
using Reflection = System.Reflection;
using Text = System.Text;
using Threading = System.Threading;

namespace SOLRELIO.Core
{
    public class ValueComparer
    {

        #region Fields
        /// <summary>
        /// Matched case-sensitively against names such as "Double" or "Int"; any name not listed
        /// compares the values as strings.
        /// </summary>
        private String _DataType = String.Empty;
        #endregion

        #region Constructor

        public ValueComparer(String dataType)
        {
            _DataType = dataType;
        }

        /// <summary>
        /// Cast the value as required by comparison 
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>Value converted to appropriate type</returns>
        private Object ConvertTo(Object value)
        {
            Object convertedValue = null;
            switch (_DataType)
            {
                case "Double":
                    {
                        // Rounded to five places so that tiny representation differences compare
                        // equal, e.g. 1.234567 becomes 1.23457.
                        convertedValue = Math.Round(Convert.ToDouble(value), 5);
                        break;
                    }

                case "Float":
                    float precisionResult;
                    Boolean isFloat = float.TryParse(value.ToString(), out precisionResult);

                    // Text that does not parse as a float leaves the result null, and the comparer
                    // orders null below any value.
                    if (!isFloat) { break; }
                    convertedValue = Math.Round(Convert.ToSingle(value), 5);
                    break;

                case "Byte":
                    convertedValue = Convert.ToByte(value);
                    break;

                case "UInt16":
                    UInt16 outUInt16;
                    Boolean isDoubleUInt16 = UInt16.TryParse(value.ToString(), out outUInt16);

                    // Text that does not parse as UInt16, such as "3.7" or "-1", leaves the result
                    // null.
                    if (!isDoubleUInt16) { break; }
                    convertedValue = Convert.ToUInt16(Math.Truncate(Convert.ToDouble(value)));
                    break;

                case "Int":
                    convertedValue = Convert.ToInt32(value);
                    break;

                case "Bool":
                    
                    try
                    {
                        // Accepts 1/0, Yes/No and Active/Inactive, each matched case-sensitively;
                        // anything else goes to Convert.ToBoolean, which accepts "True"/"False" in
                        // any case.
                        if (value.ToString().Equals("1") || value.ToString().Equals("0"))
                        {
                            convertedValue = value.ToString().Equals("1") ? true : false;
                        }
                        else if (value.ToString() == "No" || value.ToString() == "Yes")
                        {
                            convertedValue = value.ToString() == "Yes" ? true : false;
                        }
                        else if (value.ToString() == "Inactive" || value.ToString() == "Active")
                        {
                            convertedValue = value.ToString() == "Active" ? true : false;

                        }
                        else
                        {
                            convertedValue = Convert.ToBoolean(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A value that Convert.ToBoolean rejects, such as "abc", is logged and
                        // leaves the result null instead of throwing.
                        Log.ErrorException(Threading.Thread.CurrentThread.ManagedThreadId, Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + Reflection.MethodBase.GetCurrentMethod().Name, "Exception occurred in ValueComparer :: ConvertTo ", ex);
                    }
                    break;

                default:
                    convertedValue = Convert.ToString(value);
                    break;
            }

            return convertedValue;
        }

        #endregion

        #region IComparer Members

        public int Comapre(Object l, Object r)
        {
            //Return zero if all the members are same
            if (r == null && l == null)
            {
                return 0;
            }

            //Left is old value and right is new type so make it in manner Arg1< Arg2
            if (r != null && l == null)
            {
                return 1;
            }

            if (l != null && r == null)
            {
                return -1;
            }

            if (_DataType.Equals("Float") || _DataType.Equals("Real"))
            {
                float lValue = Convert.ToSingle(l);
                float rValue = Convert.ToSingle(r);
                // float.Epsilon is the smallest positive float, so only an exact match gives 0;
                // any difference, e.g. 1.0 against 1.5, returns 1 whichever side is larger.
                Boolean isDifference = Math.Abs(lValue - rValue) < float.Epsilon;

                if (isDifference) { return 0; }

                return 1;
            }

            if (_DataType.Equals("Double"))
            {
                Double lValue = Convert.ToDouble(l);
                Double rValue = Convert.ToDouble(r);
                // Follows the float branch at double precision: 0 only on an exact match,
                // otherwise 1.
                Boolean isDifference = Math.Abs(lValue - rValue) < double.Epsilon;

                if (isDifference) { return 0; }

                return 1;
            }

            Collections.Comparer comparer = new Collections.Comparer(Globalization.CultureInfo.CurrentCulture);
           
            // The arguments are passed right first, then left, so the result is positive when the
            // converted right value is greater: left 2 and right 5 under "Int" give a positive
            // number.
            return comparer.Compare(ConvertTo(r), ConvertTo(l));
        }
        #endregion
    }
}
