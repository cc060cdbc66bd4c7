namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Outcome of HartMuxDriver.Close.
    /// </summary>
    public enum CloseResult
    {
        /// <summary>
        /// The port was closed here, or was already closed.
        /// </summary>
        Success,
        /// <summary>
        /// Closing threw; Port.ExceptionMessage holds its message.
        /// </summary>
        Failure
    }
}
