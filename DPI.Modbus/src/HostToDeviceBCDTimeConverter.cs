/*
 * Writes a time to the stream as BCD-style bytes. A text containing ":" is split, and each part is
 * parsed as hex digits, so decimal digits map straight to packed BCD. Any other value must be a
 * byte array whose first three bytes are hours, minutes and seconds, each read again as hex text.
 */
using System;
using System.Linq;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceBCDTimeConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
		private string date1 = string.Empty;
        public HostToDeviceBCDTimeConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            // Support writing a HEX string as a byte array when the value is a string
            string timeText = System.Convert.ToString(modbusItem.Value);
            if (!string.IsNullOrEmpty(timeText) && timeText.Contains(":"))
            {
                string[] time = timeText.Split(':').ToArray();
                // A trailing ":" such as "12:" writes a zero byte, then 0x12.
                if (timeText.EndsWith(":"))
                {
                    if (time.Count() > 0)
                    {
                        memStream.WriteByte(byte.Parse("0", System.Globalization.NumberStyles.HexNumber));
                        memStream.WriteByte(byte.Parse(time[0].ToString(), System.Globalization.NumberStyles.HexNumber));
                    }
                }
                else
                {
					// Example: "12:34:56" gives 0x12, 0x34, 0x56; an empty part writes 0.
					foreach (var t in time)
						if (string.IsNullOrEmpty(t)) memStream.WriteByte(byte.Parse("0", System.Globalization.NumberStyles.HexNumber));
						else memStream.WriteByte(byte.Parse(t, System.Globalization.NumberStyles.HexNumber));
                }
            }
            else
            {
                byte[] temp = (byte[])modbusItem.Value;
                // Byte 12 prints as "12" and parses as 0x12; a byte above 99 gives three digits,
                // which overflow a byte and throw.
                byte hours = byte.Parse(temp[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                byte minutes = byte.Parse(temp[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                byte seconds = byte.Parse(temp[2].ToString(), System.Globalization.NumberStyles.HexNumber);
                memStream.WriteByte(hours);
                memStream.WriteByte(minutes);
                memStream.WriteByte(seconds);
            }
        }
    }

}
