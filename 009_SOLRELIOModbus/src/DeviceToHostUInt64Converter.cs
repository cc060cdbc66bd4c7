using System;
using System.IO;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host UInt64.
    /// </summary>
    public class DeviceToHostUInt64Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostUInt64Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostUInt64Converter( IModbusDataSource dataSource )  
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
            UInt64 returnValue = 0;
            byte[] buffer = new byte[8];
            byte[] reverseBuffer = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                buffer[i] = (byte)(messageStream.ReadByte());
            }
            // The register order is reversed while each register keeps its two bytes as sent, for
            // a little-endian decode. For example 00 01 00 00 00 00 00 00 gives 0x0000000000000100
            // = 256.
            reverseBuffer[0] = buffer[6];
            reverseBuffer[1] = buffer[7];
            reverseBuffer[2] = buffer[4];
            reverseBuffer[3] = buffer[5];
            reverseBuffer[4] = buffer[2];
            reverseBuffer[5] = buffer[3];
            reverseBuffer[6] = buffer[0];
            reverseBuffer[7] = buffer[1];

            returnValue = BitConverter.ToUInt64(reverseBuffer, 0);

            dataItem.Value = returnValue;
        }
    }
}
