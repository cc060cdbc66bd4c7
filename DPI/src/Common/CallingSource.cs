namespace SOLRELIO.Common
{
    /// <summary>
    /// Specifies the source of a call
    /// </summary>
    public enum CallingSource
    {
        /// <summary>
        /// No specific source
        /// </summary>
        NA = 0,
        /// <summary>
        /// Called from the poll window
        /// </summary>
        PollWindow = 1,
        /// <summary>
        /// Called from a device search
        /// </summary>
        DeviceFind = 2
    }
}
