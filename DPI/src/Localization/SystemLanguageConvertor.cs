/*
 * Converts a raw value into the .NET type named by a data type string such as "uint16" or "float".
 * The VariableDefinition overload takes only the definition's DataType and hands off to the string
 * overload. That overload matches the name case-insensitively, converts through System.Convert or
 * parsing, and reports failure through its return value rather than by throwing.
 */
using SOLRELIO.Common;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.Localization
{
    public static class SystemLanguageConvertor
    {
        #region Data Conversion
        /// <summary>
        /// Convert the value to Native Type based on the Data type in the BMS function block
        /// </summary>
        /// <param name="itemDefinition">Block definition from BMS manifest file</param>
        /// <param name="sourceData">Value to be converted</param>
        /// <param name="value">Converted value</param>
        /// <returns></returns>
        public static bool ConvertValueToNativeType(VariableDefinition itemDefinition, Object sourceData, out Object value)
        {
            // A null itemDefinition throws here, outside the try block of the other overload.
            return SystemLanguageConvertor.ConvertValueToNativeType(itemDefinition.DataType, sourceData, out value);
        }

        /// <summary>
        /// Convert the value to Native Type based on the Data Format
        /// </summary>
        /// <param name="dataType">Data format</param>
        /// <param name="sourceData">Value to be converted</param>
        /// <param name="value">Converted value</param>
        /// <returns></returns>
        public static bool ConvertValueToNativeType(string dataType, Object sourceData, out Object value)
        {
            bool returnValue = true;
            // The out value starts as the untouched source, so unknown types, the date and time
            // types, and an int that fails to parse all hand back the original object.
            value = sourceData;

            try
            {
                // ToLower lets "Int32" and "INT32" match the same case; a null dataType throws
                // inside the try, is logged, and the method returns false.
                switch (dataType.ToLower())
                {
                    case "bool":
                        // Flags may arrive as "1" or "0". Other values go to Convert.ToBoolean, so
                        // "True" gives true and "yes" throws, which makes the method return false.
                        // A null sourceData throws on ToString here and also yields false.
                        if (sourceData.ToString().Equals("1"))
                        {
                            value = true;
                        }
                        else if (sourceData.ToString().Equals("0"))
                        {
                            value = false;
                        }
                        else
                        {
                            value = System.Convert.ToBoolean(sourceData);
                        }
                        break;
                    case "byte":
                        // Out-of-range input throws OverflowException, for example 300 for a byte
                        // or -1 for uint16, and the catch turns that into a false return with
                        // value left as sourceData.
                        value = System.Convert.ToByte(sourceData);
                        break;
                    case "int32":
                    case "int":
                        int outValue;
                        // Unlike the other numeric cases, a failed parse is not an error: "12.5"
                        // leaves value as the original object and the method still returns true.
                        if (Int32.TryParse(sourceData.ToString(), out outValue))
                        {
                            value = outValue;
                        }
                        break;
                    case "float":
                        value = System.Convert.ToSingle(sourceData);
                        break;
                    case "uint32":
                        value = System.Convert.ToUInt32(sourceData);
                        break;
                    case "int16":
                        value = System.Convert.ToInt16(sourceData);
                        break;
                    case "uint16":
                        value = System.Convert.ToUInt16(sourceData);
                        break;
                    case "string":
                    case "packed":
                        value = System.Convert.ToString(sourceData);
                        break;
                    case "double":
                        value = System.Convert.ToDouble(sourceData);
                        break;
                    case "int64":
                        value = System.Convert.ToInt64(sourceData);
                        break;
                    case "uint64":
                        value = System.Convert.ToUInt64(sourceData);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        // Date and time values are not parsed or validated here; they pass through
                        // unchanged.
                        value = sourceData;
                        break;
                    case "int8":
                        // int8 is widened to Int32, so "-5" comes back as the int -5 rather than
                        // an sbyte.
                        value = Convert.ToInt32(sourceData);
                        break;
                    default:
                        // An unsupported type is only logged: value stays as sourceData and
                        // returnValue remains true.
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Data type {0} not supported to convert the data", dataType));
                        break;
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Exception occurred while converting data, type = {0}", dataType), ex);
            }
            return returnValue;
        }

        #endregion
    }
}
