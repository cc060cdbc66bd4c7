/*
 * Declares a table layout control definition whose canUserReorderColumns flag the constructor
 * explicitly sets to false, which matches the bool default.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class TableLayoutDefinition : ControlDefinition
    {
        [ConfigXMLField("canUserReorderColumns")]
        public bool CanUserReorderColumns
        {
            get;
            set;
        }
        public TableLayoutDefinition()
        {
            CanUserReorderColumns = false;
        }
    }
}
