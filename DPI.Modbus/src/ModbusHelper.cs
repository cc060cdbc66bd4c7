using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Byte, ASCII and checksum helpers of the Modbus channels, builders and parser.
    /// </summary>
    public static class ModbusHelper
    {
        /// <summary>
        /// CRC-16 of Modbus RTU (polynomial 0xA001 reflected, start value 0xFFFF) over count bytes
        /// from index. The two bytes of the result are swapped, so that writing the high byte first
        /// and reading the received CRC big-endian (ConvertRtuToInt) put the low CRC byte first on
        /// the wire, as Modbus RTU sends it.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">Start offset.</param>
        /// <param name="count">Number of bytes.</param>
        /// <returns>The CRC with its bytes swapped.</returns>
        public static int ModbusComputeRTUCRC(
            byte[] buffer,
            int index,
            int count)
        {
            int crc = 0xFFFF;
            // A count of 0 returns 0xFFFF, which is unchanged by the swap. The range is not
            // checked, so reading past the buffer throws IndexOutOfRangeException.
            for (int i = index; i < index + count; i++)
            {
                // Only the low byte changes here; crc never leaves 16 bits, as it only shifts
                // right and 0xA001 fits.
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (crc >> 1) ^ 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            // For 01 03 00 00 00 0A the register ends at 0xCDC5 and 0xC5CD is returned, which goes
            // out as C5 CD.
            return ((crc & 0xFF) << 8) | ((crc >> 8) & 0xFF);
        }

        /// <summary>
        /// LRC of Modbus ASCII over count hexadecimal characters from index: the two's complement
        /// of the sum of the bytes the character pairs encode.
        /// </summary>
        /// <param name="buffer">The ASCII buffer.</param>
        /// <param name="index">Start offset.</param>
        /// <param name="count">Number of characters.</param>
        /// <returns>The LRC byte.</returns>
        public static int ModbusComputeASCIILRC(
            byte[] buffer,
            int index,
            int count)
        {
            int sum = 0;
            // Steps over character pairs; an odd count drops the last character.
            for (int i = 0; i + 1 < count; i += 2)
            {
                sum += ConvertASCIIToByte(buffer, index + i, 2);
            }
            // The sum is masked only at the end, as carries never change the low byte. For 01 03
            // 00 00 00 0A the sum is 0x0E and the LRC is 0xF2.
            return (-sum) & 0xFF;
        }

        /// <summary>
        /// Hex character to hex byte
        /// </summary>
        /// <param name="c">A hexadecimal charactere </param>
        /// <returns>Byte(decimal equivalent) value of the hexadecimal character</returns>
        /// <remarks>hexadecimal character between 0-F</remarks>
        public static byte HexCharToHex(
            char c)
        {
            // Throws FormatException for a character that is not a hex digit.
            return Convert.ToByte(Convert.ToString(c), /*toBase*/16);
        }

        /// <summary>
        /// Converts an ASCII buffer to raw bytes buffer
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public static byte ConvertASCIIToByte(
            byte[] buffer,
            int index,
            int count)
        {
            byte res;

            res = 0;

            for (int i = 0; i < count; ++i)
            {
                // Each character adds one nibble: "1F" gives 0x1F. With more than two characters
                // only the low 8 bits remain.
                res <<= 4;
                // Accepts lowercase digits too; a non-hex character throws FormatException.
                res |= HexCharToHex((char)buffer[index + i]);
            }

            return res;
        }

        /// <summary>
        /// Converts an ascii encoded buffer into integer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int ConvertASCIIToInt(
            byte[] buffer,
            int index,
            int count)
        {
            int value;
            value = 0;
            // Reads pairs of characters big-endian: "01F4" gives 500. An odd trailing character is
            // ignored.
            for (int i = 0; i < count / 2; ++i)
            {
                value <<= 8;
                value |= ConvertASCIIToByte(buffer, index + (i * 2), 2);
            }
            return value;
        }

        private static byte GetHex(
            byte code)
        {
            // Accepts '0'-'9', 'A'-'F' and 'a'-'f'; anything else throws.
            if ((code >= 48) && (code <= 57))
                return (byte)(code - 48);

            if ((code >= 65) && (code <= 70))
                return (byte)(code - 65 + 10);

            if ((code >= 97) && (code <= 102))
                return (byte)(code - 97 + 10);

            // This throws a plain Exception, not the FormatException of HexCharToHex, so a handler
            // for FormatException does not catch it.
            throw new Exception("Invalid char");
        }

        /// <summary>
        /// Converts an ascii encoded string to byte array
        /// </summary>
        /// <param name="buffer">buffer to convert</param>
        /// <param name="index">start index</param>
        /// <param name="count">no of elements is the buffer</param>
        /// <returns>bytes</returns>
        public static byte[] ConvertAsciiToRtu(
            byte[] buffer,
            int index,
            int count)
        {
            MemoryStream ms;

            ms = new MemoryStream();

            // Two characters make one byte, so count must be even or the second read runs past the
            // range.
            for (int i = 0; i < count; i += 2)
            {
                byte code;

                // The first character is the high nibble: "3C" gives 0x3C.
                code = (byte)(GetHex(buffer[index + i]) << 4);
                code |= GetHex(buffer[index + i + 1]);

                ms.WriteByte(code);
            }

            // A count of 0 gives an empty array.
            return ms.ToArray();
        }

        /// <summary>
        /// Converts actual double bytes into ascii encoded byte data
        /// </summary>
        /// <param name="buffer">buffer to convert</param>
        /// <param name="index">start index</param>
        /// <param name="count">no of elements is the buffer</param>
        /// <returns>bytes</returns>
        public static byte[] ConvertRtuToAscii(
            byte[] buffer,
            int index,
            int count)
        {
            MemoryStream ms;

            ms = new MemoryStream();

            for (int i = 0; i < count; i++)
            {
                byte code;

                // Every input byte yields two characters, so the result has 2 * count bytes.
                code = (byte)(buffer[index + i] >> 4);
                // 0x37 + 10 = 'A', so output digits are uppercase: 0x3C becomes "3C".
                code = (byte)((code > 9) ? 0x37 + code : 0x30 + code);
                ms.WriteByte(code);

                code = (byte)(buffer[index + i] & 0xF);
                code = (byte)((code > 9) ? 0x37 + code : 0x30 + code);
                ms.WriteByte(code);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Function to convert Response value to Integer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int ConvertRtuToInt(
            byte[] buffer,
            int index,
            int count)
        {
            #region "Check for argument(s)"
            // Throws before reading when the range does not fit inside the buffer.
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length == 0)
                throw new ArgumentException("buffer should not empty", "buffer");
            // index must lie inside the buffer even when count is 0, so an empty read at the end
            // still throws.
            if ((index < 0) || (index >= buffer.Length))
                throw new ArgumentOutOfRangeException("index out of range", "index");
            if ((count < 0) || (count > buffer.Length))
                throw new ArgumentOutOfRangeException("insufficient count", "count");
            if ((index + count) > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient memory", "buffer");
            #endregion

            int value;
            value = 0;
            for (int i = 0; i < count; ++i)
            {
                // Big-endian: {0x01, 0xF4} gives 500. More than four bytes shift the leading ones
                // out.
                value <<= 8;
                value |= (0xFF & buffer[index + i]);
            }
            // Four bytes with the top bit set give a negative int: FF FF FF FF gives -1. A count
            // of 0 gives 0.
            return value;
        }
        /// <summary>
        /// Function to convert Numeric byte data to Integer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int ConvertByteDataToInt(
        byte[] buffer,
        int index,
        int count)
        {
            #region "Check for argument(s)"
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length == 0)
                throw new ArgumentException("buffer should not empty", "buffer");
            if ((index < 0) || (index >= buffer.Length))
                throw new ArgumentOutOfRangeException("index out of range", "index");
            if ((count < 0) || (count > buffer.Length))
                throw new ArgumentOutOfRangeException("insufficient count", "count");
            if ((index + count) > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient memory", "buffer");
            #endregion

            byte loop = 0;
            byte byte0 = 0;
            byte byte1 = 0;
            byte byte2 = 0;
            byte byte3 = 0;
            int lowWord = 0;
            int highWord = 0;
            int shiftedHighWord = 0;
            int finalValue = 0;

            // count must be at most 4, because a fifth byte overruns bytebuffer and throws
            // IndexOutOfRangeException. Shorter counts leave the missing bytes at 0.
            byte[] bytebuffer = new byte[4];
            while (loop < count)
            {
                bytebuffer[loop] = buffer[index + loop];
                loop = (byte)(loop + 1);
            }

            // lowWord takes byte1:byte0, highWord takes byte2:byte3 shifted by 8. For example,
            // {0x34, 0x12, 0x00, 0x00} gives 0x1234.
            byte0 = bytebuffer[0];
            byte1 = bytebuffer[1];
            lowWord = byte1 << 8 | byte0;

            byte2 = bytebuffer[2];
            byte3 = bytebuffer[3];
            highWord = byte2 << 8 | byte3;

            shiftedHighWord = highWord << 8;
            finalValue = shiftedHighWord | lowWord;

            return finalValue;
        }
    }
}
