namespace SOLRELIO.DTMDevice
{
    /// <summary>
    /// Enum for the different validity values of values.
    /// </summary>
    public enum DeviceValidity
    {
        /// <summary>
        /// Result of a device validity check.
        /// </summary>
        Valid,
        Invalid
    }
}
