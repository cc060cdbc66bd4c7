/*
 * Stores a date and time in a 14-byte low-level object as seven big-endian 16-bit fields: year,
 * month, day, hour, minute, second and millisecond. Min, Max and Default arrive as text in the
 * form year.month.day, optionally followed by _hour:minute:second and _millisecond.
 * ParseAdsUnformattedDate turns them into DateTime values before the base constructor stores them.
 * Writes through Value are range-checked against Min and Max, then SetDate splits each field into
 * two bytes, and reads rebuild a DateTime with GetDate. CheckLowLevCorrectness tests whether the
 * stored bytes form a valid date and overwrites them if not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class DATE : StandardActuatorObject
    {
        public DATE(LowLevelObject lowLevelObject, string name, string displayFormat,
            object unformattedMinValue, object unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, ParseAdsUnformattedDate(unformattedMinValue), ParseAdsUnformattedDate(unformattedMaxValue), ParseAdsUnformattedDate(defaultValue))
        {
            // The seven two-byte fields need exactly 14 bytes; any other length fails at
            // construction.
            if (this.LowLevelObject.Length != 14)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.LLOLengthMistaken, ID));
        }

        public override object Value
        {
            get { return value; }
            // Convert.ToDateTime accepts a DateTime or a convertible value such as a string, and
            // the private setter then applies the range check.
            set { this.value = Convert.ToDateTime(value); }
        }


        private DateTime value
        {
            get
            {
                return GetDate();
            }
            set
            {
                // The bounds are inclusive, so a date equal to Min or Max is accepted.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), value.ToString()));

                SetDate(value);
            }
        }
        public DateTime Default
        {
            get
            {
                return Convert.ToDateTime(RawDefault);
            }
        }
        public DateTime Min
        {
            get
            {
                return Convert.ToDateTime(RawMin);
            }
        }
        public DateTime Max
        {
            get
            {
                return Convert.ToDateTime(RawMax);
            }
        }

        private DateTime GetDate()
        {
            // Each field is high byte * 256 + low byte: bytes 0x07, 0xDC give 7 * 256 + 220 =
            // 2012.
            int year = this.LowLevelObject[0] * 256 + this.LowLevelObject[1];
            int month = this.LowLevelObject[2] * 256 + this.LowLevelObject[3];
            int day = this.LowLevelObject[4] * 256 + this.LowLevelObject[5];

            int hour = this.LowLevelObject[6] * 256 + this.LowLevelObject[7];
            int minute = this.LowLevelObject[8] * 256 + this.LowLevelObject[9];
            int second = this.LowLevelObject[10] * 256 + this.LowLevelObject[11];
            int msec = this.LowLevelObject[12] * 256 + this.LowLevelObject[13];

            // The DateTime constructor throws when a field is outside its calendar range, such as
            // month 0 or 31 April. CheckLowLevCorrectness relies on that exception.
            return new DateTime(year, month, day, hour, minute, second, msec);
        }
        private void SetDate(DateTime dateTime)
        {
            // Shifting by 8 before the cast keeps the high byte, and the plain cast keeps the low
            // byte, so 2012 becomes 0x07, 0xDC.
            this.LowLevelObject[0] = (Byte)(dateTime.Year >> 8);
            this.LowLevelObject[1] = (Byte)(dateTime.Year);

            this.LowLevelObject[2] = (Byte)(dateTime.Month >> 8);
            this.LowLevelObject[3] = (Byte)(dateTime.Month);

            this.LowLevelObject[4] = (Byte)(dateTime.Day >> 8);
            this.LowLevelObject[5] = (Byte)(dateTime.Day);

            this.LowLevelObject[6] = (Byte)(dateTime.Hour >> 8);
            this.LowLevelObject[7] = (Byte)(dateTime.Hour);

            this.LowLevelObject[8] = (Byte)(dateTime.Minute >> 8);
            this.LowLevelObject[9] = (Byte)(dateTime.Minute);

            this.LowLevelObject[10] = (Byte)(dateTime.Second >> 8);
            this.LowLevelObject[11] = (Byte)(dateTime.Second);

            this.LowLevelObject[12] = (Byte)(dateTime.Millisecond >> 8);
            this.LowLevelObject[13] = (Byte)(dateTime.Millisecond);
        }

        public override StandardType ObjectType
        {
            get { return StandardType.DATE; }
        }

        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {

            try
            {
                // Any exception from decoding marks the stored bytes as an invalid date.
                GetDate();
                return true;
            }
            catch
            {
                ErrorList.Add(new ObjectExceptionToLog(this.ID, this.ShortName, LanguageManager.GetString(LanguageManager.Message.DateNotValid, ID)));
                // An unreadable date is replaced with a fixed date through Value, kept within the
                // Min/Max limits so the range check still applies.
                DateTime fallback = new DateTime(2012, 1, 1);
                if (fallback < Min)
                    fallback = Min;
                else if (fallback > Max)
                    fallback = Max;
                Value = fallback;
                return false;
            }
        }

        public static DateTime ParseAdsUnformattedDate(object date)
        {
            if (date == null)
                throw new ArgumentNullException("date");


            // "2012.03.15_10:20:30_500" splits into date, time and millisecond parts. With only
            // the date part the result is midnight of that day.
            string[] dateTime = date.ToString().Split('_');
            string[] time = new string[0];
            if (dateTime.Count() > 0)
            {
                DateTime dateResult;
                // The dot-separated fields are read as year, month, day; non-numeric text throws
                // from Convert.ToInt16.
                string[] data = dateTime[0].Split('.');
                dateResult = new DateTime(Convert.ToInt16(data[0]), Convert.ToInt16(data[1]), Convert.ToInt16(data[2]));
                if (dateTime.Count() == 2)
                {
                    time = dateTime[1].Split(':');
                    dateResult = new DateTime(Convert.ToInt16(data[0]), Convert.ToInt16(data[1]), Convert.ToInt16(data[2]),
                           Convert.ToInt16(time[0]), Convert.ToInt16(time[1]), Convert.ToInt16(time[2]));
                }
                if (dateTime.Count() == 3)
                {
                    // With three parts the time still comes from the second part, and the third
                    // part gives the milliseconds.
                    time = dateTime[1].Split(':');
                    dateResult = new DateTime(Convert.ToInt16(data[0]), Convert.ToInt16(data[1]), Convert.ToInt16(data[2]),
                           Convert.ToInt16(time[0]), Convert.ToInt16(time[1]), Convert.ToInt16(time[2]), Convert.ToInt16(dateTime[2]));
                }

                return dateResult;

            }
            else
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ErrorParsingAdsUnformattedDate));



        }
    }
}
