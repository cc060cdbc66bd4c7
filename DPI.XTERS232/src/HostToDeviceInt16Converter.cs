using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>Converts an XTERS232ItemValue Int16 value to a byte array for writing into the device EEPROM memory.
    /// </summary>
    /// <remarks>
    /// An Int16 value is written as two 8-bit values (bytes),
    /// most significant byte first.
    /// </remarks>
    public class HostToDeviceInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt16Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Converts an XTERS232ItemValue Int16 value to a byte array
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
            Int16 value = System.Convert.ToInt16(iconRS232Item.Value);

            // Example: 0x1234 is written as 0x12 then 0x34, and -2 as 0xFF then 0xFE.
            memStream.WriteByte((byte)(value >> 8));
            memStream.WriteByte((byte)(value & 0xFF));
        }
    }
}
