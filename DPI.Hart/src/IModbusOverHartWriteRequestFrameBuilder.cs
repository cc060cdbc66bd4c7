/*
 * Declares a disposable builder that turns an address plus one item value, or a collection of
 * them, into a frame.
 */
using System;

namespace SOLRELIO.HART
{
    public interface IModbusOverHartWriteRequestFrameBuilder : IDisposable
    {
        ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemValue item);

        ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemValueCollection itemCollection);
    }
}
