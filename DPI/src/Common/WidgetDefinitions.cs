/*
 * Declares three empty serializable definitions, none adding members: a status group widget, a
 * generic item element and a notes view control.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    [Serializable]
    public class StatusGroupDefinition : WidgetDefinition
    {
        public StatusGroupDefinition()
        {
        }
    }

    [Serializable]
    public class ItemDefinition : ElementDefinition
    {
        

        public ItemDefinition()
        {
        }
    }

    [Serializable]
    public class NotesViewDefinition : ControlDefinition
    {
        public NotesViewDefinition()
        {
            
        }

    }
}
