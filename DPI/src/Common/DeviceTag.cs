namespace SOLRELIO.Common
{
    /// <summary>
    /// Represents the Physical Devices Tags
    /// </summary>
    public enum DeviceTag
    {
        /// <summary>
        /// For Network devices
        /// </summary>
        NetworkDevice = 0,
        /// <summary>
        /// For Database Device
        /// </summary>
        DatabaseDevice = 1
    }
}
