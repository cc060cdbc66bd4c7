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
        Pending = 0x01,
        InProgress = 0x02,
        Stoped = 0x03,
        Completed = 0x04,
        Paused = 0x05,
        Aborted = 0x06,
        Error = 0x07
    }
}
