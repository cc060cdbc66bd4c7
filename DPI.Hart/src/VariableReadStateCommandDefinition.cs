/*
 * A bit-state command definition that differs from its base only in the ReadCommand string.
 */
namespace SOLRELIO.HART
{
    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        /// <summary>Constructor</summary>
        public VariableReadStateCommandDefinition()
        {
            this.ReadCommand = "VariableReadStateCommand";
        }
    }
}
