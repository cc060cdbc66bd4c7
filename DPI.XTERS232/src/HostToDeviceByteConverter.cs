using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts an XTERS232ItemValue Byte value to a byte array for
    /// writing into the device EEPROM memory.
    /// </summary>
    /// <remarks>
    /// A Byte value is written as a single 8-bit value
    /// (byte), that requires no transformation.
    /// </remarks>
    public class HostToDeviceByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region Constructor

        public HostToDeviceByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #endregion

        #region IHostToDeviceConverter Members

        /// <summary>Converts an XTERS232ItemValue Byte value to a byte array value for writing into the device EEPROM memory.
        /// </summary>
        /// <param name="iconRS232Item">
        /// The XTERS232ItemValue to convert.
        /// </param>
        /// <param name="memStream">
        /// The output MemoryStream.
        /// </param>
        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            // Values outside 0 to 255 throw an OverflowException instead of being truncated.
            memStream.WriteByte(System.Convert.ToByte(iconRS232Item.Value));
        }
        #endregion
    }
}
