/*
 * Turns a date held in an item value into three packed BCD bytes and appends them to the caller's
 * stream. Slash-separated text is split and packed field by field. Text in dd-MMM-yyyy form is
 * parsed with en-US month names. Any other value is taken as a byte array. Each number goes into
 * one byte, tens in the high nibble and units in the low one, so only 0 to 99 fit.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceBCDDateConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        private string date1 = string.Empty;

        public HostToDeviceBCDDateConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(XTERS232ItemValue XTERS232Item, ref MemoryStream memStream)
        {
            string[] dateArray = null;
            int value = 0;
            byte mdSB, mdLSB;
            byte binSB;

            string strDateVal = XTERS232Item.Value.ToString();

            if (!string.IsNullOrEmpty(strDateVal) && strDateVal.Contains("/"))
            {
                dateArray = strDateVal.Split('/').ToArray();

                // The second slash field is written before the first, so "07/15/2024" comes out as
                // 0x15, then 0x07, then 0x24.
                value = System.Convert.ToInt16(dateArray[1]);
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                // Packing example: 15 gives tens 1 and units 5, so (1 << 4) | 5 = 0x15.
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);

                value = System.Convert.ToInt16(dateArray[0]);
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);

                // Only the third and fourth characters of the year field are kept, so "2024"
                // becomes 24; the field needs at least four characters.
                string year = dateArray[2].Substring(2, 2);
                value = System.Convert.ToInt16(year);
                mdSB = System.Convert.ToByte(value / 10);
                mdLSB = System.Convert.ToByte(value % 10);
                binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                memStream.WriteByte(binSB);
            }
            else
            {
                DateTime date;

                // Example: "05-Mar-2024" yields the bytes 0x05, 0x03, 0x24 in day, month, year
                // order.
                if (DateTime.TryParseExact(strDateVal, "dd-MMM-yyyy", CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out date))
                {
                    value = date.Day;
                    mdSB = System.Convert.ToByte(value / 10);
                    mdLSB = System.Convert.ToByte(value % 10);
                    binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                    memStream.WriteByte(binSB);

                    value = date.Month;
                    mdSB = System.Convert.ToByte(value / 10);
                    mdLSB = System.Convert.ToByte(value % 10);
                    binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                    memStream.WriteByte(binSB);

                    string year = date.Year.ToString().Substring(2, 2);
                    value = System.Convert.ToInt16(year);
                    mdSB = System.Convert.ToByte(value / 10);
                    mdLSB = System.Convert.ToByte(value % 10);
                    binSB = System.Convert.ToByte((mdSB << 4) | mdLSB);
                    memStream.WriteByte(binSB);
                }
                else
                {
                    byte[] byteArray = (byte[])XTERS232Item.Value;
                    // Printing each byte in decimal and reading those digits back as hex turns a
                    // plain value into its BCD form, so 25 becomes "25" and then 0x25; the array
                    // must hold at least three bytes, taken as day, month and year.
                    byte curDate = byte.Parse(byteArray[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                    byte curMonth = byte.Parse(byteArray[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                    byte curYear = byte.Parse(byteArray[2].ToString(), System.Globalization.NumberStyles.HexNumber);
                    memStream.WriteByte(curDate);
                    memStream.WriteByte(curMonth);
                    memStream.WriteByte(curYear);
                }
            }
        }
    }
}
