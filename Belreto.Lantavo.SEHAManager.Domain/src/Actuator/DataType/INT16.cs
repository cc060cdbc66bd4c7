using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    /// <summary>
    /// Generic INT 16-bit numeric type
    /// </summary>
    public class INT16 : StandardActuatorObject
    {
        /// <summary>
        /// Range and length checks run in the constructor, so an INT16 can never exist with bounds
        /// outside 16 bits or a buffer other than 2 bytes.
        /// </summary>
        public INT16(LowLevelObject lowLevelObject, string name, string displayFormat,
            object unformattedMinValue, object unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat,
            Convert.ToDouble(unformattedMinValue, new CultureInfo("en-US")), Convert.ToDouble(unformattedMaxValue, new CultureInfo("en-US")), Convert.ToDouble(defaultValue, new CultureInfo("en-US")))
        {
            // Mask must be set before anything else because Min, Max, Default and the range check
            // all divide by it.
            Mask = GetMaskByDisplayFormat(displayFormat);
            // The upper bound is 32767 / Mask. With DEC_2, Max may be at most 327.67.
            checkMinMaxRange(Mask, 2);

            if (Min > Max)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.MinGreaterMax, new string[] { ID }));
            // The two-byte buffer is big-endian: index 0 is the high byte.
            if (LowLevelObject.Length != 2)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.LLOLengthMistaken, new string[] { ID }));
        }

        public override object Value
        {
            get { return value; }
            set { this.value = Convert.ToDouble(value); }
        }

        /// <summary>
        /// Maschera che viene applicata al valore originale prima visualizzarlo sul terminale. Solitamente la maschera
        /// è uguale alla notazione in virgola mobile del valore.
        /// </summary>
        public int Mask { get; protected set; }

        /// <summary>
        /// metodo che effettivamente modifica il LowLevel a partire dal formato presentazione
        /// </summary>
        private double value
        {
            get
            {
                // Builds the unsigned 16-bit reading first. The sign is handled just below.
                int val = LowLevelObject[0] * 256 + LowLevelObject[1];

                // A reading above 32767 has the sign bit set, so it is decoded as two's
                // complement. Example: bytes 0xFF 0x38 give 65336, and inverting plus 1 gives 200,
                // so the result is -200. With DEC_1 (Mask 10) that is -20.0.
                if (val > Math.Pow(2, 15) - 1)
                    return ((-1) * ((byte)~LowLevelObject[0] * 256 + (byte)~LowLevelObject[1] + 1)) / (double)Mask;
                else
                    return val / (double)Mask;
            }
            set
            {
                // Values outside Min..Max are rejected before any byte is written, so the buffer
                // is left unchanged on failure.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] { ID, 
                        Min.ToString(), Max.ToString(), value.ToString() }));
                // The scaled value is rounded to an int before the shift so that 0.29 with Mask 100
                // gives 29, not 28, and negatives keep their two's complement bits. Example: -20.0
                // with Mask 10 gives -200, which is stored as 0xFF 0x38.
                LowLevelObject[0] = (byte)(Convert.ToInt32(value * Mask) >> 8);
                LowLevelObject[1] = (byte)Convert.ToInt32(value * Mask);
            }
        }

        /// <summary>
        /// A partire dalla RawDefault filtra il valore restituendolo comprensivo di maschera.
        /// Metodo usato per esportare il valore estratto dalla definizione.
        /// </summary>
        public double Default
        {
            get { return Convert.ToDouble(RawDefault) / Mask; }
        }

        /// <summary>
        /// A partire dalla RawMin filtra il valore restituendolo comprensivo di maschera.
        /// Metodo usato per esportare il valore estratto dalla definizione.
        /// </summary>
        public double Min
        {
            // Raw bounds are in device units, and dividing by Mask gives display units. Example:
            // RawMin 1000 with DEC_2 gives 10.
            get { return Convert.ToDouble(RawMin) / Mask; }
        }

        /// <summary>
        /// A partire dalla RawMax filtra il valore restituendolo comprensivo di maschera.
        /// Metodo usato per esportare il valore estratto dalla definizione.
        /// </summary>
        public double Max
        {
            get { return Convert.ToDouble(RawMax) / Mask; }
        }

        public string DefaultString
        {
            get { return Default.ToString(); }
        }

        public string MinString
        {
            get { return Min.ToString(); }
        }

        public string MaxString
        {
            get { return Max.ToString(); }
        }

        private void checkMinMaxRange(int Mask, int nByte)
        {
            if (Max > (Math.Pow(2, (nByte * 8) - 1) - 1) / (double)this.Mask)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] { ID, Min.ToString(), Max.ToString(), Max.ToString() }));
            if (Min < (Math.Pow(-2, (nByte * 8) - 1) - 1) / (double)this.Mask)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] { ID, Min.ToString(), Max.ToString(), Min.ToString() }));
        }

        /// <summary>
        /// Genera un numero intero usato sia per definire la maschera, cioe per il calcolo del passaggio da 
        /// notazione BIN a notazione DEC, sia utilizzato come fattore maschera per individuare la presenza di
        /// cifre decimali.
        /// </summary>
        /// <param name="displayFormat">Lunghezza parametro che indica la notazione da BIN ad HEX</param>
        /// <returns>Un numero intero usato come maschera</returns>
        private int GetMaskByDisplayFormat(string displayFormat)
        {
            // Any format other than DEC, DEC_1, DEC_2 or DEC_3 leaves the mask at 1, so the value
            // is shown unscaled.
            int ret = 1;
            // The comparison is with the enum member name as text and is case-sensitive.
            if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC.ToString("g")))
            {
                ret = 1;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_1.ToString("g")))
            {
                ret = 10;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_2.ToString("g")))
            {
                ret = 100;
            }
            else if (displayFormat.Equals(Domain.Actuator.Object.DisplayFormat.DEC_3.ToString("g")))
            {
                ret = 1000;
            }
            return ret;
        }

        /// <summary>
        /// An out-of-range value is logged and then replaced by Min, so the object is usable
        /// afterwards but the device value is lost.
        /// </summary>
        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            if (value < Min || value > Max)
            {
                ErrorList.Add(new ObjectExceptionToLog(ID, ShortName, 
                        LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] {ID,
                                Min.ToString(), Max.ToString(), value.ToString()})));
                Value = Min;
                return false;
            }
            return true;
        }

        public override StandardType ObjectType
        {
            get { return StandardType.INT16; }
        }
    }
}
