using System.Linq;
using SOLRELIO.Definitions;

namespace SOLRELIO.HART
{
    public abstract partial class HartCommand
    {
        /// <summary>
        /// Status code of the read of the register that a variable-status expression names, from
        /// the results handed in through SetReadResult; Bad (0x80000000) when it was not read.
        /// </summary>
        /// <param name="statusExprn">The expression naming the register.</param>
        /// <returns>The status code of that register's read.</returns>
        public virtual uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition statusExprn)
        {
            uint status = 0x80000000;
            // Results are matched by Name against the expression's Register, and the first match
            // wins. Without SetReadResult, or with no match, the Bad default is returned.
            var readParam = _ItemResultCollection == null ? null : _ItemResultCollection.Where(I => I.Name == statusExprn.Register).FirstOrDefault();
            if (readParam != null)
            {
                status = readParam.StatusCode.Code;
            }
            return status;
        }
    }
}
