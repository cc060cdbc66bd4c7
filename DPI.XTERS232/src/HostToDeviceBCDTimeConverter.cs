/*
 * Packs a time from an item value into three BCD bytes, seconds first, and appends them to the
 * caller's stream. Colon-separated text is split and each field packed with tens in the high
 * nibble and units in the low one. Any other value is taken as a byte array whose first three
 * entries become seconds, minutes and hours.
 */
using System;
using System.IO;
using System.Linq;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceBCDTimeConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        private string date1 = string.Empty;

        public HostToDeviceBCDTimeConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(XTERS232ItemValue XTERS232Item, ref MemoryStream memStream)
        {
            int value = 0;
            
            string strTimeVal = XTERS232Item.Value.ToString();
            byte mdSB, mdLSB;
            byte binSB;

            if (!string.IsNullOrEmpty(strTimeVal) && strTimeVal.Contains(":"))
            {
                // The fields are read from the end, so "13:45:09" is written as 0x09, 0x45, 0x13;
                // a third field must be present.
                string[] timeArray = strTimeVal.Split(':').ToArray();

                // second
                value = System.Convert.ToInt16(timeArray[2]);
                // Tens go in the high nibble, so 9 gives 0x09 and 59 gives 0x59.
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);

                // minute
                value = System.Convert.ToInt16(timeArray[1]);
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);

                // hour
                value = System.Convert.ToInt16(timeArray[0]);
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);
            }
            else
            {
                byte[] byteArray = (byte[])XTERS232Item.Value;
                // Each byte's decimal digits are reread as hex, so 45 becomes 0x45, the same BCD
                // form the text branch produces.
                byte curSec = byte.Parse(byteArray[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                byte curMin = byte.Parse(byteArray[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                byte curHour = byte.Parse(byteArray[2].ToString(), System.Globalization.NumberStyles.HexNumber);
                memStream.WriteByte(curSec);
                memStream.WriteByte(curMin);
                memStream.WriteByte(curHour);
            }
        }
    }
}
