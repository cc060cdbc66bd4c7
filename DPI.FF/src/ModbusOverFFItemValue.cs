using SOLRELIO.Common;
namespace SOLRELIO.FF
{
    /// <summary>
    /// Modbus over FF item status value.
    /// </summary>
    public class ModbusOverFFItemValue : ModbusOverFFItem
    {

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Default Constructor.  
        /// </summary>
        public ModbusOverFFItemValue()
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusOverFFCommandDefinition.</param>
        public ModbusOverFFItemValue(ModbusOverFFCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Overloaded constructor.   
        /// </summary>
        /// <param name="tag">ModbusOverFFCommandDefinition.</param>
        /// <param name="value">Value as an object.</param>
        public ModbusOverFFItemValue(ModbusOverFFCommandDefinition tag, object value)
            : base(tag)
        {
            // Value is held as a plain object, so its type is set by whatever the caller passes
            // and the host-to-device converter must accept it.
            Value = value;
        }
    }
}
