namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Convience enum for driver strings
    /// </summary>
    public enum RTSControlFlows
    {
        /// <summary>
        /// The flow control disabled value
        /// </summary>
        disable = 0,

        /// <summary>
        /// The flow control always enabled value
        /// </summary>
        enable = 1,

        /// <summary>
        /// The handshake flow control value
        /// </summary>
        handshake = 2,

        /// <summary>
        /// The flow control toggled value
        /// </summary>
        toggle = 3,
    }
}
