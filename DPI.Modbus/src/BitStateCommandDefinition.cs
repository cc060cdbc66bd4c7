namespace SOLRELIO.Modbus
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition with a default state for the variable state definitions attached to it.
    /// </summary>
    public class BitStateCommandDefinition : ModbusCommandDefinition
    {
        /// <summary>
        /// Gets or sets the default state; an empty string when the attribute is missing.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        public BitStateCommandDefinition()
        {
            // Assigned here so DefaultState starts as an empty string rather than null before the
            // configuration is applied.
            DefaultState = string.Empty;
        }
    }
}
