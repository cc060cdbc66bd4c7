namespace SOLRELIO.WCFService
{
    /// <summary>
    /// Protocol modes a communication setting is saved with (ProtocolSetting.Mode). The values are
    /// the IDs of the mode lists in SOLRELIO.Data (ModbusMode, XTERS232Mode, RTSACPMode). Settings
    /// of the serial Modbus modes are told apart by COM port, the others by IP port.
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Serial Modbus master (ModbusMode ID 1, "ModbusMaster").
        /// </summary>
        ModbusRTU = 1,

        /// <summary>
        /// Serial Modbus towards an RDM master (ModbusMode ID 2, "RDMSlave").
        /// </summary>
        ModbusASCII = 2,

        /// <summary>
        /// Modbus master over a Bluetooth COM port (ModbusMode ID 10, "Bluetooth").
        /// </summary>
        ModbusRTUMaster = 10,

        /// <summary>
        /// XTE RS232 (XTERS232Mode ID 11).
        /// </summary>
        XTEASCII = 11,

        /// <summary>
        /// RTS/ACP (RTSACPMode ID 14).
        /// </summary>
        RTSACP = 14
    }
}
