namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Error codes reported through the status of a multiplexer query.
    /// </summary>
    public static class MuxErrors
    {
        /// <summary>
        /// The device answered busy (HART response code 32).
        /// </summary>
        public const uint eDrvErrDeviceBusy = (uint)DeviceStatus.Busy;
    }
}
