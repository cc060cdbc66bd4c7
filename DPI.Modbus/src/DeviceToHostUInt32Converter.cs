using System;
using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host UInt32.
    /// </summary>
    public class DeviceToHostUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostUInt32Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostUInt32Converter( IModbusDataSource dataSource )  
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
            // Four bytes, high byte first: 0xFF 0xFF 0xFF 0xFF gives 4294967295.
            UInt32 readValue = 0;
            for (int i = 0; i < 4; i++)
            {
                readValue = (UInt32)(readValue << 8);
                readValue = (UInt32)(readValue | (byte)messageStream.ReadByte());
            }
            dataItem.Value = readValue;
        }
    }
}
