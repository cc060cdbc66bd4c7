using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Definition of Class with small functions definitions to help in Functions
    /// </summary>
    public class XTERS232Helper
    {
        /// <summary>
        /// Simple 8-bit computation of the packet.
        /// </summary>
        /// <param name="message">array of bytes</param>
        /// <param name="index">start offset index </param>
        /// <param name="count">size in bytes</param>
        /// <returns>CRC byte</returns>
        public static byte XTERS232ComputeCRC(
            byte[] message,
            int index,
            int count)
        {
            // Sums count bytes from index and keeps the low 8 bits, e.g. 0x02 + 0x00 + 0x52 = 0x54.
            int crcAccum = 0;

            // A range past the end of message throws IndexOutOfRangeException. A count of 0
            // returns 0.
            for (int i = 0; i < count; i++)
            {
                crcAccum += (int)message[index + i];
            }
            return (byte)(crcAccum & 0xFF);
        }
        /// <summary>
        /// Verifies the CRC of the received message.
        /// </summary>
        /// <param name="Buffer"></param>
        /// <returns>true only if CRC is verified and is correct</returns>
        public static bool VerifyCRC(byte[] Buffer)
        {
            byte ExpectedCRC;
            byte ReceivedCRC;

            // Anything shorter than the four header bytes cannot carry a length byte, so it fails.
            if (Buffer == null || Buffer.Length < 4)
            {
                return false;
            }

            //calculate CRC value on total frame   
            ExpectedCRC = XTERS232ComputeCRC(Buffer, 0, Buffer.Length - 2);
            //Frame size no CRC       
            int TotFrameSize = 4 + Buffer[3];
            // Byte 3 is the data length, so the checksum byte sits at 4 + length. For example,
            // length 2 puts it at index 6; the frame must be longer than that.
            if (TotFrameSize >= Buffer.Length)
            {
                return false;
            }
            //get CRC value      
            ReceivedCRC = Buffer[TotFrameSize];
            //compare calculated and received
            if (ExpectedCRC == ReceivedCRC)
            {
                return true;
            }
            else
            {
                return false;
            }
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

            // Non-hex characters throw FormatException through HexCharToHex. A count of 0 returns
            // 0.
            for (int i = 0; i < count; ++i)
            {
                // Each character adds one nibble: "1F" gives 0x1F. With more than two characters
                // only the low 8 bits remain.
                res <<= 4;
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
                // With eight characters the first pair lands in the sign bit: "FFFFFFFF" gives -1.
                // More than eight characters shift the leading bytes out.
                value <<= 8;
                value |= ConvertASCIIToByte(buffer, index + (i * 2), 2);
            }
            return value;
        }

        /// <summary>
        /// Like HexCharToHex, but a bad character throws a plain Exception rather than
        /// FormatException.
        /// </summary>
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

            // "3c" and "3C" both give 0x3C. A count of 0 returns an empty array.
            ms = new MemoryStream();

            // Two characters make one byte, so count must be even or the second read runs past the
            // range.
            for (int i = 0; i < count; i += 2)
            {
                byte code;

                code = (byte)(GetHex(buffer[index + i]) << 4);
                code |= GetHex(buffer[index + i + 1]);

                ms.WriteByte(code);
            }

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

            // The output is always twice count bytes. For example, {0x01, 0xF4} gives "01F4",
            // which ConvertAsciiToRtu turns back into the same bytes.
            for (int i = 0; i < count; i++)
            {
                byte code;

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
            if ((index < 0) || (index >= buffer.Length))
                throw new ArgumentOutOfRangeException("index out of range", "index");
            // A count of 0 passes these checks and returns 0, but index must still point inside a
            // non-empty buffer.
            if ((count < 0) || (count > buffer.Length))
                throw new ArgumentOutOfRangeException("insufficient count", "count");
            if ((index + count) > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient memory", "buffer");
            #endregion

            int value;
            value = 0;
            // Four bytes starting at 0x80 or above give a negative value: {0xFF, 0xFF, 0xFF, 0xFF}
            // gives -1.
            for (int i = 0; i < count; ++i)
            {
                // Big-endian: {0x01, 0xF4} gives 500. More than four bytes shift the leading ones
                // out.
                value <<= 8;
                value |= (0xFF & buffer[index + i]);
            }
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
            // These are the same argument checks as in ConvertRtuToInt.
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

            // A count above 4 overruns this copy and throws IndexOutOfRangeException. Fewer bytes
            // leave the upper bytes 0.
            byte[] bytebuffer = new byte[4];
            while (loop < count)
            {
                bytebuffer[loop] = buffer[index + loop];
                loop = (byte)(loop + 1);
            }

            // lowWord takes byte1:byte0, highWord takes byte3:byte2 shifted by 16. For example,
            // {0x34, 0x12, 0x00, 0x00} gives 0x1234.
            byte0 = (byte)bytebuffer[0];
            byte1 = (byte)bytebuffer[1];
            lowWord = (int)(byte1 << 8 | byte0);

            byte2 = (byte)bytebuffer[2];
            byte3 = (byte)bytebuffer[3];
            highWord = (int)(byte3 << 8 | byte2);

            // The byte order is little-endian, the reverse of ConvertRtuToInt. A byte3 of 0x80 or
            // above makes the result negative: {0, 0, 0, 0x80} gives int.MinValue.
            shiftedHighWord = (int)(highWord << 16);
            finalValue = (int)(shiftedHighWord | lowWord);

            return finalValue;
        }
    }
}
