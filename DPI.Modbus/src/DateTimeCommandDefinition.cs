namespace SOLRELIO.Modbus
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    ///  Date Time Command Definition.
    /// </summary>
    public class DateTimeCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeCommandDefinition"/> class.
        /// </summary>
        public DateTimeCommandDefinition()
            : base()
        {
            // Only a read command is set here, so date-time values can be read but not written
            // through this definition.
            this.ReadCommand = "DateTimeReadCommand";
        }

        #endregion Constructor/Destructor
    }
}
