using SOLRELIO.Modbus;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Function codes the offline channel answers (same values as ModbusFunctionCode).
    /// </summary>
    public enum FunctionCode : byte
    {
        /// <summary>
        /// Values come from ModbusFunctionCode, so a byte cast compares directly with the function
        /// code byte of a request frame.
        /// </summary>
        ReadCoils = ModbusFunctionCode.ReadCoils,
        ReadDiscreteInputs = ModbusFunctionCode.ReadDiscreteInputs,
        ReadHoldingRegisters = ModbusFunctionCode.ReadHoldingRegisters,
        ReadInputRegisters = ModbusFunctionCode.ReadInputRegisters,
        WriteSingleCoils = ModbusFunctionCode.WriteSingleCoil,
        WriteSingleRegister = ModbusFunctionCode.WriteSingleRegister,
    }
}
