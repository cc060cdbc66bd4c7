using SOLRELIO.Common;
namespace SOLRELIO.FF
{
    /// <summary>
    /// Modbus over hart item status value result.
    /// </summary>
    public class ModbusOverFFItemValueResult : ModbusOverFFItemValue
    {

        /// <summary>
        /// Gets or sets status code.
        /// </summary>
        public uint StatusCode { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModbusOverFFItemValueResult()
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusOverFFCommandDefinition">ModbusOverFFCommandDefinition.</param>
        public ModbusOverFFItemValueResult(ModbusOverFFCommandDefinition modbusOverFFCommandDefinition)
            : base(modbusOverFFCommandDefinition)
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusOverFFCommandDefinition">ModbusOverFFCommandDefinition.</param>
        /// <param name="value">Value.</param>
        /// <param name="statusCode">Status Code.</param>
        public ModbusOverFFItemValueResult(ModbusOverFFCommandDefinition modbusOverFFCommandDefinition, object value, uint statusCode)
            : base(modbusOverFFCommandDefinition, value)
        {
            // The value is passed to the base constructor first, and the status code is set
            // afterwards on the same instance.
            StatusCode = statusCode;
        }
    }
}
