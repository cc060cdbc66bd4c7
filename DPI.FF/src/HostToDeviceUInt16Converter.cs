using System;
using System.IO;


namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceUInt16Converter
    /// </summary>
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
		/// <summary>
        /// Constructor
		/// </summary>
		public HostToDeviceUInt16Converter(IFFDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// UInt16 Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        public void Convert(FFItemValue ffItem,ref MemoryStream memStream)
        {
            try
            {
                // Out-of-range or unparsable values are swallowed, and nothing is written. The
                // stream then ends up shorter than other items.
                ushort uShortHostValue = System.Convert.ToUInt16(ffItem.Value);
                // High byte first. Example: 0x1234 writes 12 34.
                memStream.WriteByte((byte)(uShortHostValue >> 8));
                memStream.WriteByte((byte)(uShortHostValue & 0xff));
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// UInt16 Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>
        public void Convert( ModbusOverFFItemValue modbusOverFFItem,ref MemoryStream memStream)
        {
            try
            {
                // Same as the FFItemValue overload: a value outside 0 to 65535, or one that cannot
                // be converted, is swallowed and writes no bytes.
                ushort uShortHostValue = System.Convert.ToUInt16(modbusOverFFItem.Value);
                memStream.WriteByte((byte)(uShortHostValue >> 8));
                memStream.WriteByte((byte)(uShortHostValue & 0xff));
            }
            catch (Exception)
            {
              
            }
        }

        #endregion
    }
}
