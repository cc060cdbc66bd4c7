namespace SOLRELIO.Modbus
{
    /// <summary>
    /// An enumerator that describes the type of a modbus address.
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// The address is a coil.
        /// </summary>
        Coil = 0,

        /// <summary>
        /// The address is a input bit.
        /// </summary>
        InputBit = 1,

        /// <summary>
        /// The address is a input register.
        /// </summary>
        InputRegister = 2,

        /// <summary>
        /// The address is a holding register.
        /// </summary>
        HoldingRegister = 3,

        /// <summary>
        /// The address is a CCM FW register.
        /// </summary>
        CCMFirmwareRegister = 4,

        /// <summary>
        /// The address is a File Block.
        /// </summary>
        FileBlock = 5,
    }
}
