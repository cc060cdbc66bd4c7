using SOLRELIO.Common;
namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus item status result.
    /// </summary>
    public class ModbusItemResult : ModbusItem
    {
        /// <summary>
        ///  Default constructor.
        /// </summary>
        public ModbusItemResult()
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusCommandDefinition.</param>
        public ModbusItemResult(ModbusCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusCommandDefinition.</param>
        /// <param name="statusCode">Status code.</param>
        public ModbusItemResult(ModbusCommandDefinition tag, uint statusCode)
            : base(tag)
        {
            // The status code is kept as given, with no check against any known set of codes.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Gets or sets status code.
        /// </summary>
        public uint StatusCode { get; set; }
    }
}
