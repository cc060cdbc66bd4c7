/*
 * Turns raw Modbus response bytes into a ModbusFrame through two independent methods that share no
 * state. Parse reads the slave address and function code, then takes one of three layouts: an
 * exception reply when the code's high bit is set, a file-record reply, or the usual byte count
 * followed by that many data bytes. ParseFC100 reads a fixed eight-byte header, copies the rest of
 * the buffer into Data and decodes fields by message ID. It stores both a CRC it computes and the
 * CRC found in the buffer, without comparing them.
 */
using System;

namespace SOLRELIO.Modbus
{
    public class ModbusResponseMessageParser : IModbusMessageParser
    {
        #region -- parse --

        /// <summary>
        /// Parses the buffer to fill the ModbusFrame in.
        /// </summary>
        /// <param name="buffer">The buffer with the Modbus frame.</param>
        /// <returns>The Modbus filled with data.</returns>
        public ModbusFrame Parse(byte[] buffer)
        {
            Util.Guard.ArgumentNotNull(buffer, "buffer");
            var frame = new ModbusFrame();
            // Fields are read in wire order from this stream. When the buffer runs short, ReadByte
            // returns -1, which the byte casts turn into 0xFF, and Read leaves the unfilled tail
            // of Data as zeros.
            var stream = new System.IO.MemoryStream(buffer);

            frame.SlaveAddress = (byte)stream.ReadByte();
            frame.FunctionCode = (byte)stream.ReadByte();
            // Exception replies set the high bit of the function code, so 0x83 answers a failed
            // 0x03 request. Only a single error code byte follows.
            if ((frame.FunctionCode & 0x80) == 0x80)
            {
                frame.ErrorCode = (byte)stream.ReadByte();
                frame.IsErrorFrame = true;
            }
            else if (frame.FunctionCode == ModbusFunctionCode.ReadLANTAVOFileRecord)
            {
                frame.MessageResponseLength = (byte)stream.ReadByte();
                frame.SubRequestLength = (byte)stream.ReadByte();
                frame.ReferenceType = (byte)stream.ReadByte();
                frame.DataCount = frame.SubRequestLength;
                // The sub-request length counts the reference type byte read just above, so one is
                // taken off to get the record bytes. A length of 9 gives 8 data bytes, and a
                // length of 0 gives an empty array instead of a negative size.
                var recordLength = Math.Max(frame.DataCount - 1, 0);
                frame.Data = new byte[recordLength];
                stream.Read(frame.Data, 0, recordLength);
            }
            else
            {
                frame.DataCount = (byte)stream.ReadByte();
                frame.Data = new byte[frame.DataCount];
                stream.Read(frame.Data, 0, frame.DataCount);
            }

            return frame;
        }

