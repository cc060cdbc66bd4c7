using System;
using System.IO;


namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceByteConverter
    /// </summary>
    public class HostToDeviceByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceByteConverter(IHartDataSource dataSource)
            : base(dataSource)
		{
		}
		
        #region IHostToDeviceConverter Members

        /// <summary>
        /// Byte Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(HartItemValue hartItem, ref MemoryStream memStream)
        {  
            // Values outside 0 to 255 make Convert.ToByte throw OverflowException into the caller.
            memStream.WriteByte(System.Convert.ToByte(hartItem.Value));
        }

        /// <summary>
        /// Byte Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream)
        {
            memStream.WriteByte(System.Convert.ToByte(modbusOverHartItem.Value));
        }

        #endregion
    }
}
