using System;
using System.IO;


namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceInt32Converter
    /// </summary>
    public class HostToDeviceInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {        
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceInt32Converter(IFFDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// Int32 Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        public void Convert( FFItemValue ffItem,ref MemoryStream memStream)
        {
            // Values outside the int range make Convert.ToInt32 throw OverflowException before any
            // byte is written.
            int int32Value = System.Convert.ToInt32(ffItem.Value);
            // Big-endian order. Example: 258 writes 00 00 01 02.
            memStream.WriteByte((byte)((int32Value >> 24) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int32Value & 0xff));
        }

        /// <summary>
        /// Int32 Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem, ref MemoryStream memStream)
        {
            // Same four-byte big-endian layout as the FFItemValue overload. Example: -1 writes FF
            // FF FF FF.
            int int32Value = System.Convert.ToInt32(modbusOverFFItem.Value);
            memStream.WriteByte((byte)((int32Value >> 24) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 16) & 0xff));
            memStream.WriteByte((byte)((int32Value >> 8) & 0xff));
            memStream.WriteByte((byte)(int32Value & 0xff));
        }

        #endregion
    }
}
