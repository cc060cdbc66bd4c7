namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Enumeration to track Modbus Master request state
    /// </summary>
    public enum ModbusMasterRequestState
    {
        /// <summary>
        /// No operation state
        /// </summary>
        None,

        /// <summary>
        /// The ready state
        /// </summary>
        Ready,

        /// <summary>
        /// The send state
        /// </summary>
        Send,

        /// <summary>
        /// The receive state
        /// </summary>
        Receive,

        /// <summary>
        /// The completed state
        /// </summary>
        Completed,

        /// <summary>
        /// The retry state
        /// </summary>
        Retry,
    }
}
