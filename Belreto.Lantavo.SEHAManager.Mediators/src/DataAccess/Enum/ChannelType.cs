namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// The links to the actuator. The values equal those of the domain's ChannelType, because the
    /// configuration stores this value as the physical layer.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Changing a number would make a stored configuration select a different link.
        /// </summary>
        SerialPort232 = 0,
        Bluetooth = 1,
        SerialPort485 = 2
    }
}
