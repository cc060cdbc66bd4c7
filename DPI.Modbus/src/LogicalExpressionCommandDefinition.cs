/*
 * Configures an item that sets only a read command name; the write command keeps the base default.
 */
using SOLRELIO.Configuration;

using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class LogicalExpressionCommandDefinition : ModbusCommandDefinition
    {
        public LogicalExpressionCommandDefinition()
        {
            ReadCommand = "LogicalExpressionReadCommand";
        }
    }
}
