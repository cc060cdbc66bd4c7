/*
 * Declares a serializable control definition that adds no members to ControlDefinition.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class TemperatureControlDefinition : ControlDefinition
    {
        public TemperatureControlDefinition()
        {
        }
    }
}
