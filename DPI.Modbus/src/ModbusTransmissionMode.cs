namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Class for Transmission Mode of modbus
    /// </summary>
    public class ModbusTransmissionMode
    {
        /// <summary>
        /// mode - value for RTU mode = 0
        /// </summary>
        public static readonly int Rtu = 0;
        /// <summary>
        /// Mode - value for ASCII mode = 1
        /// </summary>
        public static readonly int Ascii = 1;
    }
}
