/*
 * Declares a serializable control definition whose only addition is a DefaultState string, bound
 * to the defaultState field and null until set.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class ColorStateControlDefinition : ControlDefinition
    {
        public ColorStateControlDefinition()
        {
 
        }

        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }
    }
}
