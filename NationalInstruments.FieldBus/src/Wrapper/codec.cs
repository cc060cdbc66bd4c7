using System;
using System.Text;

namespace NationalInstruments.FieldBus.Wrapper
{
    /// <summary>
    /// Encodes and decodes the Fieldbus Foundation simple types in their wire form (big-endian,
    /// FMS encoding). The decoded objects are those the elements store: bool, short (Integer8),
    /// Int16, Int32, byte (Unsigned8), int (Unsigned16), long (Unsigned32), float, string,
    /// byte[] (octet and bit strings), FF_Date_t, FF_TimeOfDay_t (time of day and time
    /// difference) and FF_Time_t. Both return an ErrorCode value as int.
    /// </summary>
    internal sealed class codec
    {
        private const int E_OK = 0;
        private const int E_BAD_ARGUMENT = -5;

        private const int FF_BOOLEAN = 1;
        private const int FF_INTEGER8 = 2;
        private const int FF_INTEGER16 = 3;
        private const int FF_INTEGER32 = 4;
        private const int FF_UNSIGNED8 = 5;
        private const int FF_UNSIGNED16 = 6;
        private const int FF_UNSIGNED32 = 7;
        private const int FF_FLOAT = 8;
        private const int FF_VISIBLE_STRING = 9;
        private const int FF_OCTET_STRING = 10;
        private const int FF_DATE = 11;
        private const int FF_TIMEOFDAY = 12;
        private const int FF_TIME_DIFF = 13;
        private const int FF_BIT_STRING = 14;
        private const int FF_TIME_VALUE = 21;

        private codec()
        {
        }

        /// <summary>
        /// Decodes the first size bytes of data as a value of the given FF type.
        /// </summary>
        public static int decodeSimpleVar(byte[] data, out object value, int type, int size)
        {
            value = null;
            // A negative size or a buffer shorter than size fails here for every type, so later
            // reads within size stay inside data.
            if (data == null || size < 0 || data.Length < size)
                return E_BAD_ARGUMENT;

            switch (type)
            {
                // Each fixed-width case needs at least its width; bytes past it are ignored.
                case FF_BOOLEAN:
                    if (size < 1) return E_BAD_ARGUMENT;
                    value = data[0] != 0;
                    return E_OK;
                case FF_INTEGER8:
                    if (size < 1) return E_BAD_ARGUMENT;
                    // Reinterpreted as signed, then widened: 0xFF gives -1.
                    value = (short)(sbyte)data[0];
                    return E_OK;
                case FF_INTEGER16:
                    if (size < 2) return E_BAD_ARGUMENT;
                    // Big-endian, then reinterpreted as signed: FF FE gives 65534, then -2.
                    value = (Int16)ReadUnsigned(data, 2);
                    return E_OK;
                case FF_INTEGER32:
                    if (size < 4) return E_BAD_ARGUMENT;
                    value = (Int32)ReadUnsigned(data, 4);
                    return E_OK;
                case FF_UNSIGNED8:
                    if (size < 1) return E_BAD_ARGUMENT;
                    value = data[0];
                    return E_OK;
                case FF_UNSIGNED16:
                    if (size < 2) return E_BAD_ARGUMENT;
                    // Held in an int so the full 0 to 65535 range stays positive.
                    value = (int)ReadUnsigned(data, 2);
                    return E_OK;
                case FF_UNSIGNED32:
                    if (size < 4) return E_BAD_ARGUMENT;
                    // Held in a long, so FF FF FF FF gives 4294967295, not -1.
                    value = (long)ReadUnsigned(data, 4);
                    return E_OK;
                case FF_FLOAT:
                    if (size < 4) return E_BAD_ARGUMENT;
                    // The big-endian bits are rebuilt as a uint and reinterpreted; 3F 80 00 00
                    // gives 1.0f.
                    value = BitConverter.ToSingle(BitConverter.GetBytes((uint)ReadUnsigned(data, 4)), 0);
                    return E_OK;
                case FF_VISIBLE_STRING:
                    // Padding spaces are kept; bytes above 0x7F decode as '?'.
                    value = Encoding.ASCII.GetString(data, 0, size);
                    return E_OK;
                case FF_OCTET_STRING:
                case FF_BIT_STRING:
                    byte[] octets = new byte[size];
                    Array.Copy(data, 0, octets, 0, size);
                    value = octets;
                    return E_OK;
                case FF_DATE:
                    if (size < 7) return E_BAD_ARGUMENT;
                    FF_Date_t date = new FF_Date_t();
                    date.msec = (Int32)ReadUnsigned(data, 2);
                    date.min = (byte)(data[2] & 0x3F);
                    date.summerTime = (data[3] & 0x80) != 0;
                    date.hour = (byte)(data[3] & 0x1F);
                    // The top 3 bits are the day of week and the low 5 the day of month: 0x2F
                    // gives 1 and 15.
                    date.dayOfWeek = (Day_t)(data[4] >> 5);
                    date.dayOfMonth = (byte)(data[4] & 0x1F);
                    date.month = (byte)(data[5] & 0x3F);
                    date.year = (byte)(data[6] & 0x7F);
                    value = date;
                    return E_OK;
                case FF_TIMEOFDAY:
                case FF_TIME_DIFF:
                    if (size < 6) return E_BAD_ARGUMENT;
                    FF_TimeOfDay_t time = new FF_TimeOfDay_t();
                    // The top 4 bits are dropped, leaving 28 bits of milliseconds; the day count
                    // is bytes 4 and 5, big-endian.
                    time.msec = (long)(ReadUnsigned(data, 4) & 0x0FFFFFFF);
                    time.day = (Int32)((data[4] << 8) | data[5]);
                    value = time;
                    return E_OK;
                case FF_TIME_VALUE:
                    if (size < 8) return E_BAD_ARGUMENT;
                    FF_Time_t timeValue = new FF_Time_t();
                    timeValue.upper = (long)ReadUnsigned(data, 4);
                    // ReadUnsigned always starts at index 0, so bytes 4 to 7 are copied out first.
                    byte[] lower = new byte[4];
                    Array.Copy(data, 4, lower, 0, 4);
                    timeValue.lower = (long)ReadUnsigned(lower, 4);
                    value = timeValue;
                    return E_OK;
                default:
                    return E_BAD_ARGUMENT;
            }
        }

