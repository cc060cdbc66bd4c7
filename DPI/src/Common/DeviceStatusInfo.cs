namespace SOLRELIO.Common
{
    /// <summary>
    /// Device Status Information
    /// </summary>
    public enum DeviceStatusInfo
    {
        /// <summary>
        /// Info if Device is Working Good
        /// </summary>
        Good = 0,
        /// <summary>
        /// Info if Device Status is Failed
        /// </summary>
        Failed = 1,
        /// <summary>
        /// If Device is Off Specification
        /// </summary>
        OffSpec = 2,
        /// <summary>
        /// If Device Need Maintenance
        /// </summary>
        Maintenance = 3,
        /// <summary>
        /// If Device Need Check
        /// </summary>
        Check = 4
    }
}
