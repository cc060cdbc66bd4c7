/*
 * Declares a disposable builder that turns an address plus one item, or an item collection, into a
 * ModbusOverHartFrame.
 */
using System;

namespace SOLRELIO.HART
{
    public interface IModbusOverHartReadRequestFrameBuilder : IDisposable
    {
        ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItem item);
        ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemCollection itemCollection);
    }
}
