using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt16Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            // A value that is out of range or not numeric is dropped without any error, so this
            // field adds no bytes and the following fields move forward by two.
            try
            {
                UInt16 tmpValue = System.Convert.ToUInt16(iconRS232Item.Value);
                // Big-endian: 0x1234 goes out as 12 34.
                memStream.WriteByte((byte)(tmpValue >> 8));
                memStream.WriteByte((byte)(tmpValue & 0xFF));
            }
            catch (Exception)
            {

            }
        }
    }
}
