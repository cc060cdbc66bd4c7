namespace SOLRELIO.HART
{
    /// <summary>
    /// Steps of reading a HART frame, as the channel masters and the frame parser walk through it.
    /// </summary>
    public enum HartFrameState
    {
        /// <summary>
        /// Send writes None to _FrameState before each request, and Run starts its own frame state
        /// at None.
        /// </summary>
        None,
        Preample,
        Delimiter,
        Address,
        Command,
        ByteCount,
        Status,
        Data,
        CheckByte,
        StatusCode,
        /// <summary>
        /// Completed and Error are the only values that end the parse loop in Run. Any other value
        /// keeps it polling.
        /// </summary>
        Completed,
        Ready,
        Error,
        ReadSyncCharacter,
        ReadDelimiter,
        ReadAddress,
        ReadLowerHARTID,
        ReadCommand,
        ReadCommandDataLength,
        ReadCommandData,
        ReadCommandDataBytes,
        ReadChecksum,
        ReadEndofFrame,
        ReadFailed,
        FrameProcessed,
        ErrorInResponse
    }
}
