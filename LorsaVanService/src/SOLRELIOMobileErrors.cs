namespace SOLRELIO.WCFService
{
    /// <summary>
    /// Connection error codes of the Bluetooth (mobile) links, as their channels report them in
    /// DiagnosticInfo.StatusCode.
    /// </summary>
    public enum SOLRELIOMobileErrors : uint
    {
        /// <summary>
        /// The channel could not open its link (FDAStatusCodes.BadCommunicationError).
        /// </summary>
        ConenctionFailed = 0x80050000
    }
}
