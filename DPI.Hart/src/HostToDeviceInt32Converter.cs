/*
 * Writes a host value as a signed 32-bit integer in four big-endian bytes, high byte first, in
 * both overloads. Convert.ToInt32 throws OverflowException for values outside the Int32 range
 * before any byte is written.
 */
using System;
using System.IO;


namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceInt32Converter
    /// </summary>
    public class HostToDeviceInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {        
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceInt32Converter(IHartDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Int32 Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        public void Convert( HartItemValue hartItem,ref MemoryStream memStream)
        {
            int int32Value = System.Convert.ToInt32(hartItem.Value);
            // Each shift moves one byte into the low 8 bits, and the mask drops the rest,
            // including sign bits from the arithmetic shift. Example: 0x12345678 writes 12 34 56
            // 78; -2 writes FF FF FF FE.
            memStream.WriteByte((byte)((int32Value >> 24) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int32Value & 0xff));
        }

        /// <summary>
        /// Int32 Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream)
        {
            int int32Value = System.Convert.ToInt32(modbusOverHartItem.Value);
            memStream.WriteByte((byte)((int32Value >> 24) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int32Value & 0xff));
        }

        #endregion
    }
}
