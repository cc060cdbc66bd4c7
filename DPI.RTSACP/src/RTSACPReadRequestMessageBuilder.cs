/*
 * Turns an RTSACPFrame into read-request bytes, each message ending in the bytes from
 * RTSACPHelper.ComputeSTM32Checksum over everything written before them. The frame-only overload
 * handles function 0x01 alone: slave address, function, a 16-bit word count with the encryption
 * flag in bit 15 written high byte first, the data, then the checksum. Any other function gives an
 * empty array. The overload with an item collection always writes the slave address and appends
 * the checksum, and picks the body by the firmware-download flag and then the function code.
 * Building from item values throws NotSupportedException.
 */
using System.Text;
using System.IO;

using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTSACP Read Request Message Builder
    /// </summary>
    public class RTSACPReadRequestMessageBuilder : IRTSACPMessageBuilder
    {
        /// <summary>
        /// Builds the message in the given SOLRELIOFrame.
        /// </summary>
        /// <param name="frame">The SOLRELIOFrame.</param>
        /// <returns>
        /// Message Bytes
        /// </returns>
        public byte[] BuildMessage(RTSACPFrame frame)
        {
            Guard.ArgumentNotNull(frame, "frame");

            MemoryStream ms = new MemoryStream();

            // Any other function code writes nothing, so the method returns an empty array.
            if (frame.Function == 0x01)
            {
                ushort ChkBytes = 0;
                ms.WriteByte(frame.SlaveAddress);
                ms.WriteByte(frame.Function);
                // The count is data bytes halved and cast to byte: 10 bytes give 5, while 600
                // bytes give 300, which the cast wraps to 44.
                ChkBytes = (byte)(frame.Data.Length / 2);
                // The encryption flag sets bit 15: a count of 5 with encryption on becomes 0x8005.
                ChkBytes = (ushort)(ChkBytes | (System.Convert.ToInt32(frame.IsEncryptionOn) << 15));

                byte[] ChkByteBuffer = System.BitConverter.GetBytes(ChkBytes);
                // BitConverter uses host byte order; reversing puts the high byte first on a
                // little-endian host, so 0x8005 is sent as 80 05.
                System.Array.Reverse(ChkByteBuffer);
                ms.Write(ChkByteBuffer, 0, 2);
                ms.Write(frame.Data, 0, frame.Data.Length);
                
                // The checksum covers address, function, count and data, and is written after
                // them.
                byte[] CRC = RTSACPHelper.ComputeSTM32Checksum(ms.ToArray(), 0xFFFFFFFF, 0x04C11DB7);
                ms.Write(CRC, 0, CRC.Length);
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
        public byte[] BuildMessage(RTSACPFrame frame, RTSACPItemCollection collection)
        {
            Guard.ArgumentNotNull(frame, "frame");

            MemoryStream ms = new MemoryStream();
            ushort ChkBytes = 0;
            ms.WriteByte(frame.SlaveAddress);

            if (frame.IsFirmwareDownloadFrame)
            {
                if (frame.Function == 0x01)
                {
                    // In firmware frames the length is the full data length, not halved, and is
                    // not reversed, so on a little-endian host 300 is written as 2C 01, ahead of
                    // the function byte.
                    ChkBytes = (ushort)(frame.Data.Length);
                    byte[] length = System.BitConverter.GetBytes(ChkBytes);
                    ms.Write(length, 0, 2);
                    ms.WriteByte(frame.Function);
                    ms.Write(frame.Data, 0, frame.Data.Length);

                }
                else if (frame.Function == 0x02)
                {
                    // For functions 0x02, 0x04 and 0x0F, DataCount goes before the function code
                    // and no length word is written.
                    ms.WriteByte(frame.DataCount);
                    ms.WriteByte(0x02);
                    ms.Write(frame.Data, 0, frame.Data.Length);
                }
                else if (frame.Function == 0x04)
                {
                    ms.WriteByte(frame.DataCount);
                    ms.WriteByte(0x04);
                    ms.Write(frame.Data, 0, frame.Data.Length);
                }
                else if (frame.Function == 15)
                {
                    ms.WriteByte(frame.DataCount);
                    ms.WriteByte(0x0F);
                    ms.Write(frame.Data, 0, frame.Data.Length);
                }
               
            }
            else
            {
                if (frame.Function == 0x00)
                {
                    // Function 0x00 writes three zero bytes after the address; frame.Data is not
                    // read.
                    ms.WriteByte(0x00);
                    ms.WriteByte(0x00);
                    ms.WriteByte(0x00);
                }
                else if (frame.Function == 0x07)
                {
                    // Function 0x07 writes itself followed by the fixed bytes 0x80 and 0x00;
                    // frame.Data is not read.
                    ms.WriteByte(frame.Function);
                    ms.WriteByte(0x80);
                    ms.WriteByte(0x00);
                }
                else if (frame.Function == 0x01)
                {
                    // Same layout as the frame-only overload: function, high-byte-first word count
                    // with the encryption bit, then data.
                    ms.WriteByte(frame.Function);
                    ChkBytes = (byte)(frame.Data.Length / 2);
                    ChkBytes = (ushort)(ChkBytes | (System.Convert.ToInt32(frame.IsEncryptionOn) << 15));

                    byte[] ChkByteBuffer = System.BitConverter.GetBytes(ChkBytes);
                    System.Array.Reverse(ChkByteBuffer);
                    ms.Write(ChkByteBuffer, 0, 2);
                    ms.Write(frame.Data, 0, frame.Data.Length);
                }
                else if (frame.Function == 0x03)
                {
                    ms.WriteByte(frame.Function);
                    ChkBytes = (byte)(frame.Data.Length / 2);
                    ChkBytes = (ushort)(ChkBytes | (System.Convert.ToInt32(frame.IsEncryptionOn) << 15));
                    byte[] ChkByteBuffer = System.BitConverter.GetBytes(ChkBytes);
                    System.Array.Reverse(ChkByteBuffer);
                    ms.Write(ChkByteBuffer, 0, 2);
                    ms.Write(frame.Data, 0, frame.Data.Length);
                }
            }

            // The checksum is appended in every case, so a function code matching no branch yields
            // just the address plus the checksum.
            byte[] CRC = RTSACPHelper.ComputeSTM32Checksum(ms.ToArray(), 0xFFFFFFFF, 0x04C11DB7);
            ms.Write(CRC, 0, CRC.Length);
            
            return ms.ToArray();
        }

        /// <summary>
        /// Building a read request from item values is not supported.
        /// </summary>
        /// <param name="frame">The SOLRELIOFrame.</param>
        /// <param name="collection">The item value collection.</param>
        /// <returns>
        /// Message Bytes
        /// </returns>
        public byte[] BuildMessage(RTSACPFrame frame, RTSACPItemValueCollection collection)
        {
            throw new System.NotSupportedException();
        }
    }
}
