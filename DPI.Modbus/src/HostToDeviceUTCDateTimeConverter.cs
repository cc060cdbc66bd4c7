/*
 * Parses the value as a date and time, converts it to UTC and writes the whole seconds since the
 * 1970 epoch as four bytes, highest first. Ten seconds after the epoch gives 00 00 00 0A, and a
 * string without a zone is taken as local time.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceUTCDateTimeConverter : DeviceToHostConverter, IHostToDeviceConverter
    {
        public HostToDeviceUTCDateTimeConverter(IModbusDataSource dataSource)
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
