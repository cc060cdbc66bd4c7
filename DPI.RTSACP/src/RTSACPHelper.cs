/*
 * Provides checksum and byte helpers for RTSACP frames. VerifyCRC and
 * ComputeSTM32ChecksumFullFrame both checksum everything except a buffer's last four bytes through
 * ComputeSTM32Checksum, which treats the data as 32-bit words and processes them most significant
 * bit first. ConvertRtuToInt reads a big-endian integer from a byte range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SOLRELIO.RTSACP
{
	public class RTSACPHelper
	{
        /// <summary>
        /// Each word is XORed into crc and then shifted 32 times, XORing the polynomial whenever
        /// the top bit is set; no final XOR is applied. A null or empty input returns the initial
        /// value, which is FF FF FF FF by default.
        /// </summary>
        public static byte[] ComputeSTM32Checksum(byte[] inputData, uint initial = 0xFFFFFFFF, uint polynomial = 0x04C11DB7)
        {
            uint crc = initial;

            if (inputData != null && inputData.Length > 0)
            {
                // Groups bytes by index / 4, so indexes 0 to 3 form word 0 and indexes 4 to 7 form
                // word 1.
                byte[][] dividedData = inputData
                .Select((value, index) => new { PairNum = Math.Floor(index / (double)4), value })
                    .GroupBy(pair => pair.PairNum)
                    .Select(grp => grp.Select(g => g.value).ToArray())
                    .ToArray();

                List<uint> words = new List<uint>();
                foreach (byte[] value in dividedData)
                {
                    byte[] pValue = value;
                    // A short last group is zero-padded; for 5 input bytes, the second word is
                    // [b4, 0, 0, 0].
                    if (value.Length != 4)
                    {
                        pValue = new byte[4];
                        Array.Copy(value, pValue, value.Length);
                    }

                    // Reversing on big-endian hosts makes each word read little-endian on every
                    // host.
                    if (!System.BitConverter.IsLittleEndian) Array.Reverse(pValue);

                    words.Add(BitConverter.ToUInt32( pValue, 0));
                }

                foreach (uint value in words)
                {
                    crc ^= value;

                    for (uint b = 0; b < 32; ++b)
                    {
                        if ((crc & 0x80000000) != 0)
                        {
                            crc = (crc << 1) ^ polynomial;
                        }
                        else
                        {
                            crc <<= 1;
                        }
                    }
                }
            }

            // On a little-endian host this yields the CRC most significant byte first; for
            // example, 0x11223344 becomes 11 22 33 44.
            byte[] bytes = BitConverter.GetBytes(crc).Reverse().ToArray();

            return bytes;
        }

        public static bool VerifyCRC(byte[] Buffer)
        {
            bool bRetVal = false;

            // Buffers of four bytes or fewer return false.
            if ((Buffer != null) && (Buffer.Length > 4))
            {
                byte[] bCRCDataPacket = Buffer.Skip((Buffer.Length - 4)).Take(4).ToArray();
                byte[] bComputedCRC = ComputeSTM32Checksum(Buffer.Take((Buffer.Length - 4)).ToArray(), 0xFFFFFFFF, 0x04C11DB7);

                // For frames whose first byte is 0xA5, the trailing checksum is compared in the
                // opposite byte order.
                if (Buffer[0] == 0xA5)
                { Array.Reverse(bComputedCRC); }

                bRetVal = bComputedCRC.SequenceEqual(bCRCDataPacket);
            }

            return bRetVal;
        }

        /// <summary>
        /// Reads the reversed bytes back with ToUInt32, so on a little-endian host a CRC of
        /// 0x11223344 returns 0x44332211. Inputs that are null or four bytes or shorter return
        /// initial unchanged.
        /// </summary>
        public static uint ComputeSTM32ChecksumFullFrame(byte[] inputData, uint initial = 0xFFFFFFFF, uint polynomial = 0x04C11DB7)
        {
            uint crc = initial;

			if (inputData != null && inputData.Length > 0)
			{
				if ((inputData != null) && (inputData.Length > 4))
				{
					byte[] bComputedCRC = ComputeSTM32Checksum(inputData.Take((inputData.Length - 4)).ToArray(), 0xFFFFFFFF, 0x04C11DB7);
					crc = (uint)BitConverter.ToUInt32(bComputedCRC, 0);
					
				}
			}
			return crc;
        }
		/// <summary>
		/// Throws on a null or empty buffer or a range outside it. For example, bytes {0x01, 0x02}
		/// with count 2 give 0x0102 = 258, and count 0 gives 0.
		/// </summary>
		public static int ConvertRtuToInt(byte[] buffer, int index, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (buffer.Length == 0)
				throw new ArgumentException("buffer should not empty", "buffer");

			if ((index < 0) || (buffer.Length <= index))
				throw new ArgumentOutOfRangeException("index out of range", "index");
			if ((0 > count) || (buffer.Length < count))
				throw new ArgumentOutOfRangeException("insufficient count", "count");
			if ((index + count) > buffer.Length)
				throw new ArgumentOutOfRangeException("insufficient memory", "buffer");

			int nRetVal = 0;
			for (int n = 0; n < count; ++n) { nRetVal = nRetVal << 8 | buffer[index + n] & 0xFF; }
			return nRetVal;
		}
	}
}
