/*
 * Declares a list-selection control definition with enumeration, property and list type strings.
 * Each is bound to its ConfigXMLField name and stays null until set.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class SelectFromListDefinition : ControlDefinition
    {
        [ConfigXMLField("enumeration")]
        public string Enumeration
        {
            get;
            set;
        }

        [ConfigXMLField("property")]
        public string Property
        {
            get;
            set;
        }

        [ConfigXMLField("listType")]
        public string ListType
        {
            get;
            set;
        }
    }
}
