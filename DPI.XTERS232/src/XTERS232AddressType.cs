namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Different types of Address types for IconRS232 command.
    /// </summary>
    public enum XTERS232AddressType
    {
        /// <summary>
        /// IconRS232 one byte address type
        /// </summary>
        Short,

        /// <summary>
        /// IconRS232 four byte address type
        /// </summary>
        Long
    }
}
