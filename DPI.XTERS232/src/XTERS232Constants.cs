/*
 * Holds two int timing values, whose units the code leaves to their users, and five strings whose
 * text equals their own names.
 */
namespace SOLRELIO.XTERS232
{
    public class XTERS232Constants
    {

        public const int TransactionTimeOut = 20000;

        public const string ExtensionReply = @"ExtensionReply";

        public const string CommandStatus = @"CommandStatus";

        public const string Transaction = "Transaction";

        public const string Reply = "Reply";

        public const string Request = "Request";

        public const int ReadWriteRequestDelay = 800;

    }
}
