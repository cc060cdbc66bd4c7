using System;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device Byte Convertor
    /// <summary>
    /// Converts a host byte value into device bytes
    /// </summary>
    public class HostToDeviceByteConverter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceByteConverter ( IModbusDataSource dataSource)
            :base (dataSource)
        {
        }
         /// <summary>
         /// Writes the byte value to the stream
         /// </summary>
         /// <param name="modbusItem">The item holding the value</param>
         /// <param name="memStream">The stream to write to</param>
        public void Convert ( ModbusItemValue  modbusItem, ref MemoryStream  memStream)
        {
            // Throws OverflowException for values outside 0 to 255, and a single byte is written.
            memStream.WriteByte(System.Convert.ToByte(modbusItem.Value));
        }
    }
#endregion
}
