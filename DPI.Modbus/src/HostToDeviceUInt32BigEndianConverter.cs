/*
 * Writes the value as four bytes, most significant first, so 0x12345678 becomes 12 34 56 78;
 * Convert.ToUInt32 throws for negative values or values above 4294967295.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceUInt32BigEndianConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
		public HostToDeviceUInt32BigEndianConverter(IModbusDataSource dataSource)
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
