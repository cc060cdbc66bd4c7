/*
 * Encodes a boolean host value as two bytes: 0xFF for true or 0x00 for false, then a 0x00 byte.
 * Both overloads use the same steps for their item type: the text "1" or "0" is matched first, and
 * any other value goes through System.Convert.ToBoolean.
 */
using System;
using System.IO;


namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceBoolConverter
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter, IHostToDeviceConverter
    {

		/// <summary>
		/// Constructor
		/// </summary>
        public HostToDeviceBoolConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Bool Convert
        /// </summary>              
        /// <param name="hartItem">HartItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(HartItemValue hartItem,ref MemoryStream memStream)
        {
                 // Matching "1" and "0" as text first matters because Convert.ToBoolean throws
                 // FormatException on those strings; a numeric 1 also matches here through
                 // ToString. Example: "1" or 1 writes FF 00, and "False" writes 00 00.
                 if (hartItem.Value.ToString() == "1" || hartItem.Value.ToString() == "0")
                 {
                     bool boolValue=((hartItem.Value.ToString()=="1")?true:false);
                     memStream.WriteByte(boolValue ? (byte)0xff : (byte)0x00);
                 }
                 else
                    memStream.WriteByte(System.Convert.ToBoolean(hartItem.Value) ? (byte)0xff : (byte)0x00);
            
            // The trailing zero makes every value two bytes long.
            memStream.WriteByte((byte)0x00);
        }

        /// <summary>
        /// Bool Convert
        /// </summary>              
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream)
        {
        
            if (modbusOverHartItem.Value.ToString() == "1" || modbusOverHartItem.Value.ToString() == "0")
            {
                bool boolValue = ((modbusOverHartItem.Value.ToString() == "1") ? true : false);
                memStream.WriteByte(boolValue ? (byte)0xff : (byte)0x00);
            }
            else
                memStream.WriteByte(System.Convert.ToBoolean(modbusOverHartItem.Value) ? (byte)0xff : (byte)0x00);
            
            memStream.WriteByte((byte)0x00);
        }
        #endregion
    }
}
