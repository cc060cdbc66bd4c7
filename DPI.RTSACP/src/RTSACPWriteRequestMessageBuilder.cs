/*
 * Turns an RTSACPFrame into write-request bytes: slave address, a body, then the bytes from
 * RTSACPHelper.ComputeSTM32Checksum over everything before them. Firmware-download frames carry a
 * high-byte-first length of data length plus 5, the function code and the data, and have their
 * checksum bytes reversed before appending. Other frames carry the function, a 16-bit word count
 * with the encryption flag in bit 15, and the data. An IndexOutOfRangeException while building is
 * logged, and the bytes written so far are returned. Building from items without values throws
 * NotSupportedException.
 */
using System.Text;
using System.IO;

using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTSACP Write Request Message Builder
    /// </summary>
    public class RTSACPWriteRequestMessageBuilder : IRTSACPMessageBuilder
    {
        /// <summary>
        /// Builds the message in the given SOLRELIOFrame.
        /// </summary>
        /// <param name="frame">The SOLRELIOFrame.</param>
        /// <returns>Message Bytes</returns>
        public byte[] BuildMessage(RTSACPFrame frame)
        {
            ushort ChkBytes = 0;
            Guard.ArgumentNotNull(frame, "frame");
            MemoryStream ms = new MemoryStream();

            ms.WriteByte(frame.SlaveAddress);
            try
            {
                if (frame.IsFirmwareDownloadFrame)
                {
                    // The four firmware branches write the same layout and differ only in the
                    // function codes that reach them; any other code adds nothing between the
                    // address and the checksum.
                    if ((frame.Function == 0x01) || (frame.Function == 0x41) || (frame.Function == 0x61))
                    {
                        // The length counts the data plus 5: 100 data bytes give 105, sent as 00
                        // 69 after the reversal on a little-endian host.
                        ChkBytes = (ushort)(frame.Data.Length + 5);
                        byte[] length = System.BitConverter.GetBytes(ChkBytes);
                        System.Array.Reverse(length);
                        ms.Write(length, 0, 2);
                        ms.WriteByte(frame.Function);
                        ms.Write(frame.Data, 0, frame.Data.Length);
                    }
                    else if ((frame.Function == 0x02) || (frame.Function == 0x42) || (frame.Function == 0x62))
                    {
                        ChkBytes = (ushort)(frame.Data.Length + 5);
                        byte[] length = System.BitConverter.GetBytes(ChkBytes);
                        System.Array.Reverse(length);
                        ms.Write(length, 0, 2);
                        ms.WriteByte(frame.Function);
                        ms.Write(frame.Data, 0, frame.Data.Length);
                    }
                    else if ((frame.Function == 15) || (frame.Function == 0x4F) || (frame.Function == 0x6F))
                    {
                        ChkBytes = (ushort)(frame.Data.Length + 5);
                        byte[] length = System.BitConverter.GetBytes(ChkBytes);
                        System.Array.Reverse(length);
                        ms.Write(length, 0, 2);
                        ms.WriteByte(frame.Function);
                        ms.Write(frame.Data, 0, frame.Data.Length);
                    }
                    else if ((frame.Function == 0x04) || (frame.Function == 0x44) || (frame.Function == 0x64))
                    {
                        ChkBytes = (ushort)(frame.Data.Length + 5);
                        byte[] length = System.BitConverter.GetBytes(ChkBytes);
                        System.Array.Reverse(length);
                        ms.Write(length, 0, 2);
                        ms.WriteByte(frame.Function);
                        ms.Write(frame.Data, 0, frame.Data.Length);
                    }
                }
                else
                {
                    ms.WriteByte(frame.Function);
                    // Data bytes are halved and cast to byte: 8 bytes give 4, and with encryption
                    // on 0x8004 is sent as 80 04.
                    ChkBytes = (byte)(frame.Data.Length / 2);
                    ChkBytes = (ushort)(ChkBytes | (System.Convert.ToInt32(frame.IsEncryptionOn) << 15));
                    byte[] ChkByteBuffer = System.BitConverter.GetBytes(ChkBytes);
                    System.Array.Reverse(ChkByteBuffer);
                    ms.Write(ChkByteBuffer, 0, 2);
                    ms.Write(frame.Data, 0, frame.Data.Length);

                }

                byte[] CRC = RTSACPHelper.ComputeSTM32Checksum(ms.ToArray(), 0xFFFFFFFF, 0x04C11DB7);
                // Only firmware frames get their checksum bytes reversed; other frames append them
                // in the order the helper returns.
                if (frame.IsFirmwareDownloadFrame)
                {
                    // For Firmware Download Only
                    System.Array.Reverse(CRC);
                }

                ms.Write(CRC, 0, CRC.Length);
                return ms.ToArray();
            }
            catch (System.IndexOutOfRangeException ex)
            {
                // After logging, the partial message is returned without a checksum, holding only
                // what was written before the exception.
                Log.ErrorException("IndexOutOfRangeException", ex);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Builds the message in the given SOLRELIOFrame.
        /// </summary>
        /// <param name="frame">The SOLRELIOFrame.</param>
        /// <returns>
        /// Message Bytes
        /// </returns>
        public byte[] BuildMessage(RTSACPFrame frame, RTSACPItemValueCollection itemCollection)
        {
            ushort ChkBytes = 0;
            Guard.ArgumentNotNull(frame, "frame");

            MemoryStream ms = new MemoryStream();
            // Address and function are written before the try, so they appear even in a partial
            // result.
            ms.WriteByte(frame.SlaveAddress);

            ms.WriteByte(frame.Function);
            try
            {
                // Uses the same word-count layout as non-firmware frames above, whatever the
                // firmware flag; itemCollection is not read.
                ChkBytes = (byte)(frame.Data.Length / 2);
                ChkBytes = (ushort)(ChkBytes | (System.Convert.ToInt32(frame.IsEncryptionOn) << 15));
                byte[] ChkByteBuffer = System.BitConverter.GetBytes(ChkBytes);
                System.Array.Reverse(ChkByteBuffer);
                ms.Write(ChkByteBuffer, 0, 2);
                ms.Write(frame.Data, 0, frame.Data.Length);


                byte[] CRC = RTSACPHelper.ComputeSTM32Checksum(ms.ToArray(), 0xFFFFFFFF, 0x04C11DB7);
                ms.Write(CRC, 0, CRC.Length);
                return ms.ToArray();
            }
            catch (System.IndexOutOfRangeException ex)
            {
                // As in the other overload, the partial bytes are returned without a checksum
                // after the exception is logged.
                Log.ErrorException("IndexOutOfRangeException", ex);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Building a write request from items without values is not supported.
        /// </summary>
        /// <param name="frame">The SOLRELIOFrame.</param>
        /// <param name="collection">The item collection.</param>
        /// <returns>
        /// Message Bytes
        /// </returns>
        public byte[] BuildMessage(RTSACPFrame frame, RTSACPItemCollection collection)
        {
            throw new System.NotSupportedException();
        }
    }
}
