/*
 * Holds an unsigned 16-bit value in a two-byte big-endian low-level object and shows it as a
 * scaled decimal. The display format picks a divisor, Mask, of 1, 10, 100 or 1000. The configured
 * min, max and default stay in raw device units, and Min, Max, Default and Value are each raw /
 * Mask. Reading Value divides the stored integer by Mask, and writing multiplies by Mask, rounds,
 * range-checks and stores two bytes. The constructor checks that the limits fit in 16 bits, that
 * Min is not above Max and that the object is two bytes long.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;

using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class UINT16 : StandardActuatorObject
    {
        public UINT16(LowLevelObject lowLevelObject, string name, string displayFormat,
            object unformattedMinValue, object unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, Convert.ToDouble(unformattedMinValue, new CultureInfo("en-US")), Convert.ToDouble(unformattedMaxValue, new CultureInfo("en-US")), Convert.ToDouble(defaultValue, new CultureInfo("en-US")))
        {
            // Mask must be set first, because Min, Max and the range check all divide by it and it
            // is 0 before this line.
            Mask = GetMaskByDisplayFormat(displayFormat);

            // Passing 2 bytes caps the raw maximum at 65535.
            checkMinMaxRange(Mask, 2);

            if (Min > Max)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.MinGreaterMax, ID));

            if (this.LowLevelObject.Length != 2)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.LLOLengthMistaken, ID));
        }

        public override object Value
        {
            get { return value; }
            set { this.value = Convert.ToDouble(value); }
        }

        public int Mask { get; protected set; }

        private double value
        {
            get
            {
                // Bytes 0x01, 0x2C give 300; with DEC_1 (Mask 10) the value is 30.0.
                return (double)(this.LowLevelObject[0] * 256 + this.LowLevelObject[1]) / Mask;
            }
            set
            {
                // Min and Max are compared in scaled units, after the division by Mask.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), value.ToString()));

                // Convert.ToInt64 rounds to the nearest integer, so 12.34 with Mask 100 becomes
                // 1234 and is stored as 0x04, 0xD2.
                this.LowLevelObject[0] = (Byte)(Convert.ToInt64((double)(value * Mask)) >> 8);
                this.LowLevelObject[1] = (Byte)Convert.ToInt64((double)(value * Mask));
            }
        }
        public double Default
        {
            get
            {
                return Convert.ToDouble(RawDefault) / Mask;
            }
        }
        public double Min
        {
            get
            {
                return Convert.ToDouble(RawMin) / Mask;
            }
        }
        public double Max
        {
            get
            {
                return Convert.ToDouble(RawMax) / Mask;
            }
        }


        public string DefaultString
        {
            get
            {
                return Default.ToString();
            }
        }
        public string MinString
        {
            get
            {
                return Min.ToString();
            }
        }
        public string MaxString
        {
            get
            {
                return Max.ToString();
            }
        }

        private void checkMinMaxRange(int Mask, int nByte)
        {
            // Max is in scaled units, so the raw ceiling 2^16 - 1 is divided by Mask as well: with
            // Mask 100 the largest allowed Max is 655.35.
            if (Max > ((Math.Pow(2, (nByte * 8)) - 1) / Mask))
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), Max.ToString()));

            if (Min < 0)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), Min.ToString()));
        }

        private int GetMaskByDisplayFormat(string displayFormat)
        {

            int mask = 1;
            // Compares with the enum member names; any other format keeps a Mask of 1.
            if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC.ToString("g")))
            {
                mask = 1;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_1.ToString("g")))
            {
                mask = 10;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_2.ToString("g")))
            {
                mask = 100;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_3.ToString("g")))
            {
                mask = 1000;
            }

            return mask;
        }

        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            // Out-of-range bytes are logged and then replaced with Min through Value, so the
            // stored value is back in range when this returns false.
            if (value < Min || value > Max)
            {
                ErrorList.Add(new ObjectExceptionToLog(this.ID, this.ShortName, LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), value.ToString())));
                Value = Min;
                return false;
            }
            return true;
        }
        public override StandardType ObjectType
        {
            get { return StandardType.UINT16; }
        }
    }
}
