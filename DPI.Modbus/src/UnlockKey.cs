namespace SOLRELIO.Modbus
{
    /// <summary>
    /// UnlockKey 4-byte Constant of the payload for bootloader Request
    /// </summary>
    public enum UnlockKey
    {
        /// <summary>
        /// The unlock key dec of 167
        /// </summary>
        UnlockKey1 = 0xA7,

        /// <summary>
        /// The unlock key dec of 60
        /// </summary>
        UnlockKey2 = 0x3C,

        /// <summary>
        /// The unlock key dec of 242
        /// </summary>
        UnlockKey3 = 0xF2,

        /// <summary>
        /// The unlock key dec of 25
        /// </summary>
        UnlockKey4 = 0x19,
    }
}
