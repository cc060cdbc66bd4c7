/*
 * Writes a host value as a signed 16-bit big-endian pair, high byte first, in both overloads.
 * Convert.ToInt16 throws OverflowException for values outside -32768 to 32767 before anything is
 * written.
 */
using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceInt16Converter
    /// </summary>
    public class HostToDeviceInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceInt16Converter(IHartDataSource dataSource) 
            : base(dataSource)
        {
        }

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Int16 Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        public void Convert(HartItemValue hartItem,ref MemoryStream memStream)
        {
            short shortHostValue = System.Convert.ToInt16(hartItem.Value);
            // Example: 0x1234 writes 12 34. For -2 the arithmetic shift gives -1, and the cast
            // keeps its low byte 0xFF, so the output is FF FE.
            memStream.WriteByte((byte)(shortHostValue >> 8));
            memStream.WriteByte((byte)(shortHostValue & 0xff));
        }

        /// <summary>
        /// Int16 Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream)
        {
            short shortHostValue = System.Convert.ToInt16(modbusOverHartItem.Value);
            memStream.WriteByte((byte)(shortHostValue >> 8));
            memStream.WriteByte((byte)(shortHostValue & 0xff));
        }        

        #endregion
    }
}
