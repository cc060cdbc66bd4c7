namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    /// <summary>
    /// Tipo di canale utilizzato per la comunicazione
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Lists the links available for talking to the actuator.
        /// </summary>
        SerialPort232,
        Bluetooth,
        SerialPort485
    }
}
