using SOLRELIO.Common;
namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus item status value result.
    /// </summary>
    public class ModbusItemValueResult : ModbusItemValue
    {

        /// <summary>
        /// Gets or sets status code.
        /// </summary>
        public uint StatusCode { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModbusItemValueResult()
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusCommandDefinition">ModbusCommandDefinition.</param>
        public ModbusItemValueResult(ModbusCommandDefinition modbusCommandDefinition)
            : base(modbusCommandDefinition)
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusCommandDefinition">ModbusCommandDefinition.</param>
        /// <param name="value">Value.</param>
        /// <param name="statusCode">Status Code.</param>
        public ModbusItemValueResult(ModbusCommandDefinition modbusCommandDefinition, object value, uint statusCode)
            : base(modbusCommandDefinition, value)
        {
            // The value is passed to the base constructor first, and the status code is set
            // afterwards on the same instance.
            StatusCode = statusCode;
        }
    }
}
