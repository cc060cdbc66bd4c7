using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads one byte; at end of stream the -1 casts to 255.
    /// </summary>
    public class DeviceToHostByteConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostByteConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        /// <summary>
        /// Consumes exactly one byte from the current position.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            // There is no end-of-stream check, so a real 0xFF and an exhausted stream both give
            // 255.
            byte returnValue = (byte)messageStream.ReadByte();
            dataItem.Value = returnValue;
        }

        #endregion

        #region IDeviceToHostConverter Members


        /// <summary>
        /// Same single-byte read for Modbus-over-HART.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            byte returnValue = (byte)messageStream.ReadByte();
            dataItem.Value = returnValue;
        }

        #endregion
    }
}
