namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Interface for the IconRS232 message parser.
    /// </summary>
    public interface IXTERS232MessageParser
    {
        /// <summary>
        /// Parses the specified buffer.
        /// </summary>
        /// <param name="buffer">The incoming message.</param>
        /// <returns>An IIconRS232Frame</returns>
        XTERS232Frame Parse(byte[] buffer);
    }
}
