/*
 * Writes the value as an 8-byte IEEE 754 double, reversing BitConverter's host-order bytes so that
 * on a little-endian host the most significant byte goes out first.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
        public HostToDeviceDoubleConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            byte[] byteData = BitConverter.GetBytes(System.Convert.ToDouble(modbusItem.Value));
            Array.Reverse(byteData);
            foreach (byte b in byteData)
                memStream.WriteByte(b);
        }
    }
}
