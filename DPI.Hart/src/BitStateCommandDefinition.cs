namespace SOLRELIO.HART
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition with a default state for the state definitions attached to it.
    /// </summary>
    public class BitStateCommandDefinition : ModbusOverHartCommandDefinition
    {
        /// <summary>
        /// Gets or sets the default state; an empty string when the attribute is missing.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        public BitStateCommandDefinition()
        {
            // Assigned here so the property holds an empty string rather than null before any
            // configuration is applied.
            DefaultState = string.Empty;
        }
    }
}
