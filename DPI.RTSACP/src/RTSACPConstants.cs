/*
 * Holds shared protocol constants: a transaction timeout value, an 800 ms read/write request
 * delay, and several fixed name strings.
 */
namespace SOLRELIO.RTSACP
{
    public class RTSACPConstants
    {
        public const int TransactionTimeOut = 20000;
        public const string ExtensionReply = "ExtensionReply";
        public const string CommandStatus = "CommandStatus";
        public const string Transaction = "Transaction";
        public const string Reply = "Reply";
        public const string Request = "Request";
        public const int ReadWriteRequestDelay = 800; // ms
        public const string WriteCommand = "WriteCommand";
    }
}
