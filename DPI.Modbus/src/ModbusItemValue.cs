using SOLRELIO.Common;
namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus item status value.
    /// </summary>
    public class ModbusItemValue : ModbusItem
    {

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Default Constructor.  
        /// </summary>
        public ModbusItemValue()
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusCommandDefinition.</param>
        public ModbusItemValue(ModbusCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusCommandDefinition.</param>
        /// <param name="value">Value as an object.</param>
        public ModbusItemValue(ModbusCommandDefinition tag, object value)
            : base(tag)
        {
            // Value is held as a plain object, so its type is set by whatever the caller passes
            // and the host-to-device converter must accept it.
            Value = value;
        }
    }
}
