namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Enumeration of Modbus Function Error codes.
    /// </summary>
    public enum ModbusFrameErrorCodes : byte
    {
        /// <summary>
        /// The coils read error
        /// </summary>
        ReadCoilsError = 0x81,

        /// <summary>
        /// The holding registers read error
        /// </summary>
        ReadHoldingRegistersError = 0x83,

        /// <summary>
        /// The input registers read error
        /// </summary>
        ReadInputRegistersError = 0x84,

        /// <summary>
        /// The write single coil error
        /// </summary>
        WriteSingleCoilError = 0x85,
    }
}
