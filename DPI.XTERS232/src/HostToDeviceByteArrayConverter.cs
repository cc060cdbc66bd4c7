/*
 * Appends a byte-array item value to the caller's stream exactly as given, with no length prefix
 * or padding.
 */
using System.IO;

namespace SOLRELIO.XTERS232
{
    public class HostToDeviceByteArrayConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceByteArrayConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            byte[] byteArray = iconRS232Item.Value as byte[];
            // Any value that is not a byte array, null included, writes nothing.
            if (byteArray != null)
            {
                memStream.Write(byteArray, 0, byteArray.Length);
            }
        }

    }

}
