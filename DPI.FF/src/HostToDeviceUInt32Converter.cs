using System;
using System.IO;


namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceUInt32Converter
    /// </summary>
    public class HostToDeviceUInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceUInt32Converter(IFFDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// UInt32 Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        public void Convert( FFItemValue ffItem,ref MemoryStream memStream)
        {
            // Negative or too large values make Convert.ToUInt32 throw OverflowException before
            // any byte is written.
            uint uIntHostValue = System.Convert.ToUInt32(ffItem.Value);            
            // Big-endian order. Example: 0xA1B2C3D4 writes A1 B2 C3 D4.
            memStream.WriteByte((byte)((uIntHostValue >> 24) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue >> 16) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue >> 8) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue) & 0xff));

        }

        /// <summary>
        /// UInt32 Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem,ref MemoryStream memStream)
        {
            // Same four-byte big-endian layout as the FFItemValue overload. Conversion exceptions
            // reach the caller.
            uint uIntHostValue = System.Convert.ToUInt32(modbusOverFFItem.Value);
            memStream.WriteByte((byte)((uIntHostValue >> 24) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue >> 16) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue >> 8) & 0xff));
            memStream.WriteByte((byte)((uIntHostValue) & 0xff));
        }

        #endregion
    }
}
