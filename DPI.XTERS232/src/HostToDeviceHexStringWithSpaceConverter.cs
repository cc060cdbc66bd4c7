/*
 * Parses a hex string that may contain spaces and appends the bytes it spells out to the caller's
 * stream.
 */
using System.IO;


namespace SOLRELIO.XTERS232
{
    public class HostToDeviceHexStringWithSpaceConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceHexStringWithSpaceConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            string hex = System.Convert.ToString(iconRS232Item.Value);

            if (!string.IsNullOrEmpty(hex))
            {
                // Spaces are dropped before the digits are paired, so "0A 1B" and "0A1B" both give
                // 0x0A, 0x1B.
                var hexStr = hex.Replace(" ", "");
                int queryLength = hexStr.Length;
                byte[] bytes = new byte[queryLength / 2];
                for (int i = 0; i < queryLength; i = i + 2)
                {
                    bytes[i / 2] = System.Convert.ToByte(hexStr.Substring(i, 2), 16);
                }
                // The stream is written only after every pair has parsed, so a bad digit throws
                // with nothing appended.
                memStream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
