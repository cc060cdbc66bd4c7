using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region LogicalExpressionCommandDefinition

    /// <summary>
    /// A read-only definition whose value is computed from the expression held as its first child.
    /// </summary>
    public class LogicalExpressionCommandDefinition : RTSACPCommandDefinition
    {
        #region Constructors

        /// <summary>
        /// Only ReadCommand is set; the string matches the name of the LogicalExpressionReadCommand
        /// class.
        /// </summary>
        public LogicalExpressionCommandDefinition() { ReadCommand = @"LogicalExpressionReadCommand"; }

        #endregion
    }

    #endregion
}
