/*
 * Reads eight bytes from the reply as a big-endian IEEE 754 double. Both overloads are identical
 * apart from the item type.
 */
using System;
using System.IO;

namespace SOLRELIO.FF
{
    public class DeviceToHostDoubleConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostDoubleConverter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref FFItemValue dataItem)
        {
            byte[] dataBytes = new byte[8];
            int index = 7;

            // Bytes are stored from the last slot backwards, so the first byte read becomes the
            // most significant. This ordering suits BitConverter on a little-endian host. If fewer
            // than eight bytes remain, the cast of -1 leaves 0xFF in the remaining slots.
            for (int i = 0; i < 8; i++)
            {
                dataBytes[index--] = (byte)messageStream.ReadByte();
            }

            dataItem.Value = BitConverter.ToDouble(dataBytes, 0);
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem)
        {
            byte[] dataBytes = new byte[8];
            int index = 7;

            for(int i = 0; i < 8; i++)
            {
                dataBytes[index--] = (byte)messageStream.ReadByte();
            }

            dataItem.Value = BitConverter.ToDouble(dataBytes, 0);
        }

        #endregion
    }
}
