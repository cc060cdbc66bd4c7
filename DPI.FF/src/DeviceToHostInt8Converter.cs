/*
 * Folds every byte of the reply into an int, most significant byte first, regardless of the stream
 * position. Both overloads do the same work.
 */
using System;
using System.Linq;
using System.IO;

namespace SOLRELIO.FF
{
    public class DeviceToHostInt8Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostInt8Converter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref FFItemValue dataItem)
        {
            // ToArray copies the whole buffer, including bytes already read. One byte 0x80 gives
            // 128, not -128. An empty buffer gives 0, and with more than four bytes only the last
            // four remain after shifting.
            byte[] returnBytes = messageStream.ToArray();
            int returnValue = 0;
            foreach (byte aByte in returnBytes)
            {
                returnValue <<= 8;
                returnValue |= aByte;
            }
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem)
        {
            byte[] returnBytes = messageStream.ToArray();
            int returnValue = 0;
            foreach (byte aByte in returnBytes)
            {
                returnValue <<= 8;
                returnValue |= aByte;
            }
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
