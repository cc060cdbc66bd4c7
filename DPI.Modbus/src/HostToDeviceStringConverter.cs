using System;
using System.Text;
using System.IO;

namespace SOLRELIO.Modbus
{
#region Host to Device String Convertor
    /// <summary>
    /// Converts a host string into ASCII device bytes
    /// </summary>
    public class HostToDeviceStringConverter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceStringConverter (IModbusDataSource dataSource)
            : base(dataSource)
        {
        }
      
        /// <summary>
        /// Writes the string as ASCII bytes to the stream, padded to the tag length.
        /// </summary>
        /// <param name="modbusItem">The item holding the value</param>
        /// <param name="memStream">The stream to write to</param>
        public  void Convert ( ModbusItemValue  modbusItem , ref  MemoryStream  memStream)
        {
            // ASCIIEncoding replaces non-ASCII characters with '?'. A null Value becomes an empty
            // string and writes nothing here.
            byte[] Bytevalue = (new System.Text.ASCIIEncoding()).GetBytes( System.Convert .ToString( modbusItem.Value));
            // Registers are two bytes wide, so odd lengths are padded to even.
            if (Bytevalue.Length % 2 != 0)
            {
                byte[] tempArray = new byte[Bytevalue.Length + 1];
                for (int i = 0; i < tempArray.Length; i++)
                {
                    tempArray[i] = 0x20; //space
                }
                // Copies all but the last character and moves that last character to the final
                // slot, leaving a space before it. For example, "ABC" becomes "AB C", not "ABC ".
                Array.Copy(Bytevalue, tempArray, Bytevalue.Length-1);
                tempArray[tempArray.Length-1] = Bytevalue[Bytevalue.Length-1];
                Bytevalue = tempArray;
            }

            memStream.Write(Bytevalue, 0, Bytevalue.Length);
            // Zero bytes pad the output up to Tag.Length. A longer string is written in full and
            // is not truncated.
            if (Bytevalue.Length < modbusItem.Tag.Length)
            {
                for (int i = Bytevalue.Length; i < modbusItem.Tag.Length; i++)
                {
                    memStream.WriteByte((byte)0);
                }
            }
        }
    }
#endregion
}
