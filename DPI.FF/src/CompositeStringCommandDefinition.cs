namespace SOLRELIO.FF
{
    /// <summary>
    /// This type represents a command with a value which is composed of multiple strings.
    /// </summary>
    public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
    {
        /// <summary>Constructor</summary>
        public CompositeStringCommandDefinition()
        {
            // Inherits the composite integer layout but names a routine that reads the value as
            // strings.
            this.ReadCommand = "CompositeStringReadCommand";
        }
    }
}
