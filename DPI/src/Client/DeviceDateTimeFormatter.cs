/*
 * Converts between raw integer fields read from a device and calendar values. Day and month fields
 * map 0 to 1, year fields are offsets from 1900, and a month-year word packs the month in its high
 * byte and the year offset in its low byte. A counter of seconds since 1 January 1996 is unpacked
 * into a DateTime and can be formatted as text. The DownCast methods reverse the year and
 * month-year conversions so values can be written back, and the class keeps no state, so calls can
 * come in any order.
 */
using System;
using SOLRELIO.Util;


namespace SOLRELIO.Client
{
    public class DeviceDateTimeFormatter
    {
        /// <summary>
        /// DayFormatter
        /// </summary>
        /// <param name="devicedayValue"></param>
        /// <returns></returns>
        public int DayFormatter(object devicedayValue)
        {
            Guard.ArgumentNotNull(devicedayValue, "devicedayValue");
            int day = 1;
            int deviceday = Convert.ToInt32(devicedayValue);
            // A raw 0 becomes 1 so the result can build a valid date, e.g. 0 → 1 and 15 → 15;
            // other values pass through unchecked.
            if (deviceday == 0)
                day = 1;
            else
                day = deviceday;
            return day;
        }

        /// <summary>
        /// MonthFormatter
        /// </summary>
        /// <param name="deviceMonthValue"></param>
        /// <returns></returns>
        public int MonthFormatter(object deviceMonthValue)
        {
            Guard.ArgumentNotNull(deviceMonthValue, "deviceMonthValue");
            int month = 1;
            int deviceMonth = Convert.ToInt32(deviceMonthValue);
            // Same rule as the day: 0 → 1, and any other value, even 13, passes through unchanged.
            if (deviceMonth == 0)
                month = 1;
            else
                month = deviceMonth;
            return month;
        }

        /// <summary>
        /// YearFormatter
        /// </summary>
        /// <param name="deviceYearValue"></param>
        /// <returns></returns>
        public int YearFormatter(object deviceYearValue)
        {
            Guard.ArgumentNotNull(deviceYearValue, "deviceYearValue");
            int year = 0;
            year = Convert.ToInt32(deviceYearValue);
            // Device years count from 1900, e.g. 120 → 2020.
            year += 1900;
            return year;
        }

        /// <summary>
        /// MonthYearFormatter
        /// </summary>
        /// <param name="deviceMonthYearValue"></param>
        /// <returns></returns>
        public DateTime MonthYearFormatter(object deviceMonthYearValue)
        {
            Guard.ArgumentNotNull(deviceMonthYearValue, "deviceMonthYearValue");

            int rawValue = Convert.ToInt32(deviceMonthYearValue);
            int day = 1;
            int month = 1;
            int year = 1900;

            // 0x0378 (888) gives month 3 from the high byte and year 1900 + 120 = 2020 from the
            // low byte.
            month = (rawValue & 0xFF00) >> 8;
            year += (rawValue & 0x00FF);
            // Day is always 1; a month byte of 0 or above 12 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            DateTime modifiedDateValue = new DateTime(year, month, day);
            return modifiedDateValue;
        }

        /// <summary>
        /// DownCastYearFormatter
        /// </summary>
        /// <param name="modifiedYearValue"></param>
        /// <returns></returns>
        public int DownCastYearFormatter(object modifiedYearValue)
        {
            Guard.ArgumentNotNull(modifiedYearValue, "modifiedYearValue");
            int deviceyear = 0;
            deviceyear = Convert.ToInt32(modifiedYearValue);
            int year = 1900;
            // Reverses YearFormatter: 2020 → 120.
            int formatedyear = deviceyear - year;
            return formatedyear;
        }

        /// <summary>
        /// DownCastMonthYearFormatter
        /// </summary>
        /// <param name="modifiedDateValue"></param>
        /// <returns></returns>
        public int DownCastMonthYearFormatter(DateTime modifiedDateValue)
        {
            Guard.ArgumentNotNull(modifiedDateValue, "modifiedDateValue");
            int month = (modifiedDateValue.Month) << 8;
            int year = modifiedDateValue.Year - 1900;
            // Reverses MonthYearFormatter: March 2020 → (3 << 8) + 120 = 888.
            int deviceMonthYear = month + year;

            return deviceMonthYear;
        }

        /// <summary>
        /// DateTimeHoursFormat
        /// </summary>
        /// <param name="itemValue"></param>
        /// <returns></returns>
        public string DateTimeHoursFormat(object itemValue)
        {
            // Convert.ToInt64 returns 0 for null, so null and non-positive values both take the
            // empty-string branch.
            if (Convert.ToInt64(itemValue) > 0 && itemValue != null)
            {
                string consumptionHours = string.Empty;

                DateTime mfTime = DateTimeFormat(itemValue);

                // Month names follow the current culture, e.g. "1-January-97 00:00:00".
                consumptionHours = string.Format("{0:d-MMMM-yy HH:mm:ss}", mfTime);

                return consumptionHours;
            }
            else // return empty
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Convert seconds elapsed since 1 January 1996 00:00:00 to datetime.
        /// </summary>
        /// <param name="formateditemValue"></param>
        /// <returns></returns>
        public DateTime DateTimeFormat(object formateditemValue)
        {
            Guard.ArgumentNotNull(formateditemValue, "formateditemValue");
            long seconds = Convert.ToInt64(formateditemValue);

            // Days in each month, normally not leap year
            int[] daysOfMonth = {31,28,31,30,31,30,
		31,31,30,31,30,31,}; // number of days

            int second;
            int minute;
            int hour;
            int day;
            int month;
            int year;

            // Seconds, minutes and hours are taken off in turn; afterwards the variable holds
            // whole days since 1 January 1996.
            second = (int)(seconds % 60);
            seconds /= 60;
            minute = (int)(seconds % 60);
            seconds /= 60;
            hour = (int)(seconds % 24);
            seconds /= 24;

            // elapsed four year time units
            year = (int)(1996 + (seconds / (365 * 4 + 1) * 4));
            seconds %= 365 * 4 + 1; // Set remaining to days

            // Set year, the first year of each four year unit is a leap year
            if (seconds >= 366)
            {
                // The first year of each block takes 366 days and the other three take 365 each.
                seconds -= 366;
                year++;
                year += (int)(seconds / 365);
                seconds %= 365;
            }

            if ((year & 3) == 0)
            {
                // Every year divisible by four gets 29 February; the array is rebuilt on each
                // call, so the increment never carries over.
                daysOfMonth[1]++;
            }

            // Whole months are subtracted until the remaining days fit in the current month.
            for (month = 1; daysOfMonth[month - 1] <= seconds; month++)
            {
                seconds -= daysOfMonth[month - 1];
            }

            // Remaining days are zero-based: 31622400 seconds (366 days) gives 1 January 1997
            // 00:00:00.
            day = (int)seconds + 1;
            DateTime parsedTime1 = new DateTime(year, month, day, hour, minute, second);
            return parsedTime1;
        }
    }
}
