/*
 * Maps a set of named bit flags to and from the raw bytes of a low-level actuator object. The flag
 * table given to the constructor is keyed by bit index and is the only source of names. Reading
 * Value keeps the table entries whose bit is set in LowLevelObject.Bytes. Writing Value rebuilds a
 * bit array from the table and the keys present in the given dictionary, then stores it back as
 * bytes. The default is parsed from a text of 0s and 1s through the same table, and both byte
 * directions put bit i in byte i / 8 at position i % 8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;

using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    public class BIT_STRING : StandardActuatorObject
    {
        /// <summary>
        /// Flag table from bit index to name; reads and writes look at no other keys.
        /// </summary>
        Dictionary<short, string> _valuesList;

        public BIT_STRING(LowLevelObject lowLevelObject, string name, string displayFormat,
            string unformattedMinValue, string unformattedMaxValue, string defaultValue, Dictionary<Int16, String> valuesList) :
            base(lowLevelObject, name, ParameterObjectType.Simple, 1, displayFormat, unformattedMinValue, unformattedMaxValue, ParseString(defaultValue, valuesList))
        {
            _valuesList = valuesList;
        }

        /// <summary>
        /// Ritorna o setta il valore della variabile BIT_STRING in Dictionary<Int16, String>
        /// </summary>
        public override object Value
        {
            get
            {
                return BitStringValue;
            }
            set
            {
                // The cast throws InvalidCastException for anything but a Dictionary<Int16,
                // String>.
                BitStringValue = (Dictionary<Int16, String>)value;
            }
        }

        private Dictionary<Int16, String> BitStringValue
        {
            get
            {
                return ParseAdsUnformattedBitString(this.LowLevelObject.Bytes, _valuesList);
            }

            set
            {
                this.LowLevelObject.Bytes = ConvertDictionaryToStringBitArray(value);
            }
        }

        /// <summary>
        /// Ritorna o setta il valore di default della variabile BIT_STRING
        /// </summary>
        public Dictionary<Int16, String> Default
        {
            get
            {
                return (Dictionary<Int16, String>)RawDefault;
            }
        }

        /// <summary>
        /// converte il valore della varribile Dictionary<Int16, String>(dictionary) in un vettore di 0 e 1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private byte[] ConvertDictionaryToStringBitArray(Dictionary<Int16, String> value)
        {
            // One bit per index up to the highest known key, each entry placed at its key, so
            // key i always gives bit i.
            BitArray bits = new BitArray(_valuesList.Count == 0 ? 0 : _valuesList.Keys.Max() + 1);

            foreach (var fa in _valuesList)
            {
                // Only table keys are written: keys in value that the table lacks are dropped, and
                // table keys missing from value become 0. Example: table keys {0, 3} and value {3}
                // give bits 0001, stored as one byte 0x08.
                if (value.ContainsKey(fa.Key))
                    bits[fa.Key] = true;
                else
                    bits[fa.Key] = false;
            }
            return ToByteArray(bits);
        }

        /// <summary>
        /// converte un array di bool in un array di byte
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        private byte[] ToByteArray(BitArray bits)
        {
            // Rounds the bit count up to whole bytes: 10 bits give 2 bytes, and 0 bits give an
            // empty array.
            int numBytes = bits.Count / 8;
            if (bits.Count % 8 != 0) numBytes++;

            byte[] bytes = new byte[numBytes];
            int byteIndex = 0, bitIndex = 0;
            for (int i = 0; i < bits.Count; i++)
            {
                // Bit i sets bit i % 8 of byte i / 8, least significant bit first, which is the
                // order new BitArray(byte[]) uses when the bytes are read back.
                if (bits[i])
                    bytes[byteIndex] |= (byte)(1 << (bitIndex));
                bitIndex++;
                if (bitIndex == 8)
                {
                    bitIndex = 0;
                    byteIndex++;
                }
            }
            return bytes;
        }

        public override StandardType ObjectType
        {
            get { return StandardType.BIT_STRING; }
        }

        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            // The raw bytes are not checked, so this type adds no error to the list.
            return true;
        }

        public static Dictionary<Int16, String> ParseAdsUnformattedBitString(object value, Dictionary<Int16, String> valuesList)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (valuesList == null)
                throw new ArgumentNullException("valuesList");
            if (!(value is byte[]))
                throw new ArgumentException("value must be Byte[]");

            byte[] valueBytes = (byte[])value;

            // BitArray reads each byte least significant bit first, so bit 9 is bit 1 of the
            // second byte. Every table key must be below 8 times the byte count, or the indexer
            // throws.
            BitArray bitArray = new BitArray(valueBytes);

            return valuesList.Where(w => bitArray[w.Key] == true).ToDictionary(k => k.Key, v => v.Value);

        }

        public static Dictionary<Int16, String> ParseString(string value, Dictionary<Int16, String> valuesList)
        {
            if (value == null)
                throw new ArgumentException("Paramiter 'value' must be a string whit 0 or 1");

            // Null and empty text are both rejected, since the pattern needs at least one
            // character.
            if (!Regex.IsMatch(value, "^[01]+$"))//che sia composta da soli 0 e 1
                throw new ArgumentException("Paramiter 'value' must be a string whit 0 or 1");

            // Character i maps to bit i, left to right: "0101" sets bits 1 and 3, so only the
            // table entries with keys 1 and 3 are returned. A table key at or past the text length
            // makes the indexer throw.
            var bits = value.ToArray().Select(s => s == '1').ToList();

            BitArray bitArray = new BitArray(bits.ToArray());

            return valuesList.Where(w => bitArray[w.Key] == true).ToDictionary(k => k.Key, v => v.Value);
        }
    }
}
