/*
 * Writes a host value as three big-endian bytes, high byte first, in both overloads. The value is
 * read as a 32-bit int and its top byte is dropped without a range check, so values outside the
 * 24-bit range lose their high bits.
 */
using System;
using System.IO;


namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceInt24Converter
    /// </summary>
    public class HostToDeviceInt24Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceInt24Converter(IHartDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Int24 Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        public void Convert(HartItemValue hartItem,ref MemoryStream memStream)
        {	
            int int24Value = System.Convert.ToInt32(hartItem.Value);                        
            // Example: 0x123456 writes 12 34 56; -1 writes FF FF FF; 0x01000005 writes 00 00 05.
            memStream.WriteByte((byte)((int24Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int24Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int24Value & 0xff));
        }

        /// <summary>
        /// Int24 Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem,ref MemoryStream memStream)
        {            
            int int24Value = System.Convert.ToInt32(modbusOverHartItem.Value);
            memStream.WriteByte((byte)((int24Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int24Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int24Value & 0xff));
        }

        #endregion
    }
}
