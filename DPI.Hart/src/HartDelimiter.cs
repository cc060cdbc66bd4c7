namespace SOLRELIO.HART
{
    /// <summary>
    /// Delimiter (start) byte of a HART frame: bits 0-2 give the frame kind, bit 7 the long
    /// (5-byte) address.
    /// </summary>
    public enum HartDelimiter : byte
    {
        /// <summary>
        /// Short-address frame from a master; bit 7 is clear, so IsLongAddress is false and the
        /// address field is one byte.
        /// </summary>
        MasterToSlave = 0x02,
        MasterToSlaveLong = 0x82,
        SlaveToMasterLong = 0x86,
        BurstFrameLong = 0x81
    }
}
