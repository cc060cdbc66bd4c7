using System.Linq;
using SOLRELIO.Definitions;

namespace SOLRELIO.FF
{
    public abstract partial class FFCommand
    {
        /// <summary>
        /// Communication status values a command hands to FFDataSource.SetCommunicationStatus.
        /// </summary>
        protected static class CommunicationStatus
        {
            /// <summary>
            /// Success and error are the only two values defined here.
            /// </summary>
            public const int COMMUNICATION_SUCCESS = 0;
            public const int COMMUNICATION_ERROR = 1;
        }

        /// <summary>
        /// Status code of the read of the register that a variable-status expression names, from
        /// the results handed in through SetReadResult; Bad (0x80000000) when it was not read.
        /// </summary>
        public virtual uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition statusExprn)
        {
            uint status = 0x80000000;
            // The result is matched by item name equal to the expression's Register, and the first
            // match wins. Without a prior SetReadResult call the Bad default stays.
            var readParam = _ItemResultCollection == null ? null : _ItemResultCollection.Where(I => I.Name == statusExprn.Register).FirstOrDefault();
            if (readParam != null)
            {
                status = readParam.StatusCode.Code;
            }
            return status;
        }
    }
}
