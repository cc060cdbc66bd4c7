namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// FrameState of the message frame
    /// </summary>
    public enum RTSACPFrameState
    {
        /// <summary>
        /// Parser states, one for each field of a message frame.
        /// </summary>
        Ready,
        SlaveAddress,
        Function,
        RegAddress,
        Data,
        Error,
        Exception,
        DataLength,
        FrameCRC
    }
}
