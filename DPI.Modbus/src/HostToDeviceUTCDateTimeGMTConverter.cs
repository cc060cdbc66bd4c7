/*
 * Turns the parsed date and time into UTC seconds since the 1970 epoch and writes them big-endian
 * in four bytes. The cast to int drops any fractional second, so 90.7 seconds after the epoch
 * gives 00 00 00 5A.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceUTCDateTimeGMTConverter : DeviceToHostConverter, IHostToDeviceConverter
    {
        public HostToDeviceUTCDateTimeGMTConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            DateTime dtime = DateTime.Parse(modbusItem.Value.ToString());
            DateTime epoch = new DateTime(1970, 1, 1);
            int iutc = (int)dtime.ToUniversalTime().Subtract(epoch).TotalSeconds;
            memStream.WriteByte((byte)(iutc >> 24));
            memStream.WriteByte((byte)((iutc >> 16) & 0xff));
            memStream.WriteByte((byte)((iutc >> 8) & 0xff));
            memStream.WriteByte((byte)(iutc & 0xff));

        }
    }
}
