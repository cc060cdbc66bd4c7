/*
 * Bit-state command definition whose reads go through the "VariableReadStateCommand" command name.
 */
namespace SOLRELIO.FF
{
    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        public VariableReadStateCommandDefinition()
        {
            ReadCommand = "VariableReadStateCommand";
        }
    }
}
