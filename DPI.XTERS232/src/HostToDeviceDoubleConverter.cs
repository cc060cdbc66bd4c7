/*
 * Writes a numeric item value as an eight-byte IEEE 754 double.
 */
using System;
using System.IO;
using System.Linq;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceDoubleConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            byte[] bytes = BitConverter.GetBytes(System.Convert.ToDouble(iconRS232Item.Value));
            // BitConverter yields the machine's byte order, little-endian on common hardware, so
            // reversing puts the most significant byte first there: 1.0 goes out as 3F F0 00 00 00
            // 00 00 00.
            byte[] byteList = bytes.Reverse().ToArray();

            foreach (byte byteValue in byteList)
            {
                memStream.WriteByte(byteValue);
            }
        }
    }
}
