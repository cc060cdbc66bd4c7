/*
 * Holds an unsigned 8-bit value in a one-byte low-level object and shows it as a scaled decimal.
 * The display format picks a divisor, Mask, of 1, 10, 100 or 1000. The configured min, max and
 * default stay in raw device units, and Min, Max, Default and Value are each raw / Mask. Reading
 * Value divides the single byte by Mask, and writing multiplies by Mask, rounds, range-checks and
 * stores the byte. The constructor checks that the limits fit in one byte, that Min is not above
 * Max and that the object is one byte long.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;

using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class UINT8 : StandardActuatorObject
    {
        public UINT8(LowLevelObject lowLevelObject, string name, string displayFormat,
            string unformattedMinValue, string unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, Convert.ToDouble(unformattedMinValue, new CultureInfo("en-US")), Convert.ToDouble(unformattedMaxValue, new CultureInfo("en-US")), Convert.ToDouble(defaultValue, new CultureInfo("en-US")))
        {
            // Mask must be set first, because Min, Max and the range check all divide by it and it
            // is 0 before this line.
            Mask = GetMaskByDisplayFormat(displayFormat);

            // Passing 1 byte caps the raw maximum at 255.
            checkMinMaxRange(Mask, 1);

            if (Min > Max)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.MinGreaterMax, ID));

            if (this.LowLevelObject.Length != 1)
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
                // Byte 0xFA is 250; with DEC_1 (Mask 10) the value is 25.0.
                return (double)(this.LowLevelObject[0]) / Mask;
            }
            set
            {
                // Min and Max are compared in scaled units, after the division by Mask.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, ID, Min.ToString(), Max.ToString(), value.ToString()));

                // Convert.ToInt64 rounds to the nearest integer, so 2.55 with Mask 100, whose
                // product is just under 255 in floating point, still stores 255.
                this.LowLevelObject[0] = (Byte)Convert.ToInt64((double)(value * Mask));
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
            // Max is in scaled units, so the raw ceiling 255 is divided by Mask: with Mask 10 the
            // largest allowed Max is 25.5.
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
            get { return StandardType.UINT8; }
        }
    }
}
