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
    public class DeviceToHostRTSUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostRTSUInt32Converter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostRTSUInt32Converter( IModbusDataSource dataSource )  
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
            byte[] bytes = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
            byte[] messageStreamBytes = messageStream.ToArray();

            #region RTS Specific Code
            // Modbus device is returning value in different order. e.g. if value = 65535, the device is returning
            // 0000FFFF Depending on how the device writes the value their value can be XXXXABCD. This means, we need
            // to swap the values.

            uint returnValue = 0;

            // Any length other than four leaves the value at 0.
            if(messageStreamBytes != null && messageStreamBytes.Length == 4)
            {
                var temp1 = messageStreamBytes.Take(2).ToArray();
                var temp2 = messageStreamBytes.Skip(2).Take(2).ToArray();

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(temp1);
                    Array.Reverse(temp2);
                }

                // The two reversals cancel on a little-endian host, so the four bytes are read
                // big-endian overall. For example 00 00 FF FF gives 65535.
                bytes = temp1.Concat(temp2).ToArray();

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }

                returnValue = BitConverter.ToUInt32(bytes, 0);
                #endregion
            }            

            dataItem.Value = returnValue;
        }
    }
}
