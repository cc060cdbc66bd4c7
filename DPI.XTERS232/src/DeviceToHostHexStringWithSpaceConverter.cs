using SOLRELIO.Common;
using System;
using System.IO;
using System.Text;

namespace SOLRELIO.XTERS232
{
    /// <summary>XTERS232 device to host hexadecimal string with space converter. </summary>
    public class DeviceToHostHexStringWithSpaceConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        /// <summary>Initializes a new instance of the
        /// <see cref="DeviceToHostHexStringWithSpaceConverter"/> class.</summary>
        /// <param name="dataSource">Source for the data.</param>
        public DeviceToHostHexStringWithSpaceConverter(IXTERS232DataSource dataSource) : base(dataSource)
        { }

        /// <summary>Converts the given value from device specific data type to host specific data type.</summary>
        /// <param name="memoryStream">Stream containing the message.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream memoryStream, ref XTERS232ItemValueResult dataItem)
        {
            // An empty or null stream leaves hexValue empty, and that maps to a null Value rather
            // than "".
            string hexValue = string.Empty;
            if (memoryStream != null)
            {
                // ToArray copies every written byte, whatever the stream position.
                byte[] responseData = memoryStream.ToArray();
                StringBuilder hexString = new StringBuilder(responseData.Length * 2);
                // Bytes keep stream order, with the first byte leftmost.
                foreach (byte t in responseData)
                {
                    // Each byte becomes two lowercase digits plus a space, e.g. 0A FF gives "0a ff
                    // ". The trailing space is trimmed and the text upper-cased below, giving "0A
                    // FF".
                    hexString.AppendFormat("{0:x2} ", t);
                }
                hexValue = System.Convert.ToString(hexString);
            }

            // Trim removes only the space left after the last byte. Upper-casing can only change
            // the letters a to f.
            dataItem.Value = string.IsNullOrEmpty(hexValue) ? null : hexValue.Trim().ToUpper();
        }
    }
}
