using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Big-endian 24-bit read placed in an int without sign extension: 0xFF,0xFF,0xFF gives
    /// 16777215.
    /// </summary>
    public class DeviceToHostInt24Converter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostInt24Converter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            int returnValue = 0;
            for (int i = 0; i < 3; i++)
            {
                // Shifting before each OR leaves the first byte in bits 16 to 23.
                returnValue <<= 8;
                // Casting to byte means end of stream contributes 0xFF.
                returnValue |= (byte)messageStream.ReadByte();
            }
            // Values at or above 0x800000 stay positive: 0x80,0x00,0x00 gives 8388608, not
            // -8388608.
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // Consumes three bytes, most significant first.
            int returnValue = 0;
            for (int i = 0; i < 3; i++)
            {
                returnValue <<= 8;
                // A stream with no bytes left gives 16777215, the same as 0xFF,0xFF,0xFF.
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
