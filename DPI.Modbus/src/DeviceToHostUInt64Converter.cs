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
                // The stream must hold eight bytes from its position. At end of stream ReadByte
                // returns -1, which the cast turns into 0xFF.
                buffer[i] = (byte)(messageStream.ReadByte());
            }
            // The register order is reversed and the two bytes of each register are swapped, for
            // a little-endian decode. For example 00 00 00 00 00 00 00 01 gives 0x0000000000000001
            // = 1.
            reverseBuffer[0] = buffer[7];
            reverseBuffer[1] = buffer[6];
            reverseBuffer[2] = buffer[5];
            reverseBuffer[3] = buffer[4];
            reverseBuffer[4] = buffer[3];
            reverseBuffer[5] = buffer[2];
            reverseBuffer[6] = buffer[1];
            reverseBuffer[7] = buffer[0];

            // BitConverter uses host byte order, so the reversed copy decodes the stream high byte
            // first only on a little-endian host.
            returnValue = BitConverter.ToUInt64(reverseBuffer, 0);

            // The stream is left eight bytes further on.
            dataItem.Value = returnValue;
        }
    }
}
