namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Outcome of HartMuxDriver.Open.
    /// </summary>
    public enum OpenResult
    {
        /// <summary>
        /// The port is open, whether opened here or already open.
        /// </summary>
        Success,
        /// <summary>
        /// Opening threw; Port.ExceptionMessage holds its message.
        /// </summary>
        Failure
    }
}
