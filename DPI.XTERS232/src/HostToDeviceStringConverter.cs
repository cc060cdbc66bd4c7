/*
 * Encodes an item value as code page 437 text and pads it with spaces to the item's Tag length.
 */
using System.IO;
using System.Text;


namespace SOLRELIO.XTERS232
{
    public class HostToDeviceStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceStringConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            byte[] tmpValue = Encoding.GetEncoding("437").GetBytes(System.Convert.ToString(iconRS232Item.Value));
            memStream.Write(tmpValue, 0, tmpValue.Length);

            // Text shorter than Tag.Length is filled out with 0x20, so "AB" with length 5 becomes
            // 41 42 20 20 20; longer text is written whole, not cut.
            if (tmpValue.Length < iconRS232Item.Tag.Length)
            {
                for (int i = tmpValue.Length; i < iconRS232Item.Tag.Length; i++)
                {
                    memStream.WriteByte(0x20);
                }
            }
        }
    }
}
