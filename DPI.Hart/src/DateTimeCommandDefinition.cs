namespace SOLRELIO.HART
{
    /// <summary>
    /// This type represents a DateTime command.
    /// </summary>
    public class DateTimeCommandDefinition : CompositeIntegerCommandDefinition
    {
        /// <summary>Constructor</summary>
        public DateTimeCommandDefinition() 
        {
            // Overrides the composite integer read routine, since base constructors run first.
            this.ReadCommand = "DateTimeReadCommand";
        }
    }
}
