using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Decodes device message bytes into host item values.
    /// </summary>
    public interface IDeviceToHostConverter : IDisposable
    {
        void Initialize();
        /// <summary>
        /// The decoded value is returned through the ref argument, not as a return value.
        /// </summary>
        void Convert(MemoryStream messageStream, ref HartItemValue dataItem);
        void Convert(MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem);
    }
}
