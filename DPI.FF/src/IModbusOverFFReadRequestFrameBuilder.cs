/*
 * Builds a read request frame for one item or a collection at a device address.
 */
using System;

namespace SOLRELIO.FF
{
    public interface IModbusOverFFReadRequestFrameBuilder : IDisposable
    {
        ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItem item);
        ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemCollection itemCollection);
    }
}
