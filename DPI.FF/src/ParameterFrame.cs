/*
 * Converts a single fieldbus Parameter to and from frame payloads. ReadData returns the
 * parameter's current value and rebuilds dates with a four-digit year. WriteData skips the first
 * eight bytes of the buffer and decodes the rest by the parameter's type. Enumerated and date
 * values are written inside the switch. The other decoded values are collected and written once
 * after the try block. Unsupported types report failure without writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velledex.FoundationFieldbus;
using System.Collections;
using System.Globalization;

namespace SOLRELIO.FF
{
    public class ParameterFrame : FFFrame
    {
        /// <summary>
        /// Null when the constructor's node is not a Parameter; both ReadData and WriteData then
        /// return false.
        /// </summary>
        private Parameter _Parameter;

        public ParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        public ParameterFrame(Node paramete)
        {
            this._Parameter = paramete as Parameter;
        }

        public override bool ReadData(out object elementValue)
        {
            elementValue = null;
            if (null == this._Parameter)
            {
                return false;
            }

            try
            {
                var readValue = this._Parameter.ReadValue();
                // Dates are rebuilt without milliseconds, and the year passes through the current
                // calendar's ToFourDigitYear. For example, year 20 becomes 2020 under the default
                // Gregorian window, while years of 100 or more stay as they are.
                if (this._Parameter.Type == ParameterType.Date)
                {
                    DateTime readDate = Convert.ToDateTime(readValue);
                    elementValue = new DateTime(CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(readDate.Year), readDate.Month, readDate.Day, readDate.Hour, readDate.Minute, readDate.Second);
                }
                else
                {
                    elementValue = readValue;
                }
              
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorException("ParameterFrame :: ReadData : parameter exception" , ex);
                return false;
            }
            
        }

        public override bool WriteData(object elementValue)
        {
            bool bResult = true;

            // The decoded payload begins after the first eight bytes of the buffer.
            byte[] buf = elementValue as byte[];
            byte[] data = new byte[buf.Length - 8];
            Array.Copy(buf, 8, data, 0, data.Length);

            object value = null;
            try
            {
                if (null == _Parameter)
                {
                    Log.Debug("ParameterFrame :: WriteData : failed to load parameter.");
                    return bResult = false;
                }

                switch (_Parameter.Type)
                {
                    // Each payload byte becomes one bit, after the bytes are reversed so that the
                    // last byte maps to bit 0. For example, 00 00 01 sets bit 0 and is written as
                    // the text "01". More than eight bytes make BitArray.Set throw, which ends in
                    // the catch.
                    case ParameterType.Enumerated8:
                        BitArray bt = new BitArray(8, false);
                        Array.Reverse(data);
                        for (int i = 0; i < data.Length; i++)
                        { 
                            if (Convert.ToBoolean(data[i]))
                            {
                                bt.Set(i, true);
                            }                           
                        }

                        int[] res = new int[1];
                        bt.CopyTo(res, 0);
                        _Parameter.WriteStringValue(String.Format("{0:X2}", res[0]));
                        bResult = true;
                        break;
                    case ParameterType.Date:
                        //data [6]-[3] Millisecond, data [2] [1] [0] Year, Month, Day
                        byte[] temp = new byte[4];
                        // Payload bytes 3 to 6 are read as a big-endian unsigned value, while
                        // bytes 0 to 2 hold the day, month and year.
                        for (int i = 3; i < 7; i++)
                        {
                            temp[i - 3] = data[i];
                        }
                        Array.Reverse(temp);
                        // The value is divided by 32 with integer division before being used as
                        // milliseconds. For example, 00 00 7D 00 is 32000, which gives 1000 ms, or
                        // a time of 00:00:01.
                        TimeSpan hour = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(temp, 0) / 32);
                        // The year byte has 100 subtracted and is then expanded by
                        // ToFourDigitYear. For example, 120 gives 20 and then 2020 under the
                        // default Gregorian window. An invalid day or month throws.
                        DateTime reset = new DateTime(CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(data[2] - 100), data[1], data[0], hour.Hours, hour.Minutes, hour.Seconds);
                        
                        _Parameter.WriteValue(reset);
                        break;
                    case ParameterType.Float:
                        // Reverses the four bytes for BitConverter. For example, 3F 80 00 00
                        // decodes as 1.0f on a little-endian host.
                        value = BitConverter.ToSingle(new byte[] { data[3], data[2], data[1], data[0] }, 0);
                        break;
                    case ParameterType.Unsigned32:
                        uint result = 0;
                        int j = 0;
                        // Most significant byte first. For example, 00 00 01 02 gives 258.
                        for (int i = 0; i < 4; i++)
                        {
                            result <<= 8;
                            result |= data[j];
                            j++;
                        }
                        value = result;
                        break;
                    case ParameterType.VisibleString:
                        char[] s = new char[data.Length];
                        for (int i = 0; i < data.Length; i++)
                        {
                            s[i] = Convert.ToChar(data[i]);
                        }
                        string paddedText = new string(s);
                        value = paddedText.Trim(new char[] { ' ', '\0' });
                        break;
                    // Unlike VisibleString, the characters are kept without trimming.
                    case ParameterType.OctetString:
                        char[] s1 = new char[data.Length];
                        for (int i = 0; i < data.Length; i++)
                        {
                            s1[i] = Convert.ToChar(data[i]);
                        }
                        value = new string(s1);
                        break;
                 
                    case ParameterType.Unsigned8:
                        value = data[0];
                        break;
                    case ParameterType.Boolean:
                        value = Convert.ToBoolean(data[0]);
                        break;
                 
                    case ParameterType.Unsigned16:
                    case ParameterType.Unsigned64:
                    case ParameterType.Integer16:
                    case ParameterType.Integer32:
                    case ParameterType.Integer64:
                    case ParameterType.Integer128:
                    case ParameterType.Integer8:
                    case ParameterType.FloatingPoint:
                    case ParameterType.Timestamp:
                    // The listed types and any others are not written and report failure.
                    default:
                        return bResult = false;
                }
            }
            catch (Exception ex)
            {
               Log.ErrorException("ParameterFrame::WriteData:failed to write data", ex);
                return bResult = false;
            }

            // Only the cases that set value are written here, outside the try block. The
            // enumerated and date cases have already written and leave value null.
            if (null != value)
            {
                _Parameter.WriteValue(value);
            }
            return (bResult);

        }
    }
}
