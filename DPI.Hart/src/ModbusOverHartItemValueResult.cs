using SOLRELIO.Common;
namespace SOLRELIO.HART
{
    /// <summary>
    /// Modbus over hart item status value result.
    /// </summary>
    public class ModbusOverHartItemValueResult : ModbusOverHartItemValue
    {

        /// <summary>
        /// Gets or sets status code.
        /// </summary>
        public uint StatusCode { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModbusOverHartItemValueResult()
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusOverHartCommandDefinition">ModbusOverHartCommandDefinition.</param>
        public ModbusOverHartItemValueResult(ModbusOverHartCommandDefinition modbusOverHartCommandDefinition)
            : base(modbusOverHartCommandDefinition)
        {
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="modbusOverHartCommandDefinition">ModbusOverHartCommandDefinition.</param>
        /// <param name="value">Value.</param>
        /// <param name="statusCode">Status Code.</param>
        public ModbusOverHartItemValueResult(ModbusOverHartCommandDefinition modbusOverHartCommandDefinition, object value, uint statusCode)
            : base(modbusOverHartCommandDefinition, value)
        {
            // The value is passed to the base constructor first, and the status code is set
            // afterwards on the same instance.
            StatusCode = statusCode;
        }
    }
}
