namespace SOLRELIO.Data
{
    /// <summary>
    /// Communication modes supported.
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// Values are stored and compared as integers, so existing members must keep their numbers;
        /// add new modes only at the end.
        /// </summary>
        ModbusMaster = 1, //Do not rearrange values.
        RDMSlave,
        ModbusTCP,
        HART,
        Multiplexer,
        NICARD,
        VELLEDEXCARD,
        HARTDortaTro,
        FFDortaTro,
        ModbusOverBluetooth,
        RS232,
        XTERS232OverBluetooth,
        RTSACPOverBluetooth,
        RTSACP,
        HARTDTM,
        FFDTM
    }
}
