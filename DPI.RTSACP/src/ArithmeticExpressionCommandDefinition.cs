/*
 * Command definition that inherits everything from LogicalExpressionCommandDefinition except the
 * read command name, which its constructor replaces.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region ArithmeticExpressionCommandDefinition

    public class ArithmeticExpressionCommandDefinition : LogicalExpressionCommandDefinition
    {
        #region Constructors

        public ArithmeticExpressionCommandDefinition() { ReadCommand = @"ArithmeticExpressionReadCommand"; }

        #endregion
    }

    #endregion
}
