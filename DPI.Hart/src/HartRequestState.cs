namespace SOLRELIO.HART
{
    /// <summary>
    /// Steps of one request in the master loops of the HART channels.
    /// </summary>
    public enum HartRequestState
    {
        /// <summary>
        /// None is 0, the value of any field of this type never set.
        /// </summary>
        None,
        Ready,
        Send,
        Receive,
        Retry,
        Completed,
        Startup,
        GetNextRequest,
        SendRequest,
        CheckResponse,
        RetryCommand,
        PostRespond,
        GetRequest,
        ReadRequestFromQueue,
        SendHartRequest,
        ResponseReceived,
        PreparingResponse,
        ProcessRetry
    }
}
