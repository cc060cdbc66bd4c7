/*
 * Wraps a Modbus write request frame in a long-form HART master-to-slave message for command 0xAA,
 * with the HART address fields taken from the device identity. The Modbus part is the frame's
 * slave address, function code and big-endian address, then a body that depends on the function
 * code, then a CRC over all of it appended high byte first.
 */
namespace SOLRELIO.HART
{
    using System;
    using System.IO;
    using SOLRELIO.Common;
    using SOLRELIO.Util;
    public class ModbusOverHartWriteRequestMessageBuilder : IModbusOverHartMessageBuilder
    {
        #region IModbusOverHartMessageBuilder Members

        public byte[] BuildMessage(ModbusOverHartFrame frame, DeviceIdentity deviceIdentity, HartDataSource hartDataSOurce)
        {
            HartFrame hartFrame = new HartFrame();
            ushort cmd = 0xAA;
            hartFrame.Command = (byte)cmd;
            hartFrame.Delimiter = HartDelimiter.MasterToSlaveLong;
            hartFrame.DeviceTypeCode = (byte)deviceIdentity.DeviceTypeCode;
            hartFrame.ManufactureID = (byte)deviceIdentity.ManufacturerID;
            hartFrame.DeviceID = Convert.ToInt64(deviceIdentity.HartDeviceID);
            hartFrame.MasterType = hartDataSOurce.MasterType;
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(frame.SlaveAddress);
            stream.WriteByte(frame.FunctionCode);
            stream.WriteByte((byte)(frame.Address >> 8));
            stream.WriteByte((byte)(frame.Address & 0xff));

            switch (frame.FunctionCode)
            {
                // Single coil and single register writes (0x05, 0x06) carry the encoded value
                // directly after the address, with no quantity or byte count.
                case 0x05:
                case 0x06:
                    stream.Write(frame.Data, 0, frame.Data.Length);
                    break;
                case 0x0F:
                case 0x10:
                    // Multiple coil and register writes (0x0F, 0x10) carry the big-endian quantity
                    // and a one-byte count of data bytes before the data itself.
                    stream.WriteByte((byte)(frame.Quantity >> 8));
                    stream.WriteByte((byte)(frame.Quantity & 0xff));
                    stream.WriteByte((byte)frame.Data.Length);
                    stream.Write(frame.Data, 0, frame.Data.Length);
                    break;
                default:
                    // Other function codes get no body, but the CRC is still appended and the
                    // packed message is still returned.
                    Log.Error(string.Format("Modbus function {0} code not implemented", frame.FunctionCode));
                    break;
            }

            int crc = SOLRELIO.Modbus.ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);
            crc &= 0xFFFF;

            stream.WriteByte((byte)(crc >> 8));
            stream.WriteByte((byte)(crc & 0xff));
            hartFrame.Data = (byte[])stream.ToArray();
            return hartFrame.Pack(hartDataSOurce.MasterType);
        }

        #endregion
    }
}
