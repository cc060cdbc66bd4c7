namespace SOLRELIO.FF
{
    /// <summary>
    /// This type represents a command with a value which is 
    /// packed, or a composite or concatenation of subfields.
    /// </summary>
    public class BitCompositeIntegerCommandDefinition : CompositeIntegerCommandDefinition
    {
        /// <summary>Constructor</summary>
        public BitCompositeIntegerCommandDefinition()
        {
            // Base constructors run first, so this name replaces the composite integer routine and
            // leaves the bit-packed subfields to a dedicated reader.
            this.ReadCommand = "BitCompositeIntegerReadCommand";
        }
    }
}
