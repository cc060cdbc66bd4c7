namespace SOLRELIO.Modbus
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Setpoint Percentage Command Definition.
    /// </summary>
    public class SetpointPercentageCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SetpointPercentageCommandDefinition"/> class.
        /// </summary>
        public SetpointPercentageCommandDefinition()
            : base()
        {
            // Only a read command is set, so setpoint percentages can be read but not written
            // through this definition.
            this.ReadCommand = "SetpointPercentageReadCommand";
        }

        #endregion Constructor/Destructor
    }
}
