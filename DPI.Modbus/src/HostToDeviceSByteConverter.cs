/*
 * Writes the low eight bits of a 16-bit conversion of the value as one byte, so 300 (0x012C)
 * becomes 0x2C and -1 becomes 0xFF.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceSByteConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
        public HostToDeviceSByteConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            short value = System.Convert.ToInt16(modbusItem.Value);
            memStream.WriteByte((byte)value);
        }
    }
}
