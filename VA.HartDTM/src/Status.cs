using SOLRELIO.Common;

namespace SOLRELIO.HartDTM
{
    /// <summary>
    /// Status of a HART transaction through the FDT communication channel.
    /// </summary>
    public enum Status : uint
    {
        /// <summary>
        /// Each member takes its value from FDAStatusCodes, so a Status can be cast to or from the
        /// matching code without a lookup table.
        /// </summary>
        Good = FDAStatusCodes.Good,
        Bad = FDAStatusCodes.Bad,
        BadNotWritable = FDAStatusCodes.BadNotWritable,
        BadCommunicationError = FDAStatusCodes.BadCommunicationError,
        BadTimeout = FDAStatusCodes.BadTimeout,
        BadUnknownResponse = FDAStatusCodes.BadUnknownResponse
    }

    /// <summary>
    /// FDT release of the frame, as told in its frame information.
    /// </summary>
    public static class FDTVersion
    {
        /// <summary>
        /// FDT 1.x frames before release 1.2.1, which give no release number.
        /// </summary>
        public const int FDT100 = 0;
    }
}
