/*
 * Declares table part definitions. The header and body set Name to Header and Body in their
 * constructors, a column adds style and width type strings, and a row adds nothing.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    [Serializable]
    public class TableHeaderDefinition : ControlDefinition
    {
        public TableHeaderDefinition()
        {
            Name = "Header";
        }
    }

    [Serializable]
    public class TableBodyDefinition : ControlDefinition
    {
        public TableBodyDefinition()
        {
            Name = "Body";
        }
    }

    [Serializable]
    public class TableColumnDefinition : ControlDefinition
    {
        [ConfigXMLField("style")]
        public string Style
        {
            get;
            set;
        }

        /// <summary>
        /// WidthType is free text. This class does not restrict or parse its value.
        /// </summary>
        [ConfigXMLField("widthType")]
        public string WidthType
        {
            get;
            set;
        }

    }

    [Serializable]
    public class TableRowDefinition : ControlDefinition
    {
    }
}
