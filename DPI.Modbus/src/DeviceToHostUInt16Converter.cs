using System;
using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host UInt16.
    /// </summary>
    public class DeviceToHostUInt16Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostUInt16Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostUInt16Converter( IModbusDataSource dataSource )  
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
            // Two bytes, high byte first: 0x01 0x00 gives 256.
            UInt16 readValue = 0;
            for (int i = 0; i < 2; i++)
            {
                readValue = (UInt16)(readValue << 8);
                readValue = (UInt16)(readValue | (byte)messageStream.ReadByte());
            }
            dataItem.Value = readValue;
        }
    }

}
