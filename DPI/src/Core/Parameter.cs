/*
 * Holds the description of one device command parameter (type name, byte length, bit placement,
 * mask and shift values) along with its current value, and converts that value to and from the
 * big-endian bytes of a frame. Pack switches on DataType to turn Value into a buffer of Length
 * bytes. Unpack(byte[]) reads a received buffer back into Value as a number, bool, string or
 * formatted date or time, and Unpack(object) hands byte arrays to it and stores anything else
 * unchanged. For Bit and process-item Byte parameters, Pack also reads ProcessItemValue and writes
 * an updated integer back into it, so that value must be set before Pack and read after it. Pack
 * logs parse failures and returns a zeroed or partly filled buffer, and throws for an unknown
 * type. Unpack catches, logs and swallows every exception, so a failed read can leave Value
 * unchanged or half converted.
 */
using System;
using System.Linq;
using SOLRELIO.Client;
using SOLRELIO.Util;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.Core
{
    /// <summary>
    /// Parameter implements the IParameter interface, which represents a parameter to be sent to a device; it is used to create a request.  
    /// </summary>
    public class Parameter : IParameter
    {
        #region Class Members


        /// <summary>
        /// Backing store for Value; the Pack and Unpack cases read and write it directly, bypassing
        /// the property.
        /// </summary>
        private object _Value;
        private int _Index;
        /// <summary>
        /// Zero turns masking off in both Pack's and Unpack's Byte cases.
        /// </summary>
        private int _Bitmask;
        private int _BitLength;
        private int _BitPosition;
        /// <summary>
        /// Starts as a boxed 0 so Pack's Bit case can parse it even when no process item value was
        /// supplied; Pack's Bit and Byte cases overwrite it with the merged integer.
        /// </summary>
        private object _ProcessItemValue = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Parameter constructor
        /// </summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="dataType">data type of the parameter</param>
        /// <param name="length">parameter length</param>
        public Parameter(string name, string dataType, int length)
        {

            // Only these three are set here. Value stays null until assigned, so calling Pack
            // first logs an error and returns Length zero bytes, and every bit, mask and shift
            // setting starts at 0.
            Name = name;
            DataType = dataType;
            Length = length;

        }
        #endregion

        #region IParameter Members

        /// <summary>
        /// Name of the parameter as specified in the xml file.
        /// </summary>
        public string Name
        {
            get;
            set;
        }


        /// <summary>
        /// Length of the parameter in bytes.  This can not be null.
        /// </summary>
        public int Length
        {
            // Pack allocates exactly this many bytes, and the fixed-width cases copy that many
            // bytes out of the converted value, so Length must not exceed the width of DataType
            // (at most 2 for Int16, 4 for Int32 and Float, 1 for Int8 and UInt8) or Array.Copy
            // throws.
            get;
            set;
        }

        /// <summary>
        /// Represents the data type of the parameter, i.e., UINT16, String, etc.  This can not be null.
        /// </summary>
        public string DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Parameter position index relative to the other parameters in the parameter collection
        /// </summary>
        public int Position
        {
            get;
            set;
        }

        /// <summary>
        /// Position index of the parameter within an array of a Process 2 or Process 3
        /// </summary>
        public int SubIndex
        {
            get;
            set;
        }

        public string Group
        {
            get;
            set;
        }

        public string Operation
        {
            get;
            set;
        }
        /// <summary>
        /// Stores parameter value
        /// </summary>
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }


        /// <summary>
        /// Starting index of the parameter in HART command
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set { _Index = value; }

        }

        /// <summary>
        /// Holds bitmask value for the parameter using to read or write to the process 3
        /// </summary>
        public int Bitmask
        {
            // In Pack's Byte case it selects the bits kept from the current process item value; in
            // Unpack's Byte case it selects the bits read from the received byte.
            get { return _Bitmask; }
            set { _Bitmask = value; }
        }

        /// <summary>
        /// Holds the shift left value for  the parameter
        /// </summary>
        public int ShiftLeft
        {
            // Pack's Byte case shifts the new byte left by this amount before merging it into the
            // process item value; Unpack's Byte case applies it after ShiftRight, and the result
            // is cut back to 8 bits.
            get;
            set;
        }

        /// <summary>
        /// Holds shift right value for the parameter
        /// </summary>
        public int ShiftRight
        {
            // Only Unpack's Byte case uses it, to move the masked bits down; for example, mask
            // 0x30 with ShiftRight 4 turns 0xB4 into 0x03.
            get;
            set;
        }

        /// <summary>
        /// Holds the length of the parameter in terms if bits
        /// </summary>
        public int BitLength
        {
            // Number of bits Unpack's Bits case copies, starting at BitPosition; the destination
            // holds 8 bits, so a value above 8 makes that case throw.
            get { return _BitLength; }
            set { _BitLength = value; }
        }

        /// <summary>
        /// Zero-based bit index counted from the least significant bit, used by Pack's Bit case and
        /// by Unpack's Bit, BitStatus and Bits cases; for example, 3 selects mask 0x08.
        /// </summary>
        public int BitPosition
        {
            get { return _BitPosition; }
            set { _BitPosition = value; }
        }

        /// <summary>
        /// Pack's Bit and Byte cases parse this with int.TryParse, so its ToString must give a
        /// decimal integer; those cases then replace it with the updated integer holding the merged
        /// bit fields.
        /// </summary>
        public object ProcessItemValue
        {
            get { return _ProcessItemValue; }
            set { _ProcessItemValue = value; }
        }
        /// <summary>
        ///  Represents the constant value that is fixe and cant not be changed
        /// </summary>
        public bool IsConstantParam
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the dynamic data paramater whose value should be read from the authoritative application using process data item and read
        /// while building the request
        /// </summary>
        public bool IsDynamicParam
        {
            get;
            set;
        }

        /// <summary>
        /// A non-empty name sends Pack's Byte case down the path that merges the byte into
        /// ProcessItemValue.
        /// </summary>
        public string ProcessItemName
        {
            get;
            set;
        }

        public string ScalingFactor
        {
            get;
            set;
        }

        public string DDItemName
        {
            get;
            set;
        }

        /// <summary>
        /// Return the packed data bytes of the parameter.
        /// </summary>
        public byte[] Pack()
        {
            // Zero-filled buffer of Length bytes. Every early return hands it back as is, so a
            // failed conversion reaches the caller as zeros, or as the bytes written before the
            // failure.
            Byte[] data = new Byte[Length];
            // Checked before the switch because nearly every case calls ToString or a cast on
            // Value.
            if (Value == null)
            {
                Log.Error(string.Format("Parameter :: Pack : Failed to pack the data. Value is null for this parameter {0}", Name));
                return data;
            }
            switch (DataType)
            {
                case "Bool":
                    // Only the first byte is set, 1 for true and 0 for false; any further bytes
                    // within Length stay zero.
                    data[0] = Convert.ToBoolean(Value) ? (byte)1 : (byte)0;
                    break;
                case "Bit":
                    {
                        // Value must be a boxed bool here. Any other type makes the cast throw out
                        // of Pack, since Pack has no catch.
                        int bitStatus = (bool)_Value ? 1 : 0;
                        int bitData = 0;
                        // On a parse failure the case breaks, so the zero buffer is returned and
                        // ProcessItemValue keeps its old value.
                        bool success = Int32.TryParse(_ProcessItemValue.ToString(), out bitData);
                        if (!success)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to parse processItemVal for the parameter {0}", Name));
                            break;
                        }
                        // Example: BitPosition 3 gives mask 0x08. With a process item value of
                        // 0x21, true yields 0x29 and false leaves 0x21.
                        int bitPosition = 1 << _BitPosition;
                        if (bitStatus == 1)
                        {
                            bitStatus = bitData | bitPosition;
                        }
                        else
                        {
                            bitStatus = bitData & ~(bitPosition);
                        }
                        // The Bit case writes its result only to ProcessItemValue; the returned
                        // data buffer stays all zeros.
                        _ProcessItemValue = bitStatus;
                    }
                    break;
                case "Byte":
                    {
                        byte byteVal = 0;
                        // Value must parse as a whole number from 0 to 255. Text such as "300" or
                        // "-1" fails, and the zero buffer is returned.
                        bool success = Byte.TryParse(_Value.ToString(), out byteVal);
                        if (!success)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type for the parameter {1}", _Value, Name));
                            return data;
                        }
                        if (!string.IsNullOrEmpty(ProcessItemName) && _ProcessItemValue != null)
                        {
                            int processItem = 0;
                            bool processItemParsed = int.TryParse(_ProcessItemValue.ToString(), out processItem);
                            if (!processItemParsed)
                            {
                                Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type for the parameter {1}", _Value, Name));
                                return data;
                            }

                            int result = 0;
                            // Example: process item 0xF3, Bitmask 0xF0, value 2 and ShiftLeft 2
                            // give (0xF3 & 0xF0) | 0x08 = 0xF8. With Bitmask 0 the result stays 0,
                            // so ProcessItemValue is reset to 0.
                            if (_Bitmask != 0)
                            {
                                result = (processItem & _Bitmask) | (byteVal << ShiftLeft);
                            }
                            _ProcessItemValue = result;
                        }
                        else
                        {
                            data[0] = byteVal;
                        }
                        // Runs after both branches, so data[0] always ends as the byte value,
                        // whether or not a process item was merged.
                        data[0] = Convert.ToByte(Value);
                    }
                    break;
                case "Int8":
                    {
                        sbyte sbyteVal = 0;
                        bool success = SByte.TryParse(Value.ToString(), out sbyteVal);
                        if (!success)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Int8 type for the parameter {1}", _Value, Name));
                            return data;
                        }
                        // The signed byte is widened to two bytes, reversed to big-endian, and its
                        // low byte is copied from index 1; for example, -2 becomes FF FE and packs
                        // as FE. Length therefore must be 1.
                        Byte[] bytesArray = BitConverter.GetBytes((Int16)sbyteVal);
                        Array.Reverse(bytesArray);
                        Array.Copy(bytesArray, 1, data, 0, Length);
                    }
                    break;
                case "UInt8":
                    {
                        byte byteVal = 0;
                        bool success = byte.TryParse(Value.ToString(), out byteVal);
                        if (!success)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to UInt8 type for the parameter {1}", _Value, Name));
                            return data;
                        }

                        // Same widening as Int8: 200 becomes 00 C8 and packs as C8.
                        Byte[] bytesArray = BitConverter.GetBytes((Int16)byteVal);
                        Array.Reverse(bytesArray);
                        Array.Copy(bytesArray, 1, data, 0, Length);
                    }
                    break;
                case "Int16":
                    {
                        // Convert.ToInt16 throws on non-numeric text or values outside -32768 to
                        // 32767, and nothing here catches it. On a little-endian host the reverse
                        // puts the most significant byte first, so 0x1234 packs as 12 34.
                        Byte[] int16Value = BitConverter.GetBytes(Convert.ToInt16(Value));
                        Array.Reverse(int16Value);
                        Array.Copy(int16Value, 0, data, 0, Length);
                    }
                    break;
                case "UInt16":
                    {
                        // Same as Int16 over the range 0 to 65535; 0xABCD packs as AB CD.
                        Byte[] uint16Value = BitConverter.GetBytes(Convert.ToUInt16(Value));
                        Array.Reverse(uint16Value);
                        Array.Copy(uint16Value, 0, data, 0, Length);
                    }
                    break;
                case "Int24":
                    {
                        // For Int24 the value is reversed as 4 bytes and the last Length bytes
                        // are copied. With Length 3 this takes the low three bytes. Example:
                        // 0x00123456 gives 12 34 56.
                        Byte[] int24Value = BitConverter.GetBytes(Convert.ToInt32(Value));
                        Array.Reverse(int24Value);
                        Array.Copy(int24Value, 4 - Length, data, 0, Length);
                    }
                    break;
                case "Int32":
                    {
                        // Convert.ToInt32 likewise throws on non-numeric or out-of-range input;
                        // 0x01020304 packs as 01 02 03 04.
                        Byte[] int32Value = BitConverter.GetBytes(Convert.ToInt32(Value));
                        Array.Reverse(int32Value);
                        Array.Copy(int32Value, 0, data, 0, Length);
                    }
                    break;
                case "UInt32":
                    {
                        UInt32 uint32Val = 0;
                        // Unlike Int32, the text goes through TryParse, so bad or negative input
                        // is logged and zeros are returned instead of throwing.
                        bool success = UInt32.TryParse(_Value.ToString(), out uint32Val);
                        if (!success)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to UInt32 type for the parameter {1}", _Value, Name));
                            return data;
                        }
                        Byte[] uint32Value = BitConverter.GetBytes(uint32Val);
                        Array.Reverse(uint32Value);
                        Array.Copy(uint32Value, 0, data, 0, Length);
                    }
                    break;
                case "Int64":
                case "UInt64":
                    {
                        Byte[] uint64Value = null;
                        long val = 0;
                        // Both types parse as a signed long, so UInt64 text above
                        // 9223372036854775807 fails the parse and the zero buffer is returned.
                        bool success = Int64.TryParse(_Value.ToString(), out val);

                        if (!success)
                        {
                            Log.Error(string.Format("Parameter:: Pack :Failed to convert value {0} from string to long", _Value));
                            return data;
                        }

                        int int64Size = sizeof(Int64);
                        uint64Value = BitConverter.GetBytes(val);

                        // Since Length of the value is 3. Assigning value at 1st byte is not no need.
                        for (int i = int64Size - 1; i > 0; i--)
                        {
                            // Byte i takes bits 8i to 8i+7 of val, the same little-endian layout
                            // that GetBytes already produced.
                            uint64Value[i] = (byte)((val >> i * 8) & 0xFF);
                        }
                          // The lowest byte sits at index 0 of the little-endian array.
                          uint64Value[0] = (byte)(val & 0xFF);
                       // After the reverse the most significant byte comes first, and the copy
                       // takes the last Length bytes; val 0x0A0B0C with Length 3 gives 0A 0B 0C.
                       Array.Reverse(uint64Value);

                        // Copy bytes
                        Array.Copy(uint64Value, int64Size - Length, data, 0, Length);
                    }
                    break;
                case "Packed":
                    {

                        // Value must be a string, or the direct cast throws. The text is
                        // upper-cased because only the low six bits of each character are kept:
                        // 'a' (0x61) would keep 0x21, while 'A' keeps 0x01.
                        string str = (string)Value;
                        str = str.ToUpper();
                        // Six bits per character, so Length 6 holds 8 characters; any characters
                        // beyond that count are dropped.
                        int charCount = Length * 8 / 6;

                        var sixbits = new byte[str.Length];
                        var chars = str.ToCharArray();
                        int sixpos = 0;

                        for (int i = 0; i < str.Length; i++)
                            sixbits[i] = (byte)((i < str.Length) ? chars[i] : ' ');
                        int k = 0;

                        int len = charCount;

                        // Each pass packs four codes into three bytes, so Length must be a
                        // multiple of 3. For example, Length 4 gives a count of 5, which takes two
                        // passes and six bytes, and the writes past the end of data throw.
                        while (len > 0)
                        {
                            UInt32 threebytes = 0;

                            for (int i = 0; i < 4; i++)
                            {
                                threebytes <<= 6;

                                // Keeps the low six bits: 'A' (0x41) becomes 0x01, '0' stays 0x30
                                // and a space stays 0x20. Past the end of the text, the space code
                                // 0x20 pads the field.
                                if (k < str.Length)
                                    threebytes |= (sixbits[k]) & 0x3fu;
                                else
                                    threebytes |= (byte)(32);

                                k++;
                            }
                            byte[] temp = BitConverter.GetBytes(threebytes);

                            // Copy lsb to msb since the most significant byte of 'threebytes' will be always 0.
                            for (int cnt = 2; cnt >= 0; cnt--)
                            {
                                data[sixpos] = temp[cnt];
                                sixpos++;
                            }
                            len -= 4;
                        }
                    }
                    break;
                case "String":
                    {
                        // The buffer is reallocated at Length. Text longer than Length is cut at
                        // Length, and characters above 255 make Convert.ToByte throw.
                        var stringAsChar = Convert.ToString(Value).ToCharArray();
                        data = new byte[this.Length];
                        for (var i = 0; i < stringAsChar.Length && i < data.Length; i++)
                        {
                            data[i] = Convert.ToByte(stringAsChar[i]);
                        }
                        break;
                    }
                case "Date":
                    {

                        if (_Value == null)
                        {
                            Log.Error("Parameter :: Pack : Failed to pack the data value");
                            return data;
                        }

                        // Expects day, month and year in that order, separated by '-' or '/'.
                        string[] splitter = { "-", "/" };
                        string[] splitString;
                        splitString = _Value.ToString().Split(splitter, StringSplitOptions.None);
                        // Fewer than three parts logs an error and returns zeros; any parts after
                        // the third are ignored.
                        if (splitString.Length < 3)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to write {0}", Name));
                            return data;
                        }
                        byte day = 0;
                        if (!Byte.TryParse(splitString[0].ToString(), out day))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type for the parameter {1}", splitString[0], Name));
                            return data;
                        }
                        // Written before the month and year are checked, so a later failure
                        // returns a buffer with the day already set. Length must be at least 3.
                        data[0] = day;

                        byte month = 0;

                        if (!Byte.TryParse(splitString[1].ToString(), out month))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of the parameter {1}", splitString[1], Name));
                            return data;
                        }
                        data[1] = month;

                        int year = 0;
                        if (!Int32.TryParse(splitString[2].ToString(), out year))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of parameter {1}", splitString[2], Name));
                            return data;
                        }
                        int devyear = year;
                        // The year is stored as an offset from 1900 in one byte, so only years
                        // 1900 through 2155 pass; 2010 becomes 110, while 1899 gives -1 and fails
                        // the byte parse.
                        devyear -= 1900;
                        byte devYearByte = 0;
                        if (!Byte.TryParse(devyear.ToString(), out devYearByte))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of parameter {1}", devyear, Name));
                            return data;
                        }
                        data[2] = devYearByte;
                        break;
                    }
                case "BCDDate":
                    {

                        if (_Value == null)
                        {
                            Log.Error("Parameter :: Pack : Failed to pack the data value");
                            return data;
                        }

                        string[] splitter = { "-", "/" };
                        string[] splitString;
                        // Same split as Date, but the text is read in month, day, year order.
                        splitString = _Value.ToString().Split(splitter, StringSplitOptions.None);
                        if (splitString.Length < 3)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to write {0}", Name));
                            return data;
                        }

                        byte month = 0;
                        if (!Byte.TryParse(splitString[0].ToString(), out month))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of the parameter {1}", splitString[1], Name));
                            return data;
                        }
                        // The output layout matches Date (day in byte 0, month in byte 1, year
                        // minus 1900 in byte 2), even though the text lists the month first.
                        data[1] = month;

                        byte day = 0;
                        if (!Byte.TryParse(splitString[1].ToString(), out day))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type for the parameter {1}", splitString[0], Name));
                            return data;
                        }
                        data[0] = day;


                        int year = 0;
                        if (!Int32.TryParse(splitString[2].ToString(), out year))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of parameter {1}", splitString[2], Name));
                            return data;
                        }
                        int devyear = year;
                        devyear -= 1900;
                        byte devYearByte = 0;
                        if (!Byte.TryParse(devyear.ToString(), out devYearByte))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert value from {0} to Byte type of parameter {1}", devyear, Name));
                            return data;
                        }
                        data[2] = devYearByte;
                        break;
                    }

                case "Time":
                    {
                        if (Value == null)
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to pack the time value from the parameter {0}", Name));
                            return data;
                        }

                        DateTime timeVal;

                        // DateTime.TryParse follows the current culture. Only the time of day is
                        // used, and any date part is ignored.
                        if (!DateTime.TryParse(_Value.ToString(), out timeVal))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert the value from {0} to DateTime type for the parameter {1}", _Value, Name));
                            return data;
                        }
                        DateTime time = timeVal;
                        int hour = 0;
                        if (!Int32.TryParse(time.Hour.ToString(), out hour))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert the value from {0} to Byte type for the parameter {1}", time.Hour, Name));
                            return data;
                        }
                        int min = 0;
                        if (!Int32.TryParse(time.Minute.ToString(), out min))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert the value from {0} to Byte type for the parameter {1}", time.Minute, Name));
                            return data;
                        }
                        int sec = 0;
                        if (!Int32.TryParse(time.Second.ToString(), out sec))
                        {
                            Log.Error(string.Format("Parameter :: Pack : Failed to convert the value from {0} to Byte type for the parameter {1}", time.Second, Name));
                            return data;
                        }
                        // Counts the time of day in units of 1/32000 second, so 01:00:00 gives
                        // 3600 × 32000 = 115200000 = 0x06DDD000. After about 18:38 the product
                        // exceeds int range and wraps in the default unchecked context, but its
                        // four low bytes still equal the unsigned count that Unpack's Time case
                        // rebuilds as a uint.
                        int sixteenthOfAra = (hour * 3600) + (min * 60) + sec;
                        sixteenthOfAra *= 32000;

                        // Byte i takes bits 8i to 8i+7 of the count, and the reverse then puts the
                        // most significant byte first; with Length 4, 0x06DDD000 packs as 06 DD D0
                        // 00.
                        for (int i = 0; i < data.Length; i++)
                        {
                            data[i] = (byte)((sixteenthOfAra >> i * 8) & 0xFF);
                        }
                        Array.Reverse(data);


                        break;
                    }

                case "Float":
                    {
                        // IEEE 754 single precision, reversed to big-endian on a little-endian
                        // host, so 1.0 packs as 3F 80 00 00. Convert.ToSingle throws on
                        // non-numeric input.
                        Byte[] floatValue = BitConverter.GetBytes(Convert.ToSingle(Value));
                        Array.Reverse(floatValue);
                        Array.Copy(floatValue, 0, data, 0, Length);
                        break;
                    }
                case "BYTEARRAY":
                    {
                        // A byte array value replaces the buffer outright, with its own length and
                        // not as a copy, so Length is ignored here; any other value type leaves
                        // the zero buffer.
                        if (this.Value is Byte[])
                            data = this.Value as Byte[];

                    }
                    break;
                default:
                    // Types that only Unpack handles (Bits, BitStatus, Ascii, Time24Hr and
                    // BCD12HrTime) land here too, as does a null DataType.
                    throw new NotImplementedException(string.Format("Parameter :: Pack : Data Type not implemented"));
            }
            return data;
        }



        /// <summary>
        /// Builds a byte from the first eight entries of the bit array, with entry 0 as the least
        /// significant bit; entries 0 and 2 set give 0x05. The array must hold at least 8 bits.
        /// </summary>
        private byte GetByte(System.Collections.BitArray bitarray)
        {
            byte b = 0;
            for (int i = 7; i >= 0; i--)
            {
                b = (byte)((b << 1) | ((bitarray[i]) ? 1 : 0));
            }
            return b;
        }
        /// <summary>
        /// Unpack the byte buffer data into the proper user format based on its DataType data structure.
        /// </summary>
        public void Unpack(byte[] dataBuffer)
        {
            try
            {

                // Any exception in this try block, including one raised by this guard, is caught
                // below, logged and not rethrown, so callers learn of a failure only through
                // Value.
                Guard.CollectionNotNullOrEmpty(dataBuffer, "dataBuffer");

                switch (DataType)
                { //Convert the byte buffer to proper user format
                    case "Bit":
                        // Length 1 takes the first byte as the raw bit field. Length 2 joins the
                        // first two bytes big-endian, so 02 04 gives 0x0204, and a buffer shorter
                        // than two bytes falls back to false. For a Length outside 1 to 4, Value
                        // keeps whatever it held, and that value is what gets tested below.
                        if (Length == 1)
                        {
                            _Value = dataBuffer[0];
                        }
                        else if (Length == 2)
                        {
                            if (dataBuffer.Length >= 2)
                            {
                                UInt16 bitMask = 0;
                                bitMask = dataBuffer[0];
                                bitMask <<= 8;
                                bitMask |= dataBuffer[1];
                                _Value = bitMask;
                            }
                            else
                            {
                                _Value = false;
                            }
                        }
                        else if (Length == 3)
                        {
                            if (dataBuffer.Length >= 3)
                            {
                                for (UInt32 i = 1, k = 0; i < Length; i++)
                                {
                                    k <<= 8;
                                    k |= dataBuffer[i];
                                    _Value = k;
                                }
                            }
                        }
                        else if (Length == 4)
                        {
                            if (dataBuffer.Length >= 4)
                            {
                                UInt32 bitMask = 0;
                                for (int i = 1; i < Length; ++i)
                                {
                                    bitMask <<= 8;
                                    bitMask |= dataBuffer[i];
                                    _Value = bitMask;
                                }
                            }
                        }
                        int bitdata = 0;
                        // The false fallback does not parse as a number and ends as false.
                        bool check = Int32.TryParse(_Value.ToString(), out bitdata);
                        if (!check)
                        {
                            _Value = false;
                        }
                        else
                        {
                            // Shift binds tighter than &, so this reads bit BitPosition of the
                            // field; 0x0204 with BitPosition 9 gives 1, and Value becomes true.
                            int bitVal = bitdata >> _BitPosition & 1;
                            if (bitVal == 1)
                            {
                                _Value = true;
                            }
                            else
                            {
                                _Value = false;
                            }
                        }
                        break;
                    case "BitStatus":
                        // Only the first byte is used, and parsing its own text always succeeds,
                        // so Value ends as "Active" or "Inactive"; 0x05 with BitPosition 2 gives
                        // "Active".
                        _Value = dataBuffer[0];
                        byte stat = 0;
                        bool success = Byte.TryParse(_Value.ToString(), out stat);


                        if (!success)
                        {
                            _Value = false;
                        }
                        else
                        {
                            int bitVal = stat >> _BitPosition & 1;
                            if (bitVal == 1)
                            {
                                _Value = "Active";
                            }
                            else
                            {
                                _Value = "Inactive";
                            }
                        }
                        break;
                    case "Bits":
                        {


                            // BitArray numbers bits from the least significant bit of byte 0, then
                            // byte 1, and so on. The loop copies BitLength bits starting at
                            // BitPosition into the low end of an 8-bit result, so byte 0xB4 with
                            // BitPosition 2 and BitLength 3 gives 0b101 = 5. A range past the last
                            // bit of the buffer throws.
                            System.Collections.BitArray src = new System.Collections.BitArray(dataBuffer.ToArray());
                            System.Collections.BitArray dest = new System.Collections.BitArray(8);
                            for (int i = _BitPosition; i - _BitPosition < _BitLength; i++)
                            {
                                dest.Set(i - _BitPosition, src.Get(i));
                            }
                            _Value = GetByte(dest);
                        }
                        break;
                    case "Bool":
                        {
                            // Only exactly 1 reads as true; 0x02 or 0xFF read as false.
                            if (dataBuffer[0] == 1)
                                Value = true;
                            else
                                Value = false;
                        }

                        break;
                    case "Byte":
                        {
                            byte result = dataBuffer[0];
                            // With a mask, the byte is masked, shifted right, then shifted left
                            // and cut to 8 bits; 0xB4 with Bitmask 0x30, ShiftRight 4 and
                            // ShiftLeft 0 gives 0x03. A zero Bitmask keeps the raw byte and
                            // ignores both shifts.
                            if (_Bitmask != 0)
                            {
                                result = (byte)(dataBuffer[0] & _Bitmask);
                                result >>= ShiftRight;
                                result <<= ShiftLeft;
                            }
                            _Value = result;
                        }
                        break;
                    case "Float":
                        {
                            // Copies the first four bytes in reverse into a new array, leaving the
                            // caller's buffer untouched; on a little-endian host 3F 80 00 00 gives
                            // 1.0. Fewer than four bytes throw.
                            Byte[] buffer = new Byte[4];
                            buffer[0] = dataBuffer[3];
                            buffer[1] = dataBuffer[2];
                            buffer[2] = dataBuffer[1];
                            buffer[3] = dataBuffer[0];
                            Value = BitConverter.ToSingle(buffer, 0);
                        }
                        break;
                    case "Int8":
                        {
                            byte tempByte = dataBuffer[0];
                            // Reinterprets the byte as signed, so 0xFE becomes -2.
                            _Value = (SByte)tempByte;
                        }
                        break;
                    case "UInt8":
                        {
                            byte tempByte = dataBuffer[0];
                            _Value = tempByte;
                        }

                        break;
                    case "Int16":
                        {
                            // Reverses the caller's array in place, so the buffer stays altered
                            // after this call. It must be exactly 2 bytes, because a longer buffer
                            // would bring its last bytes to the front.
                            Array.Reverse(dataBuffer);
                            Value = BitConverter.ToInt16(dataBuffer, 0);


                        }
                        break;
                    case "UInt16":
                        {
                            Array.Reverse(dataBuffer);

                            // After the in-place reverse, a buffer longer than two bytes is read
                            // as a big-endian float, and its absolute value is truncated to
                            // ushort: 42 C8 00 00 gives 100. Two bytes are read as a plain
                            // big-endian ushort, so 01 00 gives 256.
                            if (dataBuffer.Length > 2)
                            {
                                Value = (ushort)Math.Abs(Convert.ToSingle(BitConverter.ToSingle(dataBuffer, 0)));
                            }
                            else
                            {
                                Value = BitConverter.ToUInt16(dataBuffer, 0);
                            }
                        }
                        break;
                    case "Int24":
                        {
                            // Takes the first three bytes big-endian with no sign extension, so FF
                            // FF FE gives 16777214, not -2.
                            UInt32 res = 0;
                            for (var index = 0; index < 3; ++index)
                            {
                                res <<= 8;
                                res |= dataBuffer[index];
                            }
                            Value = res;
                        }
                        break;
                    case "Int32":
                        // Also reverses the caller's array in place and needs exactly 4 bytes; 00
                        // 00 01 00 gives 256.
                        Array.Reverse(dataBuffer);
                        Value = BitConverter.ToInt32(dataBuffer, 0);
                        break;

                    case "UInt32":
                        {
                            // Builds the value from the first four bytes without touching the
                            // buffer; 00 01 00 00 gives 65536.
                            UInt32 result = 0;
                            for (int i = 0; i < 4; ++i)
                            {
                                result <<= 8;
                                result |= dataBuffer[i];
                            }
                            Value = result;
                        }
                        break;
                    case "Int64":
                    case "UInt64":
                        {
                            long result = 0;

                            // Joins every byte of the buffer big-endian, whatever its length, so
                            // 0A 0B 0C gives 0x0A0B0C. More than eight bytes push the leading ones
                            // out, and a UInt64 with its top bit set comes out negative.
                            result = dataBuffer[0];

                            for (int len = 1; len < dataBuffer.Length; len++)
                            {
                                result = (result << 8 | dataBuffer[len]);

                            }

                            _Value = result;
                        }
                        break;
                    case "Packed":
                        {
                            var packedBytes = new byte[Length];
                            // Each 3 bytes yield 4 six-bit codes. Length must be a multiple of 3
                            // or the inner loop overruns packedBytes.
                            int charCount = Length * 4 / 3; // 6 bits per original character in packed format

                            var charArray = new Char[charCount];
                            // The buffer must hold at least Length bytes, or this copy throws.
                            Array.Copy(dataBuffer, 0, packedBytes, 0, packedBytes.Length);

                            int i = 0;
                            int k = 0;


                            while (i < packedBytes.Length)
                            {
                                // Three bytes make 24 bits. The extra left shift moves them to the
                                // top of the 32-bit word, so each code can be taken from the six
                                // highest bits.
                                int end = i + 3;

                                uint wideResult = 0;
                                for (; i < end; i++)
                                {
                                    wideResult <<= 8;
                                    wideResult |= packedBytes[i];
                                }
                                wideResult <<= 8;

                                for (int j = 0; j < 4; j++)
                                {
                                    byte innerResult = (byte)((wideResult & 0xFC000000) >> 26);
                                    // Codes with bit 0x20 clear get 0x40 added, so 0x01 becomes
                                    // 'A' and 0x1F becomes '_'; codes 0x20 to 0x3F stay as space
                                    // through '?'. This reverses Pack's six-bit truncation of
                                    // upper-case text.
                                    innerResult = ((innerResult & 0b100000) == 0b100000) ? innerResult : (byte)(innerResult | 0b1000000);
                                    charArray[k] = (char)(innerResult);

                                    wideResult <<= 6;
                                    k++;
                                }
                            }
                            // Passing null to TrimEnd removes trailing white space, which strips
                            // the space padding.
                            Value = new string(charArray).TrimEnd((char[])null);
                        }
                        break;
                    case "String":
                        {
                            char[] charArray = new char[dataBuffer.Length];
                            for (int i = 0; i < dataBuffer.Length; i++)
                            {
                                // Each byte becomes the character with the same code, from 0 to
                                // 255.
                                charArray[i] = (char)dataBuffer[i];
                            }
                            var str = new string(charArray);
                            // Spaces and NUL bytes are trimmed from both ends.
                            Value = str.Trim(new char[] { ' ', '\0' });
                        }
                        break;
                    case "Ascii":
                        {
                            // The text is made of the even-indexed bytes, one char each.
                            string text = string.Empty;
                            for (var i = 0; i < dataBuffer.Length; i += 2)
                            {
                                char c = (char)dataBuffer[i];
                                text += c;
                            }
                            Value = text;
                        }
                        break;
                    case "Time":
                        {
                            DateTime cDate = DateTime.Now;
                            uint timeValue = 0;
                            // Joins the bytes big-endian into a count of 1/32000-second units, the
                            // inverse of Pack's Time case; 06 DD D0 00 gives 3600 seconds and
                            // "01:00:00". Today's date serves only as a base for formatting, so
                            // counts over 24 hours roll into the next day and only the time shows.
                            for (int i = 0; i < dataBuffer.Length; i++)
                            {
                                timeValue <<= 8;
                                timeValue |= dataBuffer[i];
                            }
                            double timeVal = Convert.ToDouble(timeValue);
                            timeVal /= 32000;
                            DateTime cur = new DateTime(cDate.Year, cDate.Month, cDate.Day);
                            DateTime t = cur.AddSeconds(timeVal);
                            Value = t.ToString("HH:mm:ss");
                            break;
                        }
                    case "Time24Hr":
                        {
                            // Fewer than four bytes leave Value unchanged.
                            if (dataBuffer.Length < 4)
                            {
                                break;
                            }
                            var hourBytes = new byte[2];
                            Array.Copy(dataBuffer, 0, hourBytes, 0, 2);
                            // BitConverter reads the two hour bytes in host order, so on a
                            // little-endian host 0D 00 is hour 13. Bytes 2 and 3 are minutes and
                            // seconds, so 0D 00 1E 05 gives "13:30:05".
                            int newresult = BitConverter.ToUInt16(hourBytes,0);
                           string result = newresult.ToString().PadLeft(2,'0') + ":" + Convert.ToInt16(dataBuffer[2].ToString()).ToString().PadLeft(2,'0') + ":" + Convert.ToInt16(dataBuffer[3].ToString()).ToString().PadLeft(2, '0');
                           Value = result;
                            break;
                        }
                    case "Date":
                        {

                            var devDateTimeFmt = new DeviceDateTimeFormatter();

                            // Each byte passes through DeviceDateTimeFormatter before the DateTime
                            // is built. An impossible date makes the DateTime constructor throw,
                            // which the catch logs, leaving Value as it was.
                            int day = devDateTimeFmt.DayFormatter(dataBuffer[0]);
                            int month = devDateTimeFmt.MonthFormatter(dataBuffer[1]);
                            int year = devDateTimeFmt.YearFormatter(dataBuffer[2]);

                            DateTime t = new DateTime(year, month, day);

                            // This dd-MM-yyyy form is one that Pack's Date case can split back
                            // into day, month and year.
                            Value = t.ToString("dd-MM-yyyy");
                            break;
                        }
                    case "BCDDate":
                        {

                            var devDateTimeFmt = new DeviceDateTimeFormatter();

                            int day = devDateTimeFmt.DayFormatter(dataBuffer[0]);
                            int month = devDateTimeFmt.MonthFormatter(dataBuffer[1]);
                            int year = devDateTimeFmt.YearFormatter(dataBuffer[2]);

                            DateTime t = new DateTime(year, month, day);

                            // Reads the same bytes as Date, and only the output order differs:
                            // month first, matching how Pack's BCDDate case reads its text.
                            Value = t.ToString("MM/dd/yyyy");
                            break;
                        }

                    case "BCD12HrTime":
                        {
                            // Uses the same 1/32000-second decoding as the Time case, but shows
                            // the result on a 12-hour clock with the culture's AM/PM designator.
                            DateTime cDate = DateTime.Now;
                            uint timeValue = 0;
                            for (int i = 0; i < dataBuffer.Length; i++)
                            {
                                timeValue <<= 8;
                                timeValue |= dataBuffer[i];
                            }
                            double timeVal = Convert.ToDouble(timeValue);
                            timeVal /= 32000;
                            DateTime cur = new DateTime(cDate.Year, cDate.Month, cDate.Day);
                            DateTime t = cur.AddSeconds(timeVal);
                            Value = t.ToString("hh:mm:ss tt");
                            break;
                        }
                    case "BYTEARRAY":
                        {
                            // The caller's array itself is stored, not a copy, so later changes to
                            // it show through Value.
                            if (dataBuffer == null || dataBuffer.Length == 0)
                                this.Value = null;
                            else
                                this.Value = dataBuffer;
                            break;
                        }
                    default:
                        {
                            // This throw only reaches the catch below, so an unknown type is
                            // logged and Value is left unchanged.
                            throw new Exception("Case not found Invalid or uncompleted data type " + this.DataType.ToString());
                        }
                }
            }
            catch (Exception ex)
            {
                // The log entry names the thread and the assembly, type and method; nothing is
                // rethrown.
                Log.ErrorException(
                   Thread.CurrentThread.ManagedThreadId,
                   Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                   "Exception captured while unpacking the HART data frame",
                   ex);
            }
        }



        /// <summary>
        /// Takes a value the channel has already read as an object (an FF simple variable, or one
        /// element of a record). A byte buffer unpacks as Unpack(byte[]) does; any other value is
        /// kept as it came.
        /// </summary>
        public void Unpack(object dataValue, string commandIndex = "")
        {
            byte[] dataBuffer = dataValue as byte[];
            if (dataBuffer != null)
            {
                Unpack(dataBuffer);
                return;
            }
            // A null dataValue also lands here and sets Value to null; values other than byte
            // arrays are stored with no conversion to DataType.
            _Value = dataValue;
        }

        #endregion

    }
}
