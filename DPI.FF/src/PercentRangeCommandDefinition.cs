/*
 * Composite-integer command definition whose reads use the "PercentRangeReadCommand" command name.
 */
namespace SOLRELIO.FF
{
    public class PercentRangeCommandDefinition : CompositeIntegerCommandDefinition
    {
        public PercentRangeCommandDefinition()
        {
            ReadCommand = "PercentRangeReadCommand";
        }
    }
}
