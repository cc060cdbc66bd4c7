/*
 * Declares a command definition for the logical expression read command, built on the
 * Modbus-over-FF definition.
 */
namespace SOLRELIO.FF
{
    public class LogicalExpressionCommandDefinition : ModbusOverFFCommandDefinition
    {
        #region Constructor
        public LogicalExpressionCommandDefinition() : base()
        {
            // The base constructor runs first, so this value replaces whatever read command the
            // base sets.
            this.ReadCommand = "LogicalExpressionReadCommand";
        }
        #endregion
    }
}
