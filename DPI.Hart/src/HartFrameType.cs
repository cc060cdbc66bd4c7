namespace SOLRELIO.HART
{
    /// <summary>
    /// Address form of a HART frame: 1-byte polling address or 5-byte unique address.
    /// </summary>
    public enum HartFrameType
    {
        /// <summary>
        /// Short is the zero value, so an unset field reads as Short.
        /// </summary>
        Short,
        Long
    }
}
