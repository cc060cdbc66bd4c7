using System;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device Int16 Convertor
    /// <summary>
    /// Converts a host 16-bit integer into big-endian device bytes
    /// </summary>
    public class HostToDeviceInt16Converter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceInt16Converter (IModbusDataSource dataSource)
            :base (dataSource)
        {
        }
         /// <summary>
         /// Writes the 16-bit value to the stream, high byte first
         /// </summary>
         /// <param name="modbusItem">The item holding the value</param>
         /// <param name="memStream">The stream to write to</param>
        public  void Convert (ModbusItemValue modbusItem ,ref MemoryStream  memStream)
        {
            // Throws OverflowException outside the range -32768 to 32767. For example, 0x1234 is
            // written as 0x12, 0x34.
            var value = System.Convert.ToInt16(modbusItem.Value);
            // The arithmetic shift keeps the sign, and the byte cast keeps only the low 8 bits. So
            // -2 (0xFFFE) writes 0xFF, 0xFE.
            memStream.WriteByte((byte)(value >> 8));
            memStream.WriteByte((byte)(value & 0x00FF));
         }
    }
#endregion
}
