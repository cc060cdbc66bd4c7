using System;

using System.IO;


using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Double.
    /// </summary>
    public class DeviceToHostDoubleConverter:DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostDoubleConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostDoubleConverter( IModbusDataSource dataSource )  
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
            // Eight bytes, most significant first, stored back to front so that BitConverter
            // decodes them on a little-endian host.
            byte[] buffer = new byte[8];
            int index = 7;
            for (int i = 0; i < 8; i++)
            {
                buffer[index--] = (byte)messageStream.ReadByte();
            }
            dataItem.Value = BitConverter.ToDouble(buffer, 0);
        }
    }
}
