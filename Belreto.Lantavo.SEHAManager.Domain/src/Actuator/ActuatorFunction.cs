/*
 * Static helpers for converting the actuator's raw values into .NET types and display strings,
 * plus a few general utilities. Date and time bytes from the device are read as packed decimal
 * digits and become DateTime values or day/month/year strings. Text date and time values from the
 * device use "d/m/yyyy" and "h.m.s", are parsed back into DateTime, and are re-rendered with
 * patterns built from the current culture. Strings become bytes with the code page 1252 encoding
 * from GetActuatorEncoding, and LogToFile appends timestamped lines to a daily file next to the
 * executing assembly.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;


using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;



using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Security;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Models;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// Classe di funzioni di utility e di opearazioni sui campi dei Blocchi Actuator
    /// </summary>
    public static class ActuatorFunction
    {
        #region Funzioni di utilità per la gestione degli object

        /// <summary>
        /// Each byte's hex digits are read as a decimal number, so 0x12 becomes "12" and then 12.
        /// The year byte gets 2000 added. A byte holding A–F digits makes Convert.ToInt16 throw
        /// FormatException, and an impossible day or month makes the DateTime constructor throw.
        /// The result is day/month/year with no zero padding.
        /// </summary>
        internal static string getDate(byte year, byte month, byte day)
        {
            int _hours = Convert.ToInt16(year.ToString("X")) + 2000;
            int _minutes = Convert.ToInt16(month.ToString("X"));
            int _seconds = Convert.ToInt16(day.ToString("X"));

            DateTime _dateTime = new DateTime(_hours, _minutes, _seconds);
            StringBuilder _stringBuilder = new StringBuilder();
            return _stringBuilder.Append(_dateTime.Day).Append("/").Append(_dateTime.Month).Append("/").Append(_dateTime.Year).ToString();
        }

        /// <summary>
        /// Decodes the bytes the same way as the three-argument overload; the flag chooses between
        /// the culture pattern from DatePattern and the fixed unpadded d/m/yyyy text.
        /// </summary>
        internal static string getDate(byte year, byte month, byte day, bool useCurrentLocalization)
        {
            int _hours = Convert.ToInt16(year.ToString("X")) + 2000;
            int _minutes = Convert.ToInt16(month.ToString("X"));
            int _seconds = Convert.ToInt16(day.ToString("X"));

            DateTime _dateTime = new DateTime(_hours, _minutes, _seconds);

            if (useCurrentLocalization)
                return _dateTime.ToString(ActuatorFunction.DatePattern());
            else
            {
                StringBuilder _stringBuilder = new StringBuilder();
                return _stringBuilder.Append(_dateTime.Day).Append("/").Append(_dateTime.Month).Append("/").Append(_dateTime.Year).ToString();
            }
        }

        /// <summary>
        /// Expects the date as day/month/year separated by '/' and the time as
        /// hours.minutes.seconds separated by '.', for example "14.30.05". A missing part throws
        /// IndexOutOfRangeException, and a non-numeric part throws FormatException.
        /// </summary>
        public static DateTime getDateFromActuatorFormat(string actuatorDate, string actuatorTime)
        {
            int _day = 0;
            int _month = 0;
            int _year = 0;
            int _hours = 0;
            int _minutes = 0;
            int _seconds = 0;

            string[] _splittedDate = actuatorDate.Split('/');
            _day = Convert.ToInt16(_splittedDate[0]);
            _month = Convert.ToInt16(_splittedDate[1]);
            _year = Convert.ToInt16(_splittedDate[2]);

            string[] _splittedTime = actuatorTime.Split('.');
            _hours = Convert.ToInt16(_splittedTime[0]);
            _minutes = Convert.ToInt16(_splittedTime[1]);
            _seconds = Convert.ToInt16(_splittedTime[2]);

            return new DateTime(_year, _month, _day, _hours, _minutes, _seconds);
        }

        /// <summary>
        /// All six bytes are decoded as packed decimal digits, and 2000 is added to the year. The
        /// local names do not match the values they hold; the arguments go to DateTime in year,
        /// month, day, hour, minute, second order.
        /// </summary>
        internal static DateTime getDateTime(byte year, byte month, byte day, byte hours, byte minutes, byte seconds)
        {
            int _hours = Convert.ToInt16(year.ToString("X")) + 2000;
            int _minutes = Convert.ToInt16(month.ToString("X"));
            int _seconds = Convert.ToInt16(day.ToString("X"));

            int _day = Convert.ToInt16(hours.ToString("X"));
            int _month = Convert.ToInt16(minutes.ToString("X"));
            int _year = Convert.ToInt16(seconds.ToString("X"));

            return new DateTime(_hours, _minutes, _seconds, _day, _month, _year);
        }

        /// <summary>
        /// Example: 3725 seconds gives hours 1, minutes floor(62.08) - 60 = 2, seconds 3725 - 120 -
        /// 3600 = 5, so the result is "01.02.05". Convert.ToInt16 rounds any fractional seconds to
        /// the nearest whole number.
        /// </summary>
        internal static string getTimeFromSeconds(float totSecond)
        {
            int _hours = Convert.ToInt16(Math.Floor(totSecond / 3600f));
            int _minutes = Convert.ToInt16(Math.Floor(totSecond / 60f) - _hours * 60);
            int _seconds = Convert.ToInt16(totSecond - _minutes * 60 - _hours * 3600);

            return _hours.ToString("00") + "." + _minutes.ToString("00") + "." + _seconds.ToString("00");
        }

        /// <summary>
        /// Any value up to 6, negatives included, maps to "ICON"; 254 maps to "F02"; every other
        /// value maps to "Unknown".
        /// </summary>
        internal static string getACTNameFromNumber(float strCode)
        {
            if (strCode <= 6)
                return "ICON";
            if (strCode == 254)
                return "F02";
            return "Unknown";
        }

        #endregion

        /// <summary>
        /// This method is used to chech if a specific text is a numeric string
        /// </summary>
        public static bool isNumeric(string text)
        {
            // float.Parse uses the current culture, so whether a decimal separator is accepted
            // depends on it. Null or unparsable text raises an exception, which is caught and
            // reported as false.
            try
            {
                float _converted = float.Parse(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method is used to check if two byte arrays have the same values
        /// </summary>
        public static bool IsEqual(byte[] a, byte[] b)
        {
            // A null on either side gives false, even when both are null.
            if ((a == null) || (b == null)) return false;
            if (a.Length != b.Length) return false;

            bool _res = true;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    _res = false;
                    break;
                }
            }
            return _res;
        }

        public static string AppPath()
        {
            // Keeps everything before the last backslash of the assembly location, which is the
            // folder without a trailing separator.
            string _excPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            _excPath = _excPath.Substring(0, _excPath.LastIndexOf("\\"));

            return _excPath;
        }

        public static string getStringFromContainer(System.Array array)
        {
            // Joins the ToString of each element with ", "; an empty array gives "".
            string _res = "";
            foreach (object o in array)
            {
                if (string.IsNullOrEmpty(_res))
                    _res += o.ToString();
                else
                    _res += ", " + o.ToString();
            }
            return _res;
        }

        /// <summary>
        /// This method is used to convert a string in the correct byte[] string representation (cp1252)
        /// </summary>
        internal static byte[] GetBytesFromString(string value)
        {
            // Only the GetBytes result is returned, so the output length follows the encoding and
            // not value.Length.
            Encoding _encoding = GetActuatorEncoding();


            Type _t = typeof(byte);
            Array _arr = Array.CreateInstance(_t, value.Length);
            byte[] _res = new byte[value.Length];
            _res = _encoding.GetBytes(value);

            return _res;
        }

        /// <summary>
        /// This method is used to convert a string in the correct byte[] string representation (cp1252)
        /// </summary>
        internal static byte[] GetBytesFromString(string value, Encoding encoding)
        {
            // Same as the other overload, but the caller picks the encoding.
            Encoding _encoding = encoding;


            Type _t = typeof(byte);
            Array _arr = Array.CreateInstance(_t, value.Length);
            byte[] _res = new byte[value.Length];
            _res = _encoding.GetBytes(value);

            return _res;
        }

        public static void LogToFile(string text)
        {
            DateTime now = DateTime.Now;

            // One log file per day, named with the ddMMyyyy pattern, in the application folder.
            string path = AppPath() + "\\" + now.ToString("ddMMyyyy") + ".log";

            // This create step sits outside the try, so a failure to create the file reaches the
            // caller, while failures while writing are only printed to the console.
            if (!File.Exists(path))
                File.Create(path).Close();

            try
            {

                StreamWriter sw = File.AppendText(path);
                // "hh" is the 12-hour clock, so morning and afternoon times look the same in the
                // log.
                sw.WriteLine(now.ToString("hh:mm:ss") + ":" + now.Millisecond + " | " + text);
                sw.Flush();
                sw.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message.ToString());
            }
        }

        public static string getLocalizeDate(string actuatorDate)
        {
            // A zero time is supplied only so the shared parser can build a DateTime; only the
            // date part is formatted.
            return getDateFromActuatorFormat(actuatorDate, "00.00.00").ToString(DatePattern());
        }

        public static string getLocalizeTime(string actuatorTime)
        {
            // A fixed placeholder date is supplied so the parser can build a DateTime; only the
            // time part is formatted.
            return getDateFromActuatorFormat("01/01/2000", actuatorTime).ToString(TimePattern());
        }

        public static string getLocalizeDateTime(string actuatorDate, string actuatorTime)
        {
            DateTime _dt = getDateFromActuatorFormat(actuatorDate, actuatorTime);
            return _dt.ToString(DatePattern()) + " " + _dt.ToString(TimePattern());
        }

        public static string getLocalizeDateTime(string actuatorDateTime)
        {
            // Expects exactly "date time" separated by a single space; without a space, reading
            // index 1 throws.
            string[] _date_time = actuatorDateTime.Split(' ');
            string _date = _date_time[0];
            string _time = _date_time[1];
            return getLocalizeDateTime(_date, _time);
        }

        /// <summary>
        /// Reads the pattern of the current system CultureInfo
        /// Elaborates the DateTimeFormat.ShortDatePattern substituting
        /// the DateSeparator and forcing a four-digit year
        /// </summary>
        public static string DatePattern()
        {
            string _localdatepattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            // Splits the culture's short date pattern on the first character of its date
            // separator.
            string[] _datecomponents = _localdatepattern.Split(
                System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator.ToCharArray()[0]
                );
            // Patterns that do not split into exactly three parts are returned unchanged.
            if (_datecomponents.GetLength(0) == 3)
            {
                for (int _i = 0; _i < _datecomponents.GetLength(0); _i++)
                {
                    if (_datecomponents[_i].IndexOf("y") != -1 || _datecomponents[_i].IndexOf("Y") != -1)
                        _datecomponents[_i] = "yyyy";
                }
                // Rejoining with '/' is safe for any culture, because '/' in a .NET custom format
                // is replaced by the culture's date separator. Example: "M/d/yy" becomes
                // "M/d/yyyy", and "dd.MM.yy" becomes "dd/MM/yyyy", which still prints with dots.
                _localdatepattern = _datecomponents[0] + "/" + _datecomponents[1] + "/" + _datecomponents[2];
            }
            return _localdatepattern;
        }

        public static string TimePattern()
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
        }

        public static Encoding GetActuatorEncoding()
        {
            // Code page 1252 is the Windows Western European single-byte encoding.
            return Encoding.GetEncoding(1252);
        }
    }
}
