using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A message builder class for the Modbus read request frame.
    /// </summary>
    public class ModbusReadRequestMessageBuilder : IModbusMessageBuilder
    {
        /// <summary>
        /// Builds the read request: slave, function code, start address and quantity (function
        /// codes 1 to 4), or the file record sub-request (function code 20), then the CRC.
        /// </summary>
        /// <param name="frame">The modbus frame with the filled in data.</param>
        /// <returns>The created byte array message.</returns>
        public byte[] BuildMessage(ModbusFrame frame)
        {
            Util.Guard.ArgumentNotNull(frame, "frame");
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(frame.SlaveAddress);
            stream.WriteByte(frame.FunctionCode);

            // Only function code 20 uses the file record layout. Every other code gets the address
            // and quantity layout.
            if (frame.FunctionCode == ModbusFunctionCode.ReadLANTAVOFileRecord)
            {
                // Byte count, then one sub-request: reference type, file number, record number and
                // record length, each two bytes high byte first.
                stream.WriteByte(frame.ByteLength);
                stream.WriteByte(frame.ReferenceType);
                stream.WriteByte((byte)((frame.FileNumber >> 8) & 0xFF));
                stream.WriteByte((byte)(frame.FileNumber & 0xFF));
                stream.WriteByte((byte)((frame.StartRecordNumber >> 8) & 0xFF));
                stream.WriteByte((byte)(frame.StartRecordNumber & 0xFF));
                stream.WriteByte((byte)((frame.RecordLength >> 8) & 0xFF));
                stream.WriteByte((byte)(frame.RecordLength & 0xFF));
            }
            else
            {
                // Start address and quantity are each 16 bits, high byte first: address 0x0102
                // writes 0x01 then 0x02.
                stream.WriteByte((byte)((frame.Address >> 8) & 0xFF));
                stream.WriteByte((byte)(frame.Address & 0xFF));
                stream.WriteByte((byte)((frame.Quantity >> 8) & 0xFF));
                stream.WriteByte((byte)(frame.Quantity & 0xFF));
            }

            // The CRC is appended high byte first, as in ModbusWriteRequestMessageBuilder.
            int crc = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);
            // Only the low 16 bits are the CRC. Masking stops the shifts below from carrying
            // higher bits.
            crc = crc & 0xFFFF;
            stream.WriteByte((byte)((crc >> 8) & 0xFF));
            stream.WriteByte((byte)(crc & 0xFF));
            // A function code 3 request is 8 bytes: slave, code, four address and quantity bytes,
            // and two CRC bytes.
            return stream.ToArray();
        }
    }
}
