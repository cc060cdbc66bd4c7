/*
 * Declares an empty table control definition and a group box table that derives from it without
 * adding members.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class TableDefinition : ControlDefinition
    {
        public TableDefinition()
        {

        }

    }

    [Serializable]
    public class GroupBoxTableDefinition : TableDefinition
    {
        public GroupBoxTableDefinition()
        {

        }

    }

    

}
