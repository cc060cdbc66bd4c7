namespace PRINENOR.FF
{
    /// <summary>
    /// Request priorities of the background polling; the channel queue serves the lowest value
    /// first, and ordinary requests use 1 to 4.
    /// </summary>
    public enum DPIThreadPriority
    {
        /// <summary>
        /// Ten ranks below the ordinary values 1 to 4, so it is served last.
        /// </summary>
        LOWEST = 10
    }
}
