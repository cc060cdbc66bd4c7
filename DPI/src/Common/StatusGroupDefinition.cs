/*
 * Declares two serializable wizard mediator definitions, one singular and one plural. Both derive
 * from VariableDefinition and add no members.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class WizardMediatorDefinition : VariableDefinition
    {
        public WizardMediatorDefinition()
        {
        }
    }

    [Serializable]
    public class WizardMediatorsDefinition : VariableDefinition
    {
        public WizardMediatorsDefinition()
        {
        }
    }
}
