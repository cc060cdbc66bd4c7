using System;

using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Byte.
    /// </summary>
    public class DeviceToHostByteConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostByteConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostByteConverter( IModbusDataSource dataSource )  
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
            // Takes a single byte; at end of stream the -1 is cast to 255.
            byte readData = (byte)messageStream.ReadByte();
            dataItem.Value = readData;
        }
    }


}
