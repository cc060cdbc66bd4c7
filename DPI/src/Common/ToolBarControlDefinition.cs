/*
 * Declares empty dashboard and toolbar definitions. Each pairs a group type derived from
 * MenuGroupDefinition with an item type derived from MenuDefinition, and none of them adds
 * members.
 */
namespace SOLRELIO.Common
{
    using System;

    [Serializable]
    public class DashBoardControlGroupDefinition : MenuGroupDefinition
    {
        public DashBoardControlGroupDefinition()
        {
        }
       
    }

    [Serializable]
    public class DashBoardControlDefinition : MenuDefinition
    {
        public DashBoardControlDefinition()
        {
        }
    }

    [Serializable]
    public class ToolBarGroupDefinition : MenuGroupDefinition
    {
        public ToolBarGroupDefinition()
        {
        }
       
    }

    [Serializable]
    public class ToolBarItemDefinition : MenuDefinition
    {
        public ToolBarItemDefinition()
        {
        }
    }
}
