namespace SOLRELIO.Modbus
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition for Percent command
    /// </summary>
    public class PercentCommandDefinitionRTSModbus : CompositeIntegerCommandDefinitionRTSModbus
    {
        #region Instance Private Data Members

        /// <summary>
        /// Gets or sets the Index attribute of this command
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        [ConfigXMLFieldAttribute("index")]
        public int Index { get; set; }

        #endregion Instance Private Data Members

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PercentCommandDefinitionRTSModbus"/> class.
        /// </summary>
        public PercentCommandDefinitionRTSModbus()
        {
            // These command names are used to find the handlers that turn the raw register value
            // into a percent range and back.
            ReadCommand = "PercentRangeReadCommandRTSModbus";
            WriteCommand = "PercentRangeWriteCommandRTSModbus";
        }
        #endregion Constructor/Destructor
    }
}
