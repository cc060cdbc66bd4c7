/*
 * Writes the value as an unsigned 32-bit number in four bytes, highest byte first, so 0x0A0B0C0D
 * goes out as 0A 0B 0C 0D; negative or too large values make Convert.ToUInt32 throw.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceUInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt32Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
			uint value = System.Convert.ToUInt32(modbusItem.Value);
			memStream.WriteByte((byte)((value >> 24)));
			memStream.WriteByte((byte)((value >> 16) & 0xff));
			memStream.WriteByte((byte)((value >> 8) & 0xff));
			memStream.WriteByte((byte)(value & 0xff));

		}
	}
}
