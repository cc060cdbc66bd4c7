namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// IconRS232 command request state.
    /// </summary>
    public enum XTERS232RequestState
    {
        /// <summary>
        /// Completed operations is represented by None state.
        /// </summary>
        None,
        /// <summary>
        /// Ready to process operation request state.
        /// </summary>
        Ready,
        /// <summary>
        /// Operations is being processed and request is send to device.
        /// </summary>
        Send,
        /// <summary>
        /// Receives response from IconRS232 device.
        /// </summary>
        Receive,
        /// <summary>
        /// Entire request is completed and response is successfully received.
        /// </summary>
        Completed,
        /// <summary>
        /// Retires the request-response operation.
        /// </summary>
        Retry
    }


}
