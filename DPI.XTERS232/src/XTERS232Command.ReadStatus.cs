using SOLRELIO.Definitions;

namespace SOLRELIO.XTERS232
{
    public abstract partial class XTERS232Command
    {
        /// <summary>
        /// Status value of a variable read-status expression. Derived commands that use read-status
        /// expressions override this; the base throws.
        /// </summary>
        public virtual uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            // RunExpression catches this exception and marks its result Bad instead of letting it
            // propagate.
            throw new System.NotImplementedException();
        }
    }
}
