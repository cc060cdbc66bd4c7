using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts an XTERS232ItemValue Int24 value to a byte array for
    /// writing into the device EEPROM memory.
    /// </summary>
    public class HostToDeviceInt24Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt24Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #region IHostToDeviceConverter Members

        /// <summary>
        /// Converts an XTERS232ItemValue Int24 value to a byte array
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
            Int32 value = System.Convert.ToInt32(iconRS232Item.Value);

            // Bits above 23 are dropped. Example: 0x123456 is written as 0x12, 0x34, 0x56, and -1
            // as FF FF FF.
            memStream.WriteByte((byte)((value >> 16) & 0xff));
            memStream.WriteByte((byte)((value >> 8) & 0xff));
            memStream.WriteByte((byte)(value & 0xFF));
        }
        #endregion
    }
}
