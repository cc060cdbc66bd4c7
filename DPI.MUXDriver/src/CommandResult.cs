namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Reply to one command sent through the multiplexer.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// The reply frame from its delimiter on; null when no complete reply came back.
        /// </summary>
        public object Data { get; set; }
    }
}
