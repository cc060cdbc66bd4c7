namespace SOLRELIO.HART
{
    /// <summary>
    /// HART response codes that a command checks in the status of a reply.
    /// </summary>
    public enum CommCommandStatusCode : uint
    {
        /// <summary>
        /// The device is busy (response code 32).
        /// </summary>
        Busy = 32
    }
}
