namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Function codes of the Modbus write requests, under the names the message builders and
    /// channels use (same values as <see cref="ModbusFunctionCode"/>).
    /// </summary>
    public static class ModbusConstants
    {
        /// <summary>
        /// Force single coil (function code 5).
        /// </summary>
        public const byte ForceSingleCoilRegisterFC = ModbusFunctionCode.WriteSingleCoil;

        /// <summary>
        /// Preset single holding register (function code 6).
        /// </summary>
        public const byte PresetSingleHoldingRegisterFC = ModbusFunctionCode.WriteSingleRegister;

        /// <summary>
        /// Force multiple coils (function code 15).
        /// </summary>
        public const byte ForceMultipleCoilsFC = ModbusFunctionCode.WriteMultipleCoils;

        /// <summary>
        /// Preset multiple holding registers (function code 16).
        /// </summary>
        public const byte PresetMultipleHoldingRegisterFC = ModbusFunctionCode.WriteMultipleRegisters;
    }
}
