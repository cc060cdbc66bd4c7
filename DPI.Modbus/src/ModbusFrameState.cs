namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Enumeration of Modbus Frame states.
    /// </summary>
    public enum ModbusFrameState
    {
        /// <summary>
        /// No operation state
        /// </summary>
        None,

        /// <summary>
        /// The delimiter found state
        /// </summary>
        Delimiter,

        /// <summary>
        /// The slave address found state
        /// </summary>
        SlaveAddress,

        /// <summary>
        /// The function code found state
        /// </summary>
        FunctionCode,

        /// <summary>
        /// The address found state
        /// </summary>
        Address,

        /// <summary>
        /// The exception code found state
        /// </summary>
        Exception,

        /// <summary>
        /// The byte count found state
        /// </summary>
        ByteCount,

        /// <summary>
        /// The register count found state
        /// </summary>
        RegisterCount,

        /// <summary>
        /// The data count found state
        /// </summary>
        DataCount,

        /// <summary>
        /// The data found state
        /// </summary>
        Data,

        /// <summary>
        /// The check byte found state
        /// </summary>
        CheckByte,

        /// <summary>
        /// The CR LF found state
        /// </summary>
        CRLF,

        /// <summary>
        /// Ready state
        /// </summary>
        Ready,

        /// <summary>
        /// Error state
        /// </summary>
        Error,

        /// <summary>
        /// The identifier state
        /// </summary>
        Identifier,

        /// <summary>
        /// The protocol state
        /// </summary>
        Protocol,

        /// <summary>
        /// The message length state
        /// </summary>
        MessageLength,

        /// <summary>
        /// The unit identifier state
        /// </summary>
        UnitIdentifier,

        /// <summary>
        /// The unlock key 1 state
        /// </summary>
        Unlock_key_1,

        /// <summary>
        /// The unlock key 2 state
        /// </summary>
        Unlock_key_2,

        /// <summary>
        /// The unlock key 3 state
        /// </summary>
        Unlock_key_3,

        /// <summary>
        /// The unlock key 4 state
        /// </summary>
        Unlock_key_4,

        /// <summary>
        /// The device address state
        /// </summary>
        DeviceAddress,

        /// <summary>
        /// The message ID state
        /// </summary>
        MessagID,

        /// <summary>
        /// The payload state
        /// </summary>
        Payload,

        /// <summary>
        /// The CRC state
        /// </summary>
        CRC,

        /// <summary>
        /// The mode status state
        /// </summary>
        ModeStatus,

        /// <summary>
        /// The bootloader size state
        /// </summary>
        BootloaderSize,

        /// <summary>
        /// The application size state
        /// </summary>
        ApplicationSize,

        /// <summary>
        /// The part ID state
        /// </summary>
        PartID,

        /// <summary>
        /// The application build date state
        /// </summary>
        ApplicationBuildDate,

        /// <summary>
        /// The bootloader build date state
        /// </summary>
        BootloaderBuildDate,

        /// <summary>
        /// The application build time state
        /// </summary>
        ApplicationBuildTime,

        /// <summary>
        /// The bootloader build time state
        /// </summary>
        BootloaderBuildTime,

        /// <summary>
        /// The bootloader header CRC state
        /// </summary>
        BootloaderHeaderCRC,

        /// <summary>
        /// The bootloader computed CRC state
        /// </summary>
        BootloaderComputedCRC,

        /// <summary>
        /// The application header CRC state
        /// </summary>
        ApplicationHeaderCRC,

        /// <summary>
        /// The application computed CRC state
        /// </summary>
        ApplicationComputedCRC,

        /// <summary>
        /// The final address state
        /// </summary>
        FinalAddress,

        /// <summary>
        /// The previous address state
        /// </summary>
        PreviousAddress,

        /// <summary>
        /// The next address state
        /// </summary>
        NextAddress,

        /// <summary>
        /// The load block status state
        /// </summary>
        LoadBlockStatus,

        /// <summary>
        /// The next load block address state
        /// </summary>
        NextLoadBlockAddress,

        /// <summary>
        /// The sub request length state
        /// </summary>
        SubRequestLength,

        /// <summary>
        /// The message response length state
        /// </summary>
        MessageResponseLength,

        /// <summary>
        /// The reference length
        /// </summary>
        ReferenceLength,
    }
}
