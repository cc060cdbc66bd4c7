namespace SOLRELIO.Common
{
    /// <summary>
    /// Port Avaialblity Status enum.
    /// </summary>
    public enum PortAvaialblityType
    {
        /// <summary>
        /// Port availability.
        /// </summary>
        Available,
        /// <summary>
        /// Port is in use by Server.
        /// </summary>
        InUseByServer,
        /// <summary>
        /// Port is in use.
        /// </summary>
        InUse
    }
}
