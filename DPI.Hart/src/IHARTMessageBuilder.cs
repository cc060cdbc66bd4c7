namespace SOLRELIO.HART
{
    /// <summary>
    /// Builder for plain HART requests, as opposed to Modbus-over-HART requests.
    /// </summary>
    public interface IHARTMessageBuilder
    {
        /// <summary>
        /// Builds the raw bytes of a request from a HART frame.
        /// </summary>
        byte[] BuildMessage(HartFrame frame);
    }
}
