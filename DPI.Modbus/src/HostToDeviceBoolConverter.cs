using System;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device Bool Convertor

    
    /// <summary>
    /// Writes a coil value as two bytes: 0xFF 0x00 for true and 0x00 0x00 for false.
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter,IHostToDeviceConverter 
    {
       /// <summary>
       /// Creates the converter for the given data source
       /// </summary>
       /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceBoolConverter (IModbusDataSource dataSource)
            :  base (dataSource)
        {
        }
         /// <summary>
         /// Writes the boolean value to the stream as device bytes
         /// </summary>
         /// <param name="modbusItem">The item holding the value</param>
         /// <param name="memStream">The stream to write to</param>
        public  void Convert (ModbusItemValue modbusItem, ref MemoryStream  memStream)
        {
            // The strings "1" and "0" are handled first, because Convert.ToBoolean rejects them
            // and accepts only "True" or "False" (or numbers). A null Value throws here.
            if(modbusItem.Value.ToString().Equals("1") || modbusItem.Value.ToString().Equals("0"))
            {
                bool val = modbusItem.Value.ToString().Equals("1")? true :false;
                memStream.WriteByte(val ? (byte)0xFF : (byte)0x00);
            }
            else
            {
            memStream.WriteByte(System.Convert.ToBoolean(modbusItem.Value) ? (byte)0xFF : (byte)0x00);
            }
            // The trailing zero completes the two-byte value, whichever branch ran.
            memStream.WriteByte((byte)0x00);

        }
    }
#endregion
}
