using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region VariableReadStateCommandDefinition

    /// <summary>
    /// A bit state definition whose state items are read by the variable read state command.
    /// </summary>
    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        #region Constructors

        /// <summary>
        /// Every instance starts with ReadCommand set to this name, so its state items are read by
        /// the command of that name.
        /// </summary>
        public VariableReadStateCommandDefinition() { ReadCommand = @"VariableReadStateCommand"; }

        #endregion
    }

    #endregion
}
