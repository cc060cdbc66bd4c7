/*
 * Writes an item value as a four-byte unsigned integer, most significant byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceUInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt32Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            // Negative or too-large values throw here, before any byte is written; 305419896 goes
            // out as 12 34 56 78.
            UInt32 tmpValue = System.Convert.ToUInt32(iconRS232Item.Value);
            memStream.WriteByte((byte)(tmpValue >> 24));
            memStream.WriteByte((byte)(tmpValue >> 16 & 0xFF));
            memStream.WriteByte((byte)(tmpValue >> 8 & 0xFF));
            memStream.WriteByte((byte)(tmpValue & 0xFF));
        }
    }
}
