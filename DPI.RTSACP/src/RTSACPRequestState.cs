using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTS ACP Get Node States
    /// </summary>
    public enum RTSACPRequestState
    {
        /// <summary>
        /// Life cycle of one request to a node.
        /// </summary>
        None,
        Ready,
        Send,
        Receive,
        Completed,
        Retry
    };
}
