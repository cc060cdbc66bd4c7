namespace SOLRELIO.Common
{
    /// <summary>
    /// SOLRELIO Task Status. It defines Actions of a SOLRELIO Task
    /// </summary>
    public enum SOLRELIOTaskStatus
    {
        /// <summary>
        /// NotExist takes the value zero, the value before Pending.
        /// </summary>
        NotExist,
        /// <summary>
        /// Stoped (0x03) and Stopped (0x0B) are distinct members, so a check for one never matches
        /// the other.
        /// </summary>
        Pending = 0x01,
        InProgress = 0x02,
        Stoped = 0x03,
        Completed = 0x04,
        Paused = 0x05,
        Aborted = 0x06,
        Error = 0x07,
        // The states below are the ones the protocol parts' tasks set (event log, map export,
        // history logs and others).
        Running = 0x08,
        /// <summary>
        /// Values run without gaps from zero to 0x19, so each number in that range names exactly
        /// one member.
        /// </summary>
        CommFailed = 0x09,
        Active = 0x0A,
        Stopped = 0x0B,
        StopRequest = 0x0C,
        Stopping = 0x0D,
        Failed = 0x0E,
        Cancelled = 0x0F,
        Exiting = 0x10,
        NoData = 0x11,
        Done = 0x12,
        Cancelling = 0x13,
        StopRequested = 0x14,
        NotConnected = 0x15,
        Results = 0x16,
        Exception = 0x17,
        Inactive = 0x18,
        NotStarted = 0x19
    }
}
