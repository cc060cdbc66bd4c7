using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    /// <summary>
    /// A time of day held in a 6-byte object. Bytes 2 to 5 store the milliseconds since midnight as
    /// a big-endian number, and bytes 0 and 1 are never written.
    /// </summary>
    public class TIME : StandardActuatorObject
    {
        #region Ctor
        public TIME(LowLevelObject lowLevelObject, string name, string displayFormat,
           object unformattedMinValue, object unformattedMaxValue, object defaultValue)
            : base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, ParseAdsUnformattedDate(unformattedMinValue), ParseAdsUnformattedDate(unformattedMaxValue), ParseAdsUnformattedDate(defaultValue))
        {
            // Byte indices 2 to 5 are used directly, so any other length is rejected when the
            // object is built.
            if (this.LowLevelObject.Length != 6)
            {
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.LLOLengthMistaken, new string[] { this.ID }));
            }            
        }
        #endregion

        public override object Value
        {
            get
            {
                return this.value;
            }
            // Any value accepted by Convert.ToDateTime is converted and range-checked before it is
            // written to the bytes.
            set
            {
                // Convert.ToDateTime parses strings with the current culture.
                this.value = Convert.ToDateTime(value);
            }
        }
        private DateTime value
        {
            get
            {
                return this.GetDate();
            }
            set
            {
                // The comparison covers the whole DateTime, date included, so the value must lie
                // on the same base date as Min and Max.
                if (value < this.Min || value > this.Max)
                {
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] { this.ID, this.Min.ToString(), this.Max.ToString(), value.ToString() }));
                }
                this.SetDate(value);
            }
        }
        public DateTime Default { get { return Convert.ToDateTime(base.RawDefault); } }
        public DateTime Min { get { return Convert.ToDateTime(base.RawMin); } }
        public DateTime Max { get { return Convert.ToDateTime(base.RawMax); } }

        /// <summary>
        /// Base date of TIME
        /// </summary>
        public static DateTime BaseDate
        {
            // Midnight of the first day DateTime can represent. Parsed bounds and decoded bytes
            // all fall on this day.
            get { return DateTime.MinValue; }
        }

        private DateTime GetDate()
        {
            var bytes = this.LowLevelObject.Bytes;
            double totalMilliseconds = GetTotalMillisecondsFromBytesArray(bytes);

            // A count of a day or more moves past the base date. Example: 86400000 ms gives
            // midnight of the following day.
            return GetDateFromTotalMilliseconds(totalMilliseconds);
        }
        private void SetDate(DateTime dateTime)
        {
            //Gets total milliseconds from dateTime
            double totalMilliseconds = GetTotalMillisecondsFromDate(dateTime);

            //Converts the total milliseconds ARRAY    
            var bytes = GetBytesArrayFromTotalMilliseconds(totalMilliseconds);

            // The two leading zero bytes of the conversion are not copied, so bytes 0 and 1 keep
            // whatever they held.
            this.LowLevelObject[2] = bytes[2];
            this.LowLevelObject[3] = bytes[3];
            this.LowLevelObject[4] = bytes[4];
            this.LowLevelObject[5] = bytes[5];
        }

        public override StandardType ObjectType
        {
            get { return StandardType.TIME; }
        }

        /// <summary>
        /// On unreadable bytes, the error is logged and the value is reset to BaseDate. That reset
        /// is itself range-checked, so it throws if BaseDate lies outside Min and Max.
        /// </summary>
        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            try
            {
                // Only an exception from decoding marks the bytes as unreadable. The decoded value
                // is not compared with Min or Max here.
                GetDate();
            }
            catch
            {
                ErrorList.Add(new ObjectExceptionToLog(this.ID, this.ShortName, LanguageManager.GetString(LanguageManager.Message.DateNotValid, new string[] { this.ID })));
                this.Value = BaseDate;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Parse un formatted date to a DateTime object
        /// </summary>
        /// <param name="time">Time as hours:minutes or hours:minutes:seconds</param>
        /// <returns>A DateTime object on the base date with the parsed time</returns>
        /// <exceptions>
        /// <exception cref="System.ArgumentException">
        /// Date is in an invalid format
        /// </exception>
        /// </exceptions>
        public static DateTime ParseAdsUnformattedDate(object time)
        {
            // Accepts "H:mm" or "H:mm:ss". Any parts after the third are ignored.
            if (time == null) throw new ArgumentNullException("time");

            string[] splittedTime = new string[0];
            splittedTime = time.ToString().Split(':');

            // A string without a colon, such as "12", has one part and is rejected.
            if (splittedTime.Count() < 2)
            {
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ErrorParsingAdsUnformattedTime));
            }

            if (splittedTime.Count() == 2)
            {
                // The day argument is BaseDate.Month. With DateTime.MinValue both month and day
                // are 1, so the result falls on the base date.
                return new DateTime(BaseDate.Year, BaseDate.Month, BaseDate.Month, Convert.ToInt16(splittedTime[0]), Convert.ToInt16(splittedTime[1]), 0);
            }
            // Example: "8:30:15" gives 08:30:15 on the base date. Non-numeric parts throw from
            // Convert.ToInt16, and an hour such as 24 throws from the DateTime constructor.
            return new DateTime(BaseDate.Year, BaseDate.Month, BaseDate.Month, Convert.ToInt16(splittedTime[0]), Convert.ToInt16(splittedTime[1]), Convert.ToInt16(splittedTime[2]));

        }

        /// <summary>
        /// Method that evaluates the moment in time using the specified total milliseconds
        /// </summary>
        /// <remarks>
        /// totalMilliseconds are the number of ms elapsed since the present day began until the present moment in time represented by dateTime.
        /// </remarks>
        /// <returns>A DateTime object that represents the specified total milliseconds</returns>
        public static DateTime GetDateFromTotalMilliseconds(double totalMilliseconds)
        {
            DateTime result = BaseDate;
            result = result.AddMilliseconds(totalMilliseconds);
            return result;
        }

        /// <summary>
        /// Methodents that evaluates the total millisenconds of the present moment according to the input dateTime
        /// </summary>
        /// <param name="dateTime">Dates details (Hour: minute-seconds:milliseconds)</param>
        /// <returns>Total milliseconds</returns>
        public static double GetTotalMillisecondsFromDate(DateTime dateTime)
        {
            // Example: 01:02:03.004 gives 3600000 + 120000 + 3000 + 4 = 3723004 ms. The date part
            // is ignored.
            return (dateTime.Hour * 3600000) + (dateTime.Minute * 60000) + (dateTime.Second * 1000) + dateTime.Millisecond;
        }

        /// <summary>
        /// Methods that converts an array containing the total milliseconds into the object representation in bytes
        /// </summary>
        /// <param name="totalMilliseconds">Total milliseconds</param>
        /// <returns>Object representation in bytes array</returns>
        public static byte[] GetBytesArrayFromTotalMilliseconds(double totalMilliseconds)
        {
            // Big-endian, with the upper 32 bits of the Int64 dropped. Example: 3723004 =
            // 0x0038CEFC gives 00 00 00 38 CE FC.
            return new byte[]{0x00,0x00,(byte)(Convert.ToInt64(totalMilliseconds)>>24),
                                        (byte)(Convert.ToInt64(totalMilliseconds) >>16),
                                        (byte)(Convert.ToInt64(totalMilliseconds) >> 8),
                                        ((byte)Convert.ToInt64(totalMilliseconds))};
        }

        /// <summary>
        /// Method that converts a DTTM object expressed in  bytes array into total milliseconds
        /// </summary>
        /// <param name="bytes">Bytes array</param>
        /// <returns>Total milliseconds</returns>
        public static double GetTotalMillisecondsFromBytesArray(byte[] bytes)
        {
            // The inverse of GetBytesArrayFromTotalMilliseconds. Example: 00 00 00 38 CE FC gives
            // 3723004 ms. At least 6 bytes are needed.
            return (bytes[2] * Math.Pow(2, 24)) + (bytes[3] * Math.Pow(2, 16)) + (bytes[4] * Math.Pow(2, 8)) + bytes[5];
        }
    }
}
