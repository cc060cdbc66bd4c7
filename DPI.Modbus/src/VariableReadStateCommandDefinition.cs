namespace SOLRELIO.Modbus
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition for modbus variable read state command
    /// </summary>
    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableReadStateCommandDefinition"/> class.
        /// </summary>
        public VariableReadStateCommandDefinition()
            : base()
        {
            // Only a read command is set, so variable-read states can be read but not written
            // through this definition.
            this.ReadCommand = "VariableReadStateCommand";
        }
        #endregion Constructor/Destructor
    }
}
