using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Encodes host item values into bytes for the device.
    /// </summary>
    public interface IHostToDeviceConverter : IDisposable
    {
        void Initialize();
        /// <summary>
        /// Appends to the stream passed in, so several items can share one stream.
        /// </summary>
        void Convert(HartItemValue hartItem, ref MemoryStream memStream);
        void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream);
    }
}
