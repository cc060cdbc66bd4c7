using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts an XTERS232ItemValue signed byte value to a byte array for
    /// writing into the device EEPROM memory.
    /// </summary>
    /// <remarks>
    /// The value is written as a single 8-bit value (byte).
    /// </remarks>
    public class HostToDeviceSByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceSByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }


        /// <summary>
        /// Converts an XTERS232ItemValue signed byte value to a byte array
        /// value for writing into the device EEPROM memory.
        /// </summary>
        /// <param name="iconRS232Item">
        /// The XTERS232ItemValue to convert.
        /// </param>
        /// <param name="memStream">
        /// The output MemoryStream.
        /// </param>
        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            // Parsed as Int16 and cast down, so -1 becomes 0xFF, while 200 passes through as 0xC8
            // without a range check.
            Int16 value = System.Convert.ToInt16(iconRS232Item.Value);
            memStream.WriteByte((byte)value);
        }
    }
}
