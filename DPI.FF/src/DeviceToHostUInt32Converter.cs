/*
 * Reads four bytes from the reply as a big-endian unsigned 32-bit value. Both overloads are
 * identical.
 */
using System;
using System.IO;

namespace SOLRELIO.FF
{
    public class DeviceToHostUInt32Converter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostUInt32Converter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref FFItemValue dataItem)
        {
            UInt32 returnValue = 0;
            for (int i = 0; i < 4; i++)
            {
                // Each byte enters at the low end and moves up eight bits per pass. So 0x00, 0x01,
                // 0x00, 0x00 gives 65536, and four 0xFF bytes give 4294967295.
                returnValue <<= 8;
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem)
        {
            UInt32 returnValue = 0;
            for (int i = 0; i < 4; i++)
            {
                returnValue <<= 8;
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
