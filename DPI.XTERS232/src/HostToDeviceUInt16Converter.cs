using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Two-byte unsigned field: 65535, the largest accepted value, goes out as FF FF.
    /// </summary>
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt16Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            // A value that is out of range or not numeric raises an error, so this
            // field is never written short and the following fields keep their place.
            try
            {
                UInt16 tmpValue = System.Convert.ToUInt16(iconRS232Item.Value);
                // Big-endian: 0x1234 goes out as 12 34.
                memStream.WriteByte((byte)(tmpValue >> 8));
                memStream.WriteByte((byte)(tmpValue & 0xFF));
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