        /// <summary>
        /// Encodes value as size bytes of the given FF type. Strings are padded with spaces and
        /// octet strings with zeros to size.
        /// </summary>
        public static int encodeSimpleVar(out byte[] data, object value, int type, int size)
        {
            // A negative size gives an empty buffer; for fixed-width types a buffer shorter than
            // the width makes the write throw, which the catch turns into E_BAD_ARGUMENT.
            data = new byte[size < 0 ? 0 : size];
            // Any conversion failure (wrong type, overflow, null) returns E_BAD_ARGUMENT, and data
            // may then be partly written.
            try
            {
                switch (type)
                {
                    case FF_BOOLEAN:
                        // True is written as 0xFF; decoding accepts any nonzero byte.
                        data[0] = Convert.ToBoolean(value) ? (byte)0xFF : (byte)0x00;
                        return E_OK;
                    case FF_INTEGER8:
                        // Convert.ToSByte throws outside -128 to 127, so out-of-range values fail
                        // instead of wrapping.
                        data[0] = (byte)Convert.ToSByte(value);
                        return E_OK;
                    case FF_INTEGER16:
                        // The ushort cast keeps the two's-complement bits: -2 is written FF FE.
                        WriteUnsigned(data, (ushort)Convert.ToInt16(value), 2);
                        return E_OK;
                    case FF_INTEGER32:
                        WriteUnsigned(data, (uint)Convert.ToInt32(value), 4);
                        return E_OK;
                    case FF_UNSIGNED8:
                        data[0] = Convert.ToByte(value);
                        return E_OK;
                    case FF_UNSIGNED16:
                        // When size exceeds the type's width, the trailing bytes stay zero.
                        WriteUnsigned(data, Convert.ToUInt16(value), 2);
                        return E_OK;
                    case FF_UNSIGNED32:
                        WriteUnsigned(data, Convert.ToUInt32(value), 4);
                        return E_OK;
                    case FF_FLOAT:
                        WriteUnsigned(data, BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0), 4);
                        return E_OK;
                    case FF_VISIBLE_STRING:
                        // A non-string value is written as all spaces; each char keeps only its
                        // low 8 bits, and text past size is cut off.
                        string text = value as string ?? "";
                        for (int i = 0; i < data.Length; i++)
                            data[i] = i < text.Length ? (byte)text[i] : (byte)' ';
                        return E_OK;
                    case FF_OCTET_STRING:
                    case FF_BIT_STRING:
                        byte[] octets = value as byte[];
                        if (octets == null) return E_BAD_ARGUMENT;
                        // A shorter array leaves zeros at the end; a longer one is cut to size.
                        Array.Copy(octets, 0, data, 0, Math.Min(octets.Length, data.Length));
                        return E_OK;
                    case FF_DATE:
                        FF_Date_t date = (FF_Date_t)value;
                        WriteUnsigned(data, (uint)date.msec, 2);
                        data[2] = (byte)(date.min & 0x3F);
                        data[3] = (byte)((date.hour & 0x1F) | (date.summerTime ? 0x80 : 0));
                        // Each field is masked to its bit width, so out-of-range values wrap
                        // silently: hour 33 is written as 1.
                        data[4] = (byte)((((byte)date.dayOfWeek & 0x07) << 5) | (date.dayOfMonth & 0x1F));
                        data[5] = (byte)(date.month & 0x3F);
                        data[6] = (byte)(date.year & 0x7F);
                        return E_OK;
                    case FF_TIMEOFDAY:
                    case FF_TIME_DIFF:
                        FF_TimeOfDay_t time = (FF_TimeOfDay_t)value;
                        // msec keeps its low 28 bits and day its low 16.
                        WriteUnsigned(data, (uint)(time.msec & 0x0FFFFFFF), 4);
                        data[4] = (byte)(time.day >> 8);
                        data[5] = (byte)time.day;
                        return E_OK;
                    case FF_TIME_VALUE:
                        FF_Time_t timeValue = (FF_Time_t)value;
                        WriteUnsigned(data, (uint)timeValue.upper, 4);
                        byte[] lower = new byte[4];
                        WriteUnsigned(lower, (uint)timeValue.lower, 4);
                        Array.Copy(lower, 0, data, 4, 4);
                        return E_OK;
                    default:
                        return E_BAD_ARGUMENT;
                }
            }
            catch (Exception)
            {
                return E_BAD_ARGUMENT;
            }
        }

        private static uint ReadUnsigned(byte[] data, int count)
        {
            // Big-endian from index 0: bytes 12 34 with count 2 give 0x1234; a count above 4
            // shifts the first bytes out.
            uint result = 0;
            for (int i = 0; i < count; i++)
                result = (result << 8) | data[i];
            return result;
        }

        private static void WriteUnsigned(byte[] data, uint value, int count)
        {
            // Fills count bytes from index 0, lowest byte last: 0x1234 with count 2 gives 12 34;
            // higher bits are dropped.
            for (int i = count - 1; i >= 0; i--)
            {
                data[i] = (byte)value;
                value >>= 8;
            }
        }
    }
}
