/*
 * Serialises a ModbusFrame into an RTU request. The request holds the slave address, the function
 * code, a big-endian register address for standard codes, a body chosen by function code, and then
 * a 16-bit CRC over all preceding bytes. Function codes the switch does not handle throw
 * NotImplementedException, which is not caught.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A message builder class for the Modbus request write frame.
    /// </summary>
    public class ModbusWriteRequestMessageBuilder : IModbusMessageBuilder
    {
        /// <summary>
        /// Builds the modbus frame with all the data.
        /// </summary>
        /// <param name="frame">The modbus frame with the filled in data.</param>
        /// <returns>The created byte array message.</returns>
        public byte[] BuildMessage(ModbusFrame frame)
        {
            Util.Guard.ArgumentNotNull(frame, "frame");
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(frame.SlaveAddress);
            stream.WriteByte(frame.FunctionCode);

            // Frames with SOLRELIOConstant.CCMFunctionCode carry no register address. Every other
            // code gets the address high byte first, so 0x0010 is written as 00 10.
            if (frame.FunctionCode != SOLRELIOConstant.CCMFunctionCode)
            {
                stream.WriteByte((byte) ((frame.Address >> 8) & 0xFF));
                stream.WriteByte((byte) ((frame.Address) & 0xFF));
            }

            try
            {
                switch (frame.FunctionCode)
                {
                    case ModbusConstants.ForceSingleCoilRegisterFC:
                    case ModbusConstants.PresetSingleHoldingRegisterFC:
                        // Single writes copy Data as given, so Data must already hold the value
                        // bytes in wire order.
                        stream.Write(frame.Data, 0, frame.Data.Length);
                        break;

                    case ModbusConstants.ForceMultipleCoilsFC:
                    case ModbusConstants.PresetMultipleHoldingRegisterFC:
                        // Multiple writes add the quantity, high byte first, and a byte count.
                        // Data.Length is cast to one byte, so lengths over 255 wrap.
                        stream.WriteByte((byte)((frame.Quantity >> 8) & 0xFF));
                        stream.WriteByte((byte)((frame.Quantity) & 0xFF));
                        stream.WriteByte((byte) frame.Data.Length);
                        stream.Write(frame.Data, 0, frame.Data.Length);
                        break;

                    case SOLRELIOConstant.CCMFunctionCode:
                        stream.WriteByte(frame.UNLOCK_KEY_1);
                        stream.WriteByte(frame.UNLOCK_KEY_2);
                        stream.WriteByte(frame.UNLOCK_KEY_3);
                        stream.WriteByte(frame.UNLOCK_KEY_4);
						// After the four unlock keys come the UpgradeCCM flag as 1 or 0 and the
						// message ID. The message ID decides which extra fields follow.
						stream.WriteByte((byte)(frame.UpgradeCCM == true ? 1 : 0));
                        stream.WriteByte((byte) frame.MessageID);

                        if (frame.MessageID == 1)
                        {
                            // PacketTimeout is written high byte first, like the register address.
                            stream.WriteByte((byte) ((frame.PacketTimeout >> 8) & 0xFF));
                            stream.WriteByte((byte) ((frame.PacketTimeout) & 0xFF));
                        }

                        if (frame.MessageID == 3)
                        {
                            stream.WriteByte((byte) frame.ProgramType);
                        }

                        if (frame.MessageID == 5)
                        {
                            int BlockCRC = frame.BlockCRC;
                            int NextAddress = frame.NextAddress;

                            byte[] BlockCRCBytes = new byte[4];
                            byte[] NextAddressBytes = new byte[4];

                            byte[] BlockCRCInBytes;
                            byte[] NextAddressInBytes;

                            // BlockCRC and NextAddress use BitConverter byte order, which puts the
                            // least significant byte first on little-endian hosts. This differs
                            // from the big-endian address and timeout fields.
                            BlockCRCInBytes = BitConverter.GetBytes(BlockCRC);
                            NextAddressInBytes = BitConverter.GetBytes(NextAddress);


                            BlockCRCBytes[0] = BlockCRCInBytes[0];
                            BlockCRCBytes[1] = BlockCRCInBytes[1];
                            BlockCRCBytes[2] = BlockCRCInBytes[2];
                            BlockCRCBytes[3] = BlockCRCInBytes[3];


                            stream.WriteByte(BlockCRCBytes[0]);
                            stream.WriteByte(BlockCRCBytes[1]);
                            stream.WriteByte(BlockCRCBytes[2]);
                            stream.WriteByte(BlockCRCBytes[3]);
                            NextAddressBytes[0] = NextAddressInBytes[0];
                            NextAddressBytes[1] = NextAddressInBytes[1];
                            NextAddressBytes[2] = NextAddressInBytes[2];
                            NextAddressBytes[3] = NextAddressInBytes[3];
                            stream.WriteByte(NextAddressBytes[0]);
                            stream.WriteByte(NextAddressBytes[1]);
                            stream.WriteByte(NextAddressBytes[2]);
                            stream.WriteByte(NextAddressBytes[3]);
                            stream.WriteByte(Convert.ToByte(frame.DummyOperation));
                            stream.WriteByte((byte) frame.UpgradeOperation);
                            // Length is cast to one byte and written separately from Payload. The
                            // whole Payload is copied whatever Length holds.
                            stream.WriteByte((byte) frame.Length);
                            stream.Write(frame.Payload, 0, frame.Payload.Length);
                        }
                        break;

                    default:
                        throw new NotImplementedException(String.Format("Modbus function {0} code not implemented", frame.FunctionCode));
                }

                // The CRC covers everything written so far and is appended high byte first. For a
                // single register write to slave 1 at 0x0010, it follows 01 06 00 10 and the data.
                int crc = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0,
                                                           (int) stream.Length);
                crc = crc & 0xFFFF;
                stream.WriteByte((byte) ((crc >> 8) & 0xFF));
                stream.WriteByte((byte) ((crc) & 0xFF));
            }
            catch (IndexOutOfRangeException ex)
            {
                // If an index error is raised, it is only logged, and the bytes written up to that
                // point are returned without a CRC.
                Log.ErrorException("IndexOutOfRangeException", ex);
            }

            return stream.ToArray();
        }
    }
}
