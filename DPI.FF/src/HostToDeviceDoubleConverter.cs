using System;
using System.Linq;
using System.Text;
using System.IO;

namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceDoubleConverter
    /// </summary>
    public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// The data source passes to the base, which disposes it.
        /// </summary>
        public HostToDeviceDoubleConverter(IFFDataSource dataSource) 
            : base(dataSource)
		{
		}

        /// <summary>
        /// Double Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        /// <param name="memStream">Memory Stream</param>
        public void Convert(FFItemValue ffItem, ref MemoryStream memStream)
        {
            // BitConverter follows host endianness. The reverse gives big-endian order on
            // little-endian hosts only, so 1.0 writes 3F F0 00 00 00 00 00 00.
            var arr = BitConverter.GetBytes(System.Convert.ToDouble(ffItem.Value));
            Array.Reverse(arr);
            foreach (var b in arr)
                memStream.WriteByte(b);
        }
        public void Convert(ModbusOverFFItemValue modbusOverFFItem, ref MemoryStream memStream)
        {
            var arr = BitConverter.GetBytes(System.Convert.ToDouble(modbusOverFFItem.Value));
            Array.Reverse(arr);
            foreach (var b in arr)
                memStream.WriteByte(b);
        }
        
    }

}
