/*
 * Wraps a Modbus read request frame in a long-form HART master-to-slave message for command 0xAA,
 * using the device identity for the HART address fields and the data source for the master type.
 * The embedded Modbus request is slave address, function code, big-endian start address and
 * big-endian quantity, followed by a CRC over those bytes.
 */
namespace SOLRELIO.HART
{
    using System;
    using System.IO;
    using SOLRELIO.Common;
    using SOLRELIO.HART;
    using SOLRELIO.Util;
    public class ModbusOverHartReadRequestMessageBuilder : IModbusOverHartMessageBuilder
    {
        #region IModbusOverHartMessageBuilder Members

        public byte[] BuildMessage(ModbusOverHartFrame frame, DeviceIdentity deviceIdentity, HartDataSource hartDataSOurce)
        {
            Guard.ArgumentNotNull(frame, "frame");
            HartFrame hartFrame = new HartFrame();
            ushort cmd = 0xAA;
            hartFrame.Command = (byte)cmd;
            hartFrame.Delimiter = HartDelimiter.MasterToSlaveLong;
            hartFrame.DeviceTypeCode = (byte)deviceIdentity.DeviceTypeCode;
            hartFrame.ManufactureID = (byte)deviceIdentity.ManufacturerID;
            hartFrame.DeviceID = Convert.ToInt64(deviceIdentity.HartDeviceID);
            hartFrame.MasterType = hartDataSOurce.MasterType;
            MemoryStream stream = new MemoryStream();
            int slvAdrs;
            // The slave address comes from the device identity rather than from the frame, and is
            // written only if its text form parses as an integer.
            if (Int32.TryParse(deviceIdentity.ModbusSlaveAddress.ToString(),out slvAdrs))
            {
                stream.WriteByte((byte)slvAdrs);
            }
            stream.WriteByte(frame.FunctionCode);
            stream.WriteByte((byte)(frame.Address >> 8));
            stream.WriteByte((byte)(frame.Address & 0xff));
            stream.WriteByte((byte)(frame.Quantity >> 8));
            stream.WriteByte((byte)(frame.Quantity & 0xff));

            int crc = SOLRELIO.Modbus.ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);
            crc &= 0xFFFF;

            // The CRC covers every byte written so far and is appended high byte first.
            stream.WriteByte((byte)(crc >> 8));
            stream.WriteByte((byte)(crc & 0xff));
            hartFrame.Data = (byte[])stream.ToArray();
            return hartFrame.Pack(hartDataSOurce.MasterType);
        }

        #endregion

    }
}
