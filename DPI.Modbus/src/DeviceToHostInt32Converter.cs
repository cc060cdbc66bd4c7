using System;
using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Int32.
    /// </summary>
    public class DeviceToHostInt32Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostInt32Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostInt32Converter( IModbusDataSource dataSource )  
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
            // Four bytes, high byte first: 0x00 0x00 0x01 0x00 gives 256. The first byte becomes
            // the sign bit.
            Int32 readValue= 0;
            for (int i = 0; i < 4; i++)
            {
                readValue = (Int32)(readValue << 8);
                readValue = (Int32)(readValue | (byte)messageStream.ReadByte());
            }
            dataItem.Value = readValue;
        }
    }
}
