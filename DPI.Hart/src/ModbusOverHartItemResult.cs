using SOLRELIO.Common;
namespace SOLRELIO.HART
{
    /// <summary>
    /// Modbus over hart item status result.
    /// </summary>
    public class ModbusOverHartItemResult : ModbusOverHartItem
    {
        /// <summary>
        ///  Default constructor.
        /// </summary>
        public ModbusOverHartItemResult()
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusOverHartCommandDefinition.</param>
        public ModbusOverHartItemResult(ModbusOverHartCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusOverHartCommandDefinition.</param>
        /// <param name="statusCode">Status code.</param>
        public ModbusOverHartItemResult(ModbusOverHartCommandDefinition tag, uint statusCode)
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
