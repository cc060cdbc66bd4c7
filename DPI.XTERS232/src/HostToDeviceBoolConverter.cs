using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts an XTERS232ItemValue Boolean value to a byte array for
    /// writing into the device EEPROM memory.
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceBoolConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #region IHostToDeviceConverter Members
        /// <summary>
        /// Converts an XTERS232ItemValue Boolean value to a byte array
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
            // "1" and "0" are treated as booleans here because Convert.ToBoolean does not parse
            // those strings.
            if (iconRS232Item.Value.ToString() == "1" || iconRS232Item.Value.ToString() == "0")
            {
                Boolean value = iconRS232Item.Value.ToString() == "1" ? true : false;
                memStream.WriteByte(value == true ? (byte)0x1 : (byte)0x0);
            }
            else
            {
                memStream.WriteByte(System.Convert.ToBoolean(iconRS232Item.Value) == true ? (byte)0x1 : (byte)0x0);
            }
        }
        #endregion
    }
}
