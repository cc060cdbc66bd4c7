/*
 * Decodes a memory stream into a ref-passed item value, with FF and Modbus-over-FF overloads.
 */
using System;
using System.IO;

namespace SOLRELIO.FF
{
    public interface IDeviceToHostConverter : IDisposable
    {
        void Initialize();
        void Convert(MemoryStream messageStream, ref FFItemValue dataItem);
        void Convert(MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem);
    }
}
