namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Serializes a frame into the bytes sent on the link.
    /// </summary>
    public interface IXTERS232MessageBuilder
    {
        /// <summary>
        /// This method is responsible to build IconICP message from the frame.
        /// </summary>
        /// <param name="frame">IIconRS232Frame from which the buffer is built.</param>
        /// <param name="isFirmwareRead">Set it to true only when reading firmware version information</param>
        /// <returns>Byte stream of frame message.</returns>
        byte[] BuildMessage(XTERS232Frame frame, bool isFirmwareRead = false);

    }
}
