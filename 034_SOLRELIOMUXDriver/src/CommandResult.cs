namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Reply to one command sent through the multiplexer.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// The reply bytes as received, leading preambles included; null when no complete reply
        /// came back.
        /// </summary>
        public object Data { get; set; }
    }
}
