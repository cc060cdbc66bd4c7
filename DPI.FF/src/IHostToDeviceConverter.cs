/*
 * Encodes an FF or Modbus-over-FF item value into a memory stream passed by ref.
 */
using System;
using System.IO;

namespace SOLRELIO.FF
{
    public interface IHostToDeviceConverter : IDisposable
    {
        void Initialize();
        void Convert(FFItemValue ffItem, ref MemoryStream memStream);
        void Convert(ModbusOverFFItemValue modbusOverFFItem , ref MemoryStream memStream);
    }
}
