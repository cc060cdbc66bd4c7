using System;
using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Int16.
    /// </summary>
    public class DeviceToHostInt16Converter:DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostInt16Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostInt16Converter( IModbusDataSource dataSource )  
            : base( dataSource )
        {
        }

        /// <summary>
        /// Converts the device value to host value.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // Two bytes, high byte first: 0xFF 0xFE gives -2.
            Int16 readValue = 0;
            for (int i = 0; i < 2; i++)
            {
                readValue = (Int16)(readValue << 8);
                // The byte is OR'd in as returned by ReadByte without a byte cast, so -1 at end of
                // stream sets every bit.
                readValue = (Int16)(readValue | (Int16)messageStream.ReadByte());
            }
            dataItem.Value = readValue;
           
        }
    }
}
