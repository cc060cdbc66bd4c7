/*
 * Groups constant values shared by the HART commands: two integer settings and five name strings.
 */
namespace SOLRELIO.HART
{
    /// <summary>
    /// Common constants used by the HART commands.
    /// </summary>
    public class HARTConstants
    {
        public const int TransactionTimeOut = 40000;
        /// <summary>
        /// Each string constant's value repeats its own name exactly.
        /// </summary>
        public const string ExtensionReply = "ExtensionReply";
        public const string CommandStatus = "CommandStatus";
        public const string Transaction = "Transaction";
        public const string Reply = "Reply";
        public const string Request = "Request";
        public const int ReadWriteRequestDelay = 800;
    }
}
