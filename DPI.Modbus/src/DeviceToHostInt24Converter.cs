using System;

using System.IO;


using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Int24.
    /// </summary>
    public class DeviceToHostInt24Converter:DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostInt24Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostInt24Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Converts the device value to host value.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // Three bytes, high byte first, into the low 24 bits with no sign extension: 0xFF 0xFF
            // 0xFF gives 16777215, not -1.
            Int32 readValue = 0;
            for (int i = 0; i < 3; i++)
            {
                readValue = (Int32)(readValue << 8);
                readValue = (Int32)(readValue | (byte)messageStream.ReadByte());
            }
            dataItem.Value = readValue;
        }
    }
}
