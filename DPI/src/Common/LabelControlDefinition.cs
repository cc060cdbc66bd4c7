/*
 * Declares a serializable label control definition that adds no members to ControlDefinition.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class LabelControlDefinition : ControlDefinition
    {
        public LabelControlDefinition()
        {
        }
    }
}
