/*
 * Writes the value as one signed byte: Convert.ToSByte throws outside -128..127, and -1 is written
 * as 0xFF through its low eight bits.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceInt8Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt8Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            short value = System.Convert.ToSByte(modbusItem.Value);
            memStream.WriteByte((byte)(value & 0xff));
        }
    }
}
