/*
 * Encodes a date string that holds a "/" as two packed BCD bytes, with each two-digit number's
 * tens in the high nibble and units in the low nibble; a string without "/" writes nothing to the
 * stream.
 */
using System;
using System.Linq;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class HostToDeviceBCDDateConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        private string date1 = string.Empty;
        public HostToDeviceBCDDateConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            string[] numDate = null;
            byte temp1 = 0x00;
            byte temp2 = 0x00;
            byte temp = 0x00;

            string date1 = modbusItem.Value.ToString();

            // If date contains "/" find it out
            if (date1.Contains("/"))
            {
                //To Split based on /
                numDate = date1.Split('/').ToArray();

                // Example: "05/12" writes the part after "/" first, as 0x12, then the part before
                // it, as 0x05.
                if (numDate[0] != string.Empty)
                {
                    short value1 = System.Convert.ToInt16(numDate[1]);
                    // Tens go to temp1 and units to temp2, so 12 becomes (1 << 4) | 2 = 0x12.
                    temp1 = System.Convert.ToByte(value1 / 10);
                    temp2 = System.Convert.ToByte(value1 % 10);
                    temp = System.Convert.ToByte((temp1 << 4) | temp2);
                    memStream.WriteByte(temp);
                    short value2 = System.Convert.ToInt16(numDate[0]);
                    temp1 = System.Convert.ToByte(value2 / 10);
                    temp2 = System.Convert.ToByte(value2 % 10);
                    temp = System.Convert.ToByte((temp1 << 4) | temp2);
                    memStream.WriteByte(temp);
                }
                // For day/month
                else
                {
                    // Take month and convert that into BCD
                    short value1 = System.Convert.ToInt16(numDate[1].Substring(0, 2));
                    // Example: "/1225" takes "12" as the month, written as 0x12, then "25" as the
                    // day, written as 0x25; the part after "/" needs at least four characters or
                    // Substring throws.
                    temp1 = System.Convert.ToByte(value1 / 10);
                    temp2 = System.Convert.ToByte(value1 % 10);
                    temp = System.Convert.ToByte((temp1 << 4) | temp2);
                    memStream.WriteByte(temp);
                    // Take day and convert all of them to BCD.
                    short value2 = System.Convert.ToInt16(numDate[1].Substring(2, 2)); // take day and convert into BCD
                    temp1 = System.Convert.ToByte(value2 / 10);
                    temp2 = System.Convert.ToByte(value2 % 10);
                    temp = System.Convert.ToByte((temp1 << 4) | temp2);
                    memStream.WriteByte(temp);
                }
            }
        }
    }
}
