using System;
using System.IO;


namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceBoolConverter
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter, IHostToDeviceConverter
    {

		/// <summary>
		/// Constructor
		/// </summary>
        public HostToDeviceBoolConverter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Bool Convert
        /// </summary>              
        /// <param name="ffItem">FFItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(FFItemValue ffItem,ref MemoryStream memStream)
        {
                 // The strings "1" and "0" are handled before Convert.ToBoolean, which does not
                 // accept them. Example: "1" gives FF 00.
                 if (ffItem.Value.ToString() == "1" || ffItem.Value.ToString() == "0")
                 {
                     bool boolValue=((ffItem.Value.ToString()=="1")?true:false);
                     memStream.WriteByte(boolValue ? (byte)0xff : (byte)0x00);
                 }
                 else
                    memStream.WriteByte(System.Convert.ToBoolean(ffItem.Value) ? (byte)0xff : (byte)0x00);
            
            // Every bool value takes two bytes: the flag byte followed by a zero byte.
            memStream.WriteByte((byte)0x00);
        }

        /// <summary>
        /// Bool Convert
        /// </summary>              
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>        
        /// <param name="memStream">Memory Stream</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem, ref MemoryStream memStream)
        {
        
            // Uses the same rule as the FFItemValue overload: "1" gives FF 00, "0" gives 00 00,
            // and other text must be "True" or "False", otherwise Convert.ToBoolean throws
            // FormatException. A null Value throws at ToString.
            if (modbusOverFFItem.Value.ToString() == "1" || modbusOverFFItem.Value.ToString() == "0")
            {
                bool boolValue = ((modbusOverFFItem.Value.ToString() == "1") ? true : false);
                memStream.WriteByte(boolValue ? (byte)0xff : (byte)0x00);
            }
            else
                memStream.WriteByte(System.Convert.ToBoolean(modbusOverFFItem.Value) ? (byte)0xff : (byte)0x00);
            
            memStream.WriteByte((byte)0x00);
        }
        #endregion
    }
}
