/*
 * Builds a write request frame from one item value or a collection at a device address.
 */
using System;

namespace SOLRELIO.FF
{
    public interface IModbusOverFFWriteRequestFrameBuilder : IDisposable
    {
        ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemValue item);
        ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemValueCollection itemCollection);
    }
}
