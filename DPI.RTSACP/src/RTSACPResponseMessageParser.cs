/*
 * Decodes response buffers into RTSACPFrame objects. Normal responses carry an address byte, a
 * function byte and either an error code or a big-endian 16-bit header whose low nine bits count
 * registers and whose top bit flags encryption. Firmware responses carry a big-endian length after
 * the address, with the function code in byte 3. ParseMessageData extracts payload bytes, and
 * GetFWDataLength keeps firmware reads within the buffer. Reading past the end gives 0xFF for
 * single bytes and leaves the remaining array bytes at zero.
 */
using System;
using System.IO;
using System.Linq;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
	public class RTSACPResponseMessageParser : IRTSACPMessageParser
	{
        public RTSACPFrame ParseMessageFrame(byte[] messageBuffer)
        {
            Guard.ArgumentNotNull(messageBuffer, "buffer");
            RTSACPFrame rtsAcpFrame = new RTSACPFrame();

            MemoryStream MemStrm = new MemoryStream(messageBuffer);
            // MemoryStream.ReadByte returns -1 at the end of the stream, which becomes 0xFF after
            // the cast.
            rtsAcpFrame.SlaveAddress = (byte)MemStrm.ReadByte();
            rtsAcpFrame.Function = (byte)MemStrm.ReadByte();

            // A set high bit marks an error response, and only its code is read; Data stays unset.
            if ((rtsAcpFrame.Function & 0x80) == 0x80)
            {
                rtsAcpFrame.ErrorCode = (byte)MemStrm.ReadByte();
                rtsAcpFrame.IsErrorFrame = true;
            }
            else
            {
                // Copies header bytes 2 and 3 and advances the stream past them, so that data
                // reading starts at byte 4.
                byte[] lBuf = messageBuffer.Skip(2).Take(2).ToArray();
                MemStrm.ReadByte();
                MemStrm.ReadByte();

                if (System.BitConverter.IsLittleEndian)
                { Array.Reverse(lBuf); }

                // For example, header bytes 0x80 0x03 give reg 3 with encryption on. The 0x1FF
                // mask caps reg at 511.
                UInt16 reg = (UInt16)((int)(BitConverter.ToUInt16(lBuf, 0)) & 0x1FF);
                rtsAcpFrame.IsEncryptionOn = Convert.ToBoolean(BitConverter.ToUInt16(lBuf, 0) & 0x8000);

                // For these functions DataLength counts bytes (reg * 2); the branches below store
                // reg itself. Every branch reads reg * 2 bytes, for example 6 bytes when reg is 3.
                // Codes not listed leave Data and DataLength unset.
                if (rtsAcpFrame.Function == 0x00 ||
                    rtsAcpFrame.Function == 0x07 ||
                    rtsAcpFrame.Function == 0x08 ||
                    rtsAcpFrame.Function == 0x09
                    )
                {
                    rtsAcpFrame.DataLength = (ushort)(reg * 2);
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
                else if (rtsAcpFrame.Function == 0x01)
                {
                    rtsAcpFrame.DataLength = (ushort)reg;
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
                else if (rtsAcpFrame.Function == 0x02)
                {
                    rtsAcpFrame.DataLength = (ushort)reg;
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
                else if (rtsAcpFrame.Function == 0x04)
                {
                    rtsAcpFrame.DataLength = (ushort)reg;
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
                else if (rtsAcpFrame.Function == 0x03)
                {
                    rtsAcpFrame.DataLength = (ushort)reg;
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
                else if (rtsAcpFrame.Function == 0x06)
                {
                    rtsAcpFrame.DataLength = (ushort)reg;
                    rtsAcpFrame.Data = new byte[reg * 2];
                    MemStrm.Read(rtsAcpFrame.Data, 0, (reg * 2));
                }
            }

            return rtsAcpFrame;
        }

        /// <summary>
        /// Location type 0 returns the buffer as it is, even when it is null. Other types return
        /// null for null input or input shorter than 4 bytes.
        /// </summary>
        public byte[] ParseMessageData(byte[] buffer, byte locationType)
        {
			if (locationType == 0)
			{
				return buffer;
			}
            else if (buffer == null || buffer.Length < 4)
            {
                return null;
            }
            else
            {
                byte[] outBuffer = null;
                if (locationType == 1 || locationType == 2)
                {
                    // Drops the first two bytes; for example, 6 input bytes become bytes 2 through
                    // 5.
                    outBuffer = new byte[buffer.Length - 2];
                    int outIndex = 2;
                    while (outIndex < buffer.Length)
                    {
                        try
                        {
                            outBuffer[(outIndex - 2)] = buffer[outIndex];
                        }
                        catch (Exception) { }

                        outIndex += 1;
                    }
                }
                else
                {
                    // Starting at byte 2, takes two bytes out of every four; for example, b0 to b7
                    // give b2 b3 b6 b7.
                    outBuffer = new byte[buffer.Length / 2];
                    int outIndex = 0;
                    int iter = 2;
                    while (iter < buffer.Length)
                    {
                        try
                        {
                            outBuffer[outIndex] = buffer[iter];
                            outBuffer[outIndex + 1] = buffer[iter + 1];
                            outIndex += 2;
                        }
                        catch (Exception) { }

                        iter += 4;
                    }
                }
                return outBuffer;
            }
        }




        /// <summary>
        /// The layout is one address byte, a big-endian length in bytes 1 and 2, the function in
        /// byte 3 and data from byte 4.
        /// </summary>
        public RTSACPFrame ParseFWMessageFrame(byte[] messageBuffer)
        {
            Guard.ArgumentNotNull(messageBuffer, "buffer");
            RTSACPFrame rtsAcpFrame = new RTSACPFrame();

            MemoryStream MemStrm = new MemoryStream(messageBuffer);
            rtsAcpFrame.SlaveAddress = (byte)MemStrm.ReadByte();
            byte[] lBuf = messageBuffer.Skip(1).Take(2).ToArray();
            MemStrm.ReadByte();
            MemStrm.ReadByte();
            if (System.BitConverter.IsLittleEndian)
            { Array.Reverse(lBuf); }

            // Keeps the raw header length; GetFWDataLength derives the number of data bytes to
            // read from it.
            rtsAcpFrame.DataLength = BitConverter.ToUInt16(lBuf, 0);
            byte lFunction = (byte)MemStrm.ReadByte();
            rtsAcpFrame.IsErrorFrame = false;

            // Responses carry the request code with bit 0x80 toggled, and each recognized response
            // maps to a fixed Function value. Information responses read data, while write and
            // start responses leave Data null.
            if (lFunction == (((byte)FWLocationType.DisplayBootloaderInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 1;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.LogikBootloaderInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x41;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.BusBootloaderInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x61;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.DisplayWriteApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 2;
            }
            else if (lFunction == (((byte)FWLocationType.LogikWriteApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x42;
            }
            else if (lFunction == (((byte)FWLocationType.BusWriteApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x62;
            }
            else if (lFunction == (((byte)FWLocationType.DisplayApplicationInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x0F;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.LogikApplicationInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x4F;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.BusApplicationInformation) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x6F;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
            }
            else if (lFunction == (((byte)FWLocationType.DisplayStartApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 4;
            }
            else if (lFunction == (((byte)FWLocationType.DisplayLogikStartApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x44;
            }
            else if (lFunction == (((byte)FWLocationType.DisplayLogikBusStartApplication) ^ 0x80))
            {
                rtsAcpFrame.Function = 0x64;
            }
            else
            {
                // An unrecognized code is kept as it is, its data is read and the frame is marked
                // as an error.
                rtsAcpFrame.Function = lFunction;
                int lDataLen = GetFWDataLength(rtsAcpFrame.DataLength, MemStrm);
                rtsAcpFrame.Data = new byte[lDataLen];
                MemStrm.Read(rtsAcpFrame.Data, 0, lDataLen);
                rtsAcpFrame.IsErrorFrame = true;
            }


            return rtsAcpFrame;
        }

        /// <summary>
        /// Returns the header length minus 5, kept between 0 and the bytes left in the stream. For
        /// example, with 16 bytes left, a length of 12 gives 7, a length of 3 gives 0 and a length
        /// of 40 gives 16.
        /// </summary>
        private static int GetFWDataLength(int dataLength, Stream stream)
        {
            int lDataLen = dataLength - 5;
            long available = stream.Length - stream.Position;
            if (lDataLen < 0) lDataLen = 0;
            if (available < 0) available = 0;
            if (lDataLen > available) lDataLen = (int)available;
            return lDataLen;
        }

    }
}
