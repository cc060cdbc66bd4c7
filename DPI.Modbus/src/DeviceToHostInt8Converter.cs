/*
 * Turns all bytes of the stream into one Int32, reading the first byte as most significant.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Class for DeviceToHostInt8Converter
    /// </summary>
    public class DeviceToHostInt8Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Constructor of DeviceToHostInt8Converter
        /// </summary>
        public DeviceToHostInt8Converter( IModbusDataSource dataSource )
            : base(dataSource )
        {
        }
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="messageStream"></param>
        /// <param name="dataItem"></param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // ToArray copies the whole buffer whatever the stream position, so all bytes are used.
            byte[] bytes = messageStream.ToArray();
            Int32 readValue = 0;
            foreach (var bteVal in bytes)
            {
                // For example, 01 02 gives 0x0102 = 258. With more than four bytes, the earliest
                // ones are shifted out.
                readValue = (Int32)(readValue << 8);
                readValue = (Int32)(readValue | bteVal);
            }
            dataItem.Value = readValue;
        }
    }
}
