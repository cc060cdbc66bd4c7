using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Big-endian signed 32-bit read: 0x00,0x00,0x01,0x00 gives 256.
    /// </summary>
    public class DeviceToHostInt32Converter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostInt32Converter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        /// <summary>
        /// Reads from the stream's current position and advances it by four bytes; the caller must
        /// position the stream first.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            int returnValue = 0;
            for (int i = 0; i < 4; i++)
            {
                // The shift can reach the sign bit, so 0xFF,0xFF,0xFF,0xFE gives -2, not
                // 4294967294.
                returnValue <<= 8;
                // Casting to byte means end of stream contributes 0xFF.
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // Consumes four bytes, most significant first.
            int returnValue = 0;
            for (int i = 0; i < 4; i++)
            {
                returnValue <<= 8;
                // Here too, a read past the end of the stream contributes 0xFF.
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
