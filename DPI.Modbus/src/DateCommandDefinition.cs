namespace SOLRELIO.Modbus
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Date Command Definition.
    /// </summary>
    public class DateCommandDefinition : CompositeStringCommandDefinition
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateCommandDefinition"/> class.
        /// </summary>
        public DateCommandDefinition()
            : base()
        {
            // Only a read command is set, so this definition supports reading a date but never
            // writing one.
            this.ReadCommand = "DateReadCommand";
        }

        #endregion Constructor/Destructor
    }
}
