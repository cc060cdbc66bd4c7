using System;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device Int24 Convertor
    /// <summary>
    /// Converts a host integer into three big-endian device bytes
    /// </summary>
    public class HostToDeviceInt24Converter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceInt24Converter(IModbusDataSource dataSource)
            :base (dataSource)
        {
        }
         /// <summary>
         /// Writes the lower 24 bits of the value to the stream, high byte first
         /// </summary>
         /// <param name="modbusItem">The item holding the value</param>
         /// <param name="memStream">The stream to write to</param>
        public  void Convert ( ModbusItemValue modbusItem , ref   MemoryStream  memStream)
        {
            // The top 8 bits are dropped without any check. For example, 0x01234567 writes 0x23,
            // 0x45, 0x67, and -1 writes 0xFF, 0xFF, 0xFF.
            var value = System.Convert.ToInt32(modbusItem.Value);
            memStream.WriteByte((byte)((value >> 16)& 0x00FF));
            memStream.WriteByte((byte)((value >> 8) & 0x00FF));
            memStream.WriteByte((byte)(value & 0x000000FF));
        }
    }
#endregion
}
