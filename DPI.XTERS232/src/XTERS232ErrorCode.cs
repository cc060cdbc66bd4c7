namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// The iconRS232 protocol error codes. They represent in the end of the response when there is an con in the request.
    /// </summary>
    public enum XTERS232ErrorCode
    {
        /// <summary>
        /// Error code representing no error in the frame
        /// </summary>
        NoError = 0x00,
        /// <summary>
        /// Error code representing read error in the frame.
        /// </summary>
        READ_ERROR = 0x01
    }
}