        /// <summary>
        /// Parses the buffer from Function Code 100 Responses to fill the ModbusFrame in.
        /// </summary>
        /// <param name="buffer">The buffer with the Modbus Function Code 100 responses</param>
        /// <returns>The Modbus filled with data.</returns>
        public ModbusFrame ParseFC100(byte[] buffer)
        {
            Util.Guard.ArgumentNotNull(buffer, "buffer");

            var frame = new ModbusFrame();
            var stream = new System.IO.MemoryStream(buffer);
            // index counts the Data bytes already decoded. position stays 0: it is the start
            // offset both for Data and for the CRC range in buffer.
            var index = 0;
            var position = 0;

            frame.SlaveAddress = (byte) stream.ReadByte();
            frame.FunctionCode = (byte) stream.ReadByte();
            try
            {
                frame.UNLOCK_KEY_1 = (byte) stream.ReadByte();
                frame.UNLOCK_KEY_2 = (byte) stream.ReadByte();
                frame.UNLOCK_KEY_3 = (byte) stream.ReadByte();
                frame.UNLOCK_KEY_4 = (byte) stream.ReadByte();
                frame.Address = (byte) stream.ReadByte();
                frame.MessageID = (byte) stream.ReadByte();
                // Everything after the eight header bytes goes into Data, including the trailing
                // CRC, so the CRC bytes also sit at the end of Data.
                var dataLength = Math.Max(buffer.Length - 8, 0);
                frame.Data = new byte[dataLength];
                stream.Read(frame.Data, position, dataLength);
                // Response to command message requests
                if (frame.MessageID == 0x06)
                {
                    // Command replies hold three four-byte addresses and a one-byte status, so
                    // index reaches 13. The CRC is then computed over buffer bytes 0 to 20, and
                    // the frame CRC is read from buffer offsets 21 and 22.
                    frame.FinalAddress = ModbusHelper.ConvertByteDataToInt(frame.Data, position, 4);
                    index += 4;
                    frame.PreviousAddress = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 4);
                    index += 4;
                    frame.NextLoadBlockAddress = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 4);
                    index += 4;
                    frame.LoadBlockStatus = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 1);
                    index += 1;
                    frame.ComputedCRC = ModbusHelper.ModbusComputeRTUCRC(buffer, position, index + 8);
                    frame.frameCRC = ModbusHelper.ConvertRtuToInt(buffer, index + 8, 2);
                }
                // Response to status message requests
                if (frame.MessageID == 0x02)
                {
                    // Status replies hold 16 bytes of four-byte values followed by 46 bytes of
                    // build date and time fields. index therefore reaches 62, and the frame CRC
                    // sits at buffer offset 70.
                    frame.ModeStatus = ModbusHelper.ConvertByteDataToInt(frame.Data, position, 4);
                    index += 4;
                    frame.BootloaderSize = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 4);
                    index += 4;
                    frame.ApplicationSize = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 4);
                    index += 4;
                    frame.PartID = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 4);
                    index += 4;
                    // Each build date and time field gets its own slice of Data, and index moves
                    // by each field's width.
                    frame.ApplicationBuildDate = Slice(frame.Data, index, 13);
                    index += 13;
                    frame.BootloaderBuildDate = Slice(frame.Data, index, 13);
                    index += 13;
                    frame.ApplicationBuildTime = Slice(frame.Data, index, 10);
                    index += 10;
                    frame.BootloaderBuildTime = Slice(frame.Data, index, 10);
                    index += 10;
                    frame.ComputedCRC = ModbusHelper.ModbusComputeRTUCRC(buffer, position, index + 8);
                    frame.frameCRC = ModbusHelper.ConvertRtuToInt(buffer, index + 8, 2);
                }
                // Response to validate header message requests
                if (frame.MessageID == 0x0d)
                {
                    // Header validation replies hold four two-byte values, so the frame CRC is
                    // read from buffer offset 16.
                    frame.BootloaderHeaderCRC = ModbusHelper.ConvertByteDataToInt(frame.Data, position, 2);
                    index += 2;
                    frame.BootloaderComputedCRC = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 2);
                    index += 2;
                    frame.ApplicationHeaderCRC = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 2);
                    index += 2;
                    frame.ApplicationComputedCRC = ModbusHelper.ConvertByteDataToInt(frame.Data, index, 2);
                    index += 2;
                    frame.ComputedCRC = ModbusHelper.ModbusComputeRTUCRC(buffer, position, index + 8);
                    frame.frameCRC = ModbusHelper.ConvertRtuToInt(buffer, index + 8, 2);
                }
                // Response to erase or abort erase requests
                if (frame.MessageID == 0x04)
                {
                    // Erase replies carry no fields, so index is still 0. The CRC covers just the
                    // eight header bytes, and the frame CRC is read from offsets 8 and 9.
                    frame.ComputedCRC = ModbusHelper.ModbusComputeRTUCRC(buffer, position, index + 8);
                    frame.frameCRC = ModbusHelper.ConvertRtuToInt(buffer, index + 8, 2);
                }

            }
            catch (IndexOutOfRangeException ex)
            {
                // A buffer too short for the message ID can throw here, for instance from Slice.
                // The error is only logged, and the partly filled frame is still returned.
                Log.ErrorException("IndexOutOfRangeException", ex);
            }

            return frame;
        }

        /// <summary>
        /// Copies length bytes starting at offset into a new array. Reading past the end of data
        /// throws IndexOutOfRangeException, which ParseFC100 catches.
        /// </summary>
        private static byte[] Slice(byte[] data, int offset, int length)
        {
            var result = new byte[length];
            for (var i = 0; i < length; i++)
                result[i] = data[offset + i];
            return result;
        }

        #endregion // parse
    }
}
