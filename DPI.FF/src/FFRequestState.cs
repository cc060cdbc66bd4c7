namespace SOLRELIO.FF
{
    /// <summary>
    /// States a request passes through; Retry comes after Completed in the declaration order.
    /// </summary>
    public enum FFRequestState
    {
        /// <summary>
        /// None is first, so it is the default value of an FFRequestState field.
        /// </summary>
        None,
        Ready,
        Send,
        Receive,
        Completed,
        Retry,
        // States of the AMS (011) and DTM (027) channel masters.
        Idle,
        GetRequest,
        DequeueRequest,
        CheckRetry,
        Respond,
        Success,
        Error
    }
}
