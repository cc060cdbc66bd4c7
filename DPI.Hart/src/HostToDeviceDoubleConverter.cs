/*
 * Writes a double as its 8 IEEE 754 bytes, most significant byte first, for both item types.
 * BitConverter returns bytes in host order and Array.Reverse flips them, which gives big-endian
 * output on a little-endian host.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceDoubleConverter
    /// </summary>
    public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceDoubleConverter(IHartDataSource dataSource) 
            : base(dataSource)
		{
		}

        /// <summary>
        /// Double Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        /// <param name="memStream">Memory Stream</param>
        public void Convert(HartItemValue hartItem, ref MemoryStream memStream)
        {
            var arr = BitConverter.GetBytes(System.Convert.ToDouble(hartItem.Value));
            // Example: 1.0 comes back from BitConverter as 00 00 00 00 00 00 F0 3F and is written
            // as 3F F0 00 00 00 00 00 00.
            Array.Reverse(arr);
            foreach (var b in arr)
                memStream.WriteByte(b);
        }
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream)
        {
            var arr = BitConverter.GetBytes(System.Convert.ToDouble(modbusOverHartItem.Value));
            Array.Reverse(arr);
            foreach (var b in arr)
                memStream.WriteByte(b);
        }
        
    }

}
