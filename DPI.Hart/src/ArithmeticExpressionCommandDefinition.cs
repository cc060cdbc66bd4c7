/*
 * Reuses the logical-expression definition, changing only the ReadCommand name.
 */
namespace SOLRELIO.HART
{
    public class ArithmeticExpressionCommandDefinition : LogicalExpressionCommandDefinition
    {
        /// <summary>Constructor</summary>
        public ArithmeticExpressionCommandDefinition()
        {
            // Runs after the base constructor, so this value replaces the one it assigned.
            this.ReadCommand = "ArithmeticExpressionReadCommand";
        }
    }
}
