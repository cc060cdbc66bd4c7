using System;
using System.IO;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host UInt32.
    /// </summary>
    public class DeviceToHostUInt32BigEndianConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostUInt32BigEndianConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostUInt32BigEndianConverter( IModbusDataSource dataSource )  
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
            byte[] messageStreamBytes = messageStream.ToArray();
            uint returnValue = 0;

            // Any length other than four leaves the value at 0. Otherwise the bytes are read
            // big-endian: 00 00 01 00 gives 256.
            if (messageStreamBytes != null && messageStreamBytes.Length == 4)
            {
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(messageStreamBytes);
                }

                returnValue = BitConverter.ToUInt32(messageStreamBytes, 0);                
            }

            dataItem.Value = returnValue;
        }
    }
}
