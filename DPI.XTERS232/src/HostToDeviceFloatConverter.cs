using System;
using System.IO;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using System.Text;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts an XTERS232ItemValue Float value to a byte array for
    /// writing into the device EEPROM memory.
    /// </summary>
    public class HostToDeviceFloatConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceFloatConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        protected uint[] _FloatByteOrders;



        public override void Initialize()
        {
            // Each entry packs four source byte indexes, lowest byte first. 0x03020100 keeps
            // BitConverter order, and 0x00010203 reverses it.
            _FloatByteOrders = new uint[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
        }

        /// <summary>
        /// The index into _FloatByteOrders defaults to 0; Initialize must run before Convert, or
        /// the lookup fails on a null array.
        /// </summary>
        protected int _FloatByteOrder = 0;

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Converts an XTERS232ItemValue Float value to a byte
        /// array for writing into the device EEPROM memory.
        /// </summary>
        /// <param name="iconRS232Item">
        /// The XTERS232ItemValue to convert.
        /// </param>
        /// <param name="memStream">
        /// The output MemoryStream.
        /// </param>
        public void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream)
        {
            byte[] dataBytes = BitConverter.GetBytes(System.Convert.ToSingle(iconRS232Item.Value));

            uint validFloatByte = _FloatByteOrders[_FloatByteOrder];

            // With order 0x00010203, this emits dataBytes[3], [2], [1], [0], which on a
            // little-endian host is most significant byte first.
            memStream.WriteByte(dataBytes[(int)validFloatByte & 0xFF]);
            memStream.WriteByte(dataBytes[(int)(validFloatByte >> 8) & 0xFF]);
            memStream.WriteByte(dataBytes[(int)(validFloatByte >> 16) & 0xFF]);
            memStream.WriteByte(dataBytes[(int)(validFloatByte >> 24) & 0xFF]);
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }
        }

        #endregion
    }
}
