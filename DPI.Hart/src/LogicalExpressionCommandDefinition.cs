/*
 * Builds on the Modbus-over-HART definition and sets its own ReadCommand name.
 */
namespace SOLRELIO.HART
{
    public class LogicalExpressionCommandDefinition : ModbusOverHartCommandDefinition
    {
        /// <summary>Constructor</summary>
        public LogicalExpressionCommandDefinition()
        {
            // The arithmetic definition's constructor runs after this one and reassigns this
            // value.
            this.ReadCommand = "LogicalExpressionReadCommand";
        }
    }
}
