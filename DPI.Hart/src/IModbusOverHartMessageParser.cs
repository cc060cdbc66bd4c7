namespace SOLRELIO.HART
{
    /// <summary>
    /// Reverse of IModbusOverHartMessageBuilder: bytes back into a frame.
    /// </summary>
    public interface IModbusOverHartMessageParser
    {
        /// <summary>
        /// Turns a received buffer back into a frame.
        /// </summary>
        ModbusOverHartFrame Parse(byte[] buffer);
    }
}
