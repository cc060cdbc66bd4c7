/*
 * Holds an unsigned 32-bit value in a four-byte big-endian low-level object and shows it as a
 * scaled decimal. The display format picks a divisor, Mask, of 1, 10, 100 or 1000. The configured
 * min, max and default stay in raw device units, and Min, Max, Default and Value are each raw /
 * Mask. Reading Value weights the four bytes into one integer and divides by Mask. Writing
 * multiplies by Mask, rounds, range-checks and splits the result into four bytes. The constructor
 * checks that the limits fit in 32 bits, that Min is not above Max and that the object is four
 * bytes long.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class UINT32 : StandardActuatorObject
    {
        public UINT32(LowLevelObject lowLevelObject, string name, string displayFormat,
            object unformattedMinValue, object unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, Convert.ToDouble(unformattedMinValue, new CultureInfo("en-US")), Convert.ToDouble(unformattedMaxValue, new CultureInfo("en-US")), Convert.ToDouble(defaultValue, new CultureInfo("en-US")))
        {
            // Mask must be set first, because Min, Max and the range check all divide by it and it
            // is 0 before this line.
            Mask = GetMaskByDisplayFormat(displayFormat);

            // Passing 4 bytes caps the raw maximum at 4294967295.
            checkMinMaxRange(Mask, 4);

            if (Min > Max)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.MinGreaterMax, ID));

            if (this.LowLevelObject.Length != 4)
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
                // The bytes are weighted 2^24, 2^16, 2^8 and 1 in double arithmetic, which stays
                // exact for values above the int range. Bytes 00 01 86 A0 give 100000, and with
                // DEC_3 (Mask 1000) the value is 100.0.
                return (double)((this.LowLevelObject[0] * Math.Pow(2, 3 * 8) + this.LowLevelObject[1] * Math.Pow(2, 2 * 8) + this.LowLevelObject[2] * Math.Pow(2, 1 * 8) + this.LowLevelObject[3]) / Mask);
            }
            set
            {
                // Min and Max are compared in scaled units, after the division by Mask.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), value.ToString()));

                // The rounded product value * Mask is shifted right by 24, 16, 8 and 0, and each
                // cast keeps its low 8 bits. Example: 100.0 with Mask 1000 gives 100000, stored as
                // 00 01 86 A0.
                this.LowLevelObject[0] = (Byte)(Convert.ToInt64((double)(value * Mask)) >> 24);
                this.LowLevelObject[1] = (Byte)(Convert.ToInt64((double)(value * Mask)) >> 16);
                this.LowLevelObject[2] = (Byte)(Convert.ToInt64((double)(value * Mask)) >> 8);
                this.LowLevelObject[3] = (Byte)(Convert.ToInt64((double)(value * Mask)));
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
            // Max is in scaled units, so the raw ceiling 2^32 - 1 is divided by Mask: with Mask
            // 1000 the largest allowed Max is 4294967.295.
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
            get { return StandardType.UINT32; }
        }
    }
}
