/*
 * Declares a serializable enum variable definition with an empty constructor and no members of its
 * own.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class PVLabelVariableDefinition : EnumVariableDefinition
    {
        public PVLabelVariableDefinition()
        {
        }
    }
}
