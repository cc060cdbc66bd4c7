/*
 * Reads two bytes from the reply as a big-endian unsigned 16-bit value. Both overloads are
 * identical.
 */
using System;
using System.IO;

namespace SOLRELIO.FF
{
    public class DeviceToHostUInt16Converter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostUInt16Converter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref FFItemValue dataItem)
        {
            ushort returnValue = 0;
            for (int i = 0; i < 2; i++)
            {
                // Shift then OR: 0x12 then 0x34 gives 0x1234, which is 4660. Since there is no
                // sign, 0xFF, 0xFF gives 65535. An end-of-stream -1 is cast to 0xFF.
                returnValue <<= 8;
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem)
        {
            ushort returnValue = 0;
            for (int i = 0; i < 2; i++)
            {
                returnValue <<= 8;
                returnValue |= (byte)messageStream.ReadByte();
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
