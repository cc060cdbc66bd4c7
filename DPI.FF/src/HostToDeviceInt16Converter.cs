using System;
using System.IO;

namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceInt16Converter
    /// </summary>
    public class HostToDeviceInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceInt16Converter(IFFDataSource dataSource) 
            : base(dataSource)
        {
        }

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Int16 Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        public void Convert(FFItemValue ffItem,ref MemoryStream memStream)
        {
            // Values outside -32768 to 32767 make Convert.ToInt16 throw OverflowException, and no
            // byte is written.
            short shortHostValue = System.Convert.ToInt16(ffItem.Value);
            // Big-endian, high byte first. Example: -2 (0xFFFE) writes FF FE.
            memStream.WriteByte((byte)(shortHostValue >> 8));
            memStream.WriteByte((byte)(shortHostValue & 0xff));
        }

        /// <summary>
        /// Int16 Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem, ref MemoryStream memStream)
        {
            // Same two-byte big-endian layout and range as the FFItemValue overload.
            short shortHostValue = System.Convert.ToInt16(modbusOverFFItem.Value);
            memStream.WriteByte((byte)(shortHostValue >> 8));
            memStream.WriteByte((byte)(shortHostValue & 0xff));
        }        

        #endregion
    }
}
