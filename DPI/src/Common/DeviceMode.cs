namespace SOLRELIO.Common
{
    /// <summary>
    /// Device States
    /// </summary>
    public enum DeviceMode
    {
        /// <summary>
        /// Local States
        /// </summary>
        Local = 0x01,
        /// <summary>
        /// Stop State
        /// </summary>
        Stop = 0x02,
        /// <summary>
        /// Remote State
        /// </summary>
        Remote = 0x04,
        /// <summary>
        /// Setup State
        /// </summary>
        Setup = 0x08
    }
}
