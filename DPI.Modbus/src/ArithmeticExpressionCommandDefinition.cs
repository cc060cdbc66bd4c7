/*
 * Defines a command definition that keeps all the behaviour of the logical-expression definition
 * it extends and differs only in the read command name it sets.
 */
using SOLRELIO.Configuration;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Arithmetic Expression Command Definition Class
    /// </summary>
    public class ArithmeticExpressionCommandDefinition : LogicalExpressionCommandDefinition
    {
        #region Public

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ArithmeticExpressionCommandDefinition()
        {
            // This name replaces whatever read command the base constructor assigned.
            ReadCommand = "ArithmeticExpressionReadCommand";
        }

        #endregion Constructors

        #endregion Public
    }
}
