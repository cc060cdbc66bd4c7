using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    /// <summary>
    /// Generic INT 8-bit numeric type
    /// </summary>
    public class INT8 : StandardActuatorObject
    {
        /// <summary>
        /// Same layout rules as INT16, but for a single signed byte.
        /// </summary>
        public INT8(LowLevelObject lowLevelObject, string name, string displayFormat,
            string unformattedMinValue, string unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat,
            Convert.ToDouble(unformattedMinValue, new CultureInfo("en-US")), Convert.ToDouble(unformattedMaxValue, new CultureInfo("en-US")), Convert.ToDouble(defaultValue, new CultureInfo("en-US")))
        {
            // Mask is assigned first because Min, Max and the range check divide by it.
            Mask = GetMaskByDisplayFormat(displayFormat);
            // The upper bound is 127 / Mask. With DEC_1, Max may be at most 12.7.
            checkMinMaxRange(Mask, 1);

            if (Min > Max)
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.MinGreaterMax, new string[] { ID }));
            // An INT8 must map to exactly one device byte.
            if (LowLevelObject.Length != 1)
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
                // verifica se il valore in LowLevel è NEGATIVO
                if (LowLevelObject[0] > Math.Pow(2, 7) - 1)
                    return ((-1) * (((~LowLevelObject[0]) + 1) & byte.MaxValue)) / (double)Mask;
                else
                    return LowLevelObject[0] / (double)Mask;
            }
            set
            {
                // The check runs before the write, so a rejected value leaves the byte untouched.
                if (value < Min || value > Max)
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, 
                        new string[] { ID, Min.ToString(), Max.ToString(), value.ToString() }));
                // Casting to byte keeps the low 8 bits, which is the two's complement form of
                // negatives. Example: -1.0 with Mask 10 gives -10, stored as 0xF6.
                LowLevelObject[0] = (byte)Convert.ToInt32(value * Mask);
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
            // Device-unit bounds are divided by Mask. Example: RawMax 100 with DEC_1 gives 10.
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
            int ret = 1;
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
        /// An out-of-range byte is logged, the value is reset to Min, and the method reports false.
        /// </summary>
        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            if (value < Min || value > Max)
            {
                ErrorList.Add(new ObjectExceptionToLog(ID, ShortName,
                        LanguageManager.GetString(LanguageManager.Message.ValueOutsideRange, new string[] { ID,
                                Min.ToString(), Max.ToString(), value.ToString() })));
                Value = Min;
                return false;
            }
            return true;
        }

        public override StandardType ObjectType
        {
            get { return StandardType.INT8; }
        }
    }
}
