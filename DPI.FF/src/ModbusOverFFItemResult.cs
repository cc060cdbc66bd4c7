using SOLRELIO.Common;
namespace SOLRELIO.FF
{
    /// <summary>
    /// Modbus over hart item status result.
    /// </summary>
    public class ModbusOverFFItemResult : ModbusOverFFItem
    {
        /// <summary>
        ///  Default constructor.
        /// </summary>
        public ModbusOverFFItemResult()
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusOverFFCommandDefinition.</param>
        public ModbusOverFFItemResult(ModbusOverFFCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        ///  Overloaded constructor.
        /// </summary>
        /// <param name="tag">ModbusOverFFCommandDefinition.</param>
        /// <param name="statusCode">Status code.</param>
        public ModbusOverFFItemResult(ModbusOverFFCommandDefinition tag, uint statusCode)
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
