namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// <para>
    /// Frame Processing status codes
    /// </para>
    /// </summary>
    public enum FrameProcessStatus
    {
        /// <summary>
        /// Outcome of feeding received bytes to a frame parser.
        /// </summary>
        None,
        More,
        NotEnoughData,
        Error,
        Completed,
        Failed,
        SlaveDeviceBusy,
        IllegalDataAddress
    }
}
