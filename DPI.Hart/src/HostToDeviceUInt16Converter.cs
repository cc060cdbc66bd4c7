using System;
using System.IO;


namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceUInt16Converter
    /// </summary>
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
		/// <summary>
        /// Constructor
		/// </summary>
		public HostToDeviceUInt16Converter(IHartDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// UInt16 Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        public void Convert(HartItemValue hartItem,ref MemoryStream memStream)
        {
            // Fractional values are rounded to the nearest integer, ties to even, so 2.5 writes
            // 0x00 0x02; a null Value writes 0x00 0x00.
            try
            {
                // Out-of-range or unparsable values are passed on to the caller as a configuration
                // error, and nothing is written.
                ushort uShortHostValue = System.Convert.ToUInt16(hartItem.Value);
                // High byte first: 0x1234 is written as 0x12, 0x34.
                memStream.WriteByte((byte)(uShortHostValue >> 8));
                memStream.WriteByte((byte)(uShortHostValue & 0xff));
            }
            catch (Exception e)
            {
                throw new SOLRELIO.Definitions.ConfigurationException(e.Message, e);
            }
        }

        /// <summary>
        /// UInt16 Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>
        public void Convert( ModbusOverHartItemValue modbusOverHartItem,ref MemoryStream memStream)
        {
            // Same rounding, error handling and byte order as the HartItemValue overload.
            try
            {
                ushort uShortHostValue = System.Convert.ToUInt16(modbusOverHartItem.Value);
                memStream.WriteByte((byte)(uShortHostValue >> 8));
                memStream.WriteByte((byte)(uShortHostValue & 0xff));
            }
            catch (Exception e)
            {
                throw new SOLRELIO.Definitions.ConfigurationException(e.Message, e);
            }
        }

        #endregion
    }
}
