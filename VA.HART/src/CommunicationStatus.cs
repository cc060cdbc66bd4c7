namespace PRINENOR.Hart
{
    /// <summary>
    /// Communication status values of a data source (SetCommunicationStatus/GetCommunicationStatus),
    /// as the HART commands set them: 0 after a good reply, 1 after a failed one.
    /// </summary>
    internal static class CommunicationStatus
    {
        public const int Failure = 1;
    }

    /// <summary>
    /// The same values under the names the polling data source uses.
    /// </summary>
    internal static class DortaTroCommunicationStatus
    {
        /// <summary>
        /// Equals the 0 a good reply leaves, and CommunicationError equals
        /// CommunicationStatus.Failure, so values from either class compare directly.
        /// </summary>
        public const int CommunicationOk = 0;
        public const int CommunicationError = 1;
    }
}
