using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Big-endian signed 16-bit read: 0xFF,0xFE gives -2.
    /// </summary>
    public class DeviceToHostInt16Converter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostInt16Converter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            short returnValue = 0;
            for (int i = 0; i < 2; i++)
            {
                // Shifting before each OR puts the first byte in the high half, and the compound
                // assignment drops bits above 16.
                returnValue <<= 8;
                // Casting the read to short keeps -1 at end of stream, which would set every bit.
                returnValue |= (short)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // Consumes two bytes, high byte first.
            short returnValue = 0;
            for (int i = 0; i < 2; i++)
            {
                returnValue <<= 8;
                // A byte of 0x80 or above stays positive after the cast, so the sign comes only
                // from the shift into the high half.
                returnValue |= (short)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
