using SOLRELIO.Common;
namespace SOLRELIO.HART
{
    /// <summary>
    /// Modbus Over Hart item status value.
    /// </summary>
    public class ModbusOverHartItemValue : ModbusOverHartItem
    {

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Default Constructor.  
        /// </summary>
        public ModbusOverHartItemValue()
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusOverHartCommandDefinition.</param>
        public ModbusOverHartItemValue(ModbusOverHartCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusOverHartCommandDefinition.</param>
        /// <param name="value">Value as an object.</param>
        public ModbusOverHartItemValue(ModbusOverHartCommandDefinition tag, object value)
            : base(tag)
        {
            // Value is held as a plain object, so its type is set by whatever the caller passes
            // and the host-to-device converter must accept it.
            Value = value;
        }
    }
}
