/*
 * Writes an item value as a four-byte signed integer, most significant byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt32Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            Int32 tmpValue = System.Convert.ToInt32(iconRS232Item.Value);
            // Example: 0x12345678 gives 12 34 56 78; for negatives the byte casts keep the
            // two's-complement bits, so -1 gives FF FF FF FF.
            memStream.WriteByte((byte)(tmpValue >> 24));
            memStream.WriteByte((byte)(tmpValue >> 16 & 0xFF));
            memStream.WriteByte((byte)(tmpValue >> 8 & 0xFF));
            memStream.WriteByte((byte)(tmpValue & 0xFF));
        }

    }
}
