using System;
using System.IO;


namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceByteConverter
    /// </summary>
    public class HostToDeviceByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceByteConverter(IFFDataSource dataSource)
            : base(dataSource)
		{
		}
		
        #region IHostToDeviceConverter Members

        /// <summary>
        /// Byte Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(FFItemValue ffItem, ref MemoryStream memStream)
        {  
            // Values outside 0 to 255 make Convert.ToByte throw OverflowException into the caller.
            memStream.WriteByte(System.Convert.ToByte(ffItem.Value));
        }

        /// <summary>
        /// Byte Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem, ref MemoryStream memStream)
        {
            // Same range rule as the FFItemValue overload. Values outside 0 to 255, or values
            // Convert.ToByte cannot convert, throw to the caller, and no byte is written.
            memStream.WriteByte(System.Convert.ToByte(modbusOverFFItem.Value));
        }

        #endregion
    }
}
