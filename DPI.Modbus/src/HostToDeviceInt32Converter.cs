using System;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device Int32 Convertor
    /// <summary>
    /// Converts a host 32-bit integer into big-endian device bytes
    /// </summary>
    public class HostToDeviceInt32Converter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceInt32Converter(IModbusDataSource dataSource)
            :base (dataSource)
        {
        }
        /// <summary>
        /// Writes the 32-bit value to the stream, high byte first
        /// </summary>
        /// <param name="modbusItem">The item holding the value</param>
        /// <param name="memStream">The stream to write to</param>
        public  void Convert ( ModbusItemValue modbusItem, ref  MemoryStream  memStream)
        {
            var value = System.Convert.ToInt32(modbusItem.Value);
            // The byte cast truncates the sign-extended shift. For example, 0x12345678 writes
            // 0x12, 0x34, 0x56, 0x78.
            memStream.WriteByte((byte)(value >> 24));
            memStream.WriteByte((byte)((value >> 16)& 0x000000FF));
            memStream.WriteByte((byte)((value >> 8) & 0x000000FF));
            memStream.WriteByte((byte)(value & 0x000000FF));
        }
    }
#endregion
}
