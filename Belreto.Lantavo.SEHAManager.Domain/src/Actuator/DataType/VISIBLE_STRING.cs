/*
 * Keeps a text value in the low-level bytes of an actuator object, encoded with the encoding from
 * ActuatorFunction.GetActuatorEncoding. Writing encodes the text, copies it from index 0 and
 * zero-fills the rest. Reading goes through BytesToString, which turns zero bytes into '#' and
 * then trims '#' from both ends. So a short string comes back without its padding. Min, max and
 * default are handed to the base object as unconverted strings.
 */
using Belreto.Lantavo.SEHAManager.Domain.Language;
using System;
using System.Collections.Generic;
using System.Text;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    /// <summary>
    /// Stringa di caratteri keypad in LowLevel
    /// </summary>
    public class VISIBLE_STRING : StandardActuatorObject
    {
        public VISIBLE_STRING(LowLevelObject lowLevelObject, string name, string displayFormat,
            string unformattedMinValue, string unformattedMaxValue, object defaultValue) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, unformattedMinValue, unformattedMaxValue, defaultValue)
        {
            // Only the STRING and PASSWORD display formats are accepted; a null or empty format is
            // rejected too, so other formats fail at construction.
            if (String.IsNullOrEmpty(displayFormat) || 
                (displayFormat != Object.DisplayFormat.STRING.ToString("g") && displayFormat != Object.DisplayFormat.PASSWORD.ToString("g")))
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.ErrorVisibleStringTypeSupportOnlyStringFormat, new string[] { ID }));
        }

        public override object Value
        {
            get { return value; }
            // Convert.ToString turns a null value into an empty string, which writes zeros into
            // every low-level byte and reads back as an empty string.
            set { this.value = Convert.ToString(value); }
        }

        /// <summary>
        /// metodo che effettivamente modifica il valore a partire con una stringa in LowLevel
        /// </summary>
        private string value
        {
            get { return BytesToString(this.LowLevelObject.Bytes); }
            set
            {
                System.Text.Encoding Encoding = ActuatorFunction.GetActuatorEncoding();
                byte[] lowLevelBytes = new byte[value.Length];
                try
                {
                    // The encoded length depends on the actuator encoding, not on the character
                    // count of the text.
                    lowLevelBytes = Encoding.GetBytes(value);
                    LowLevelObject.SetValue(lowLevelBytes, 0, 0, lowLevelBytes.GetLength(0));
                    // Zero-filling the tail clears what a longer earlier value left behind;
                    // otherwise old characters would show up after the new text.
                    for (int i = lowLevelBytes.Length; i < LowLevelObject.Length; i++)
                        LowLevelObject[i] = 0x00;
                }
                catch (Exception)
                {
                    // Any failure while encoding or copying is reported as a string length error
                    // for this object's ID.
                    throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.StringLenghtMistaken, new string[] { ID }));
                }
            }
        }

        public override StandardType ObjectType
        {
            get { return StandardType.VISIBLE_STRING; }
        }        

        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            // No range check applies to strings, so this always reports the object as correct and
            // adds nothing to the list.
            return true;
        }

        /// <summary>
        /// Convert an array of bytes to a string using the encoding configured for actuator
        /// </summary>
        /// <param name="bytes">Array of bytes to convert</param>
        /// <returns>String result of conversion</returns>
        public static string BytesToString(byte[] bytes)
        {
            
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            
            System.Text.Encoding Encoding = ActuatorFunction.GetActuatorEncoding();
            byte[] lowLevelBytes = new byte[bytes.GetLength(0)];
            for (int i = 0; i <= bytes.GetLength(0) - 1; i++)
            {
                // Zero bytes become 35, which an ASCII-compatible encoding decodes as the '#'
                // trimmed below. Example: bytes 'A','B',0,0 read as "AB##" and then "AB", while
                // 'A',0,'B' keeps its inner "#".
                if (bytes[i] != 0)
                    lowLevelBytes[i] = bytes[i];
                else
                    lowLevelBytes[i] = 35;
            }
            // Trim also removes real '#' characters at either end of the stored text.
            return Encoding.GetString(lowLevelBytes, 0, lowLevelBytes.Length).Trim(new char[] { '#' });
 
        }
    }
}
