/*
 * Declares tab-related definitions. These are an empty tab widget and tab control, a tab item
 * whose header template flag is set to false, and header and body parts whose constructors preset
 * Name.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class TabWidgetDefinition : WidgetDefinition
    {
        public TabWidgetDefinition()
        {
            
        }
        
    }

    [Serializable]
    public class TabControlDefinition : ControlDefinition
    {
        public TabControlDefinition()
        {

        }
    }

    [Serializable]
    public class TabItemDefinition : ControlDefinition
    {
        [ConfigXMLField("headerTemplateStyle")]
        public bool HeaderTemplateStyle { get; set; }
        
        public TabItemDefinition()
        {
            HeaderTemplateStyle = false;

        }

    }

    [Serializable]
    public class TabHeaderDefinition : ControlDefinition
    {
        public TabHeaderDefinition()
        {
            // Name starts as Header here and as Body below, so these parts carry those names
            // unless reassigned. The table header and body definitions preset the same two names.
            Name = "Header";
        }
    }

    [Serializable]
    public class TabBodyDefinition : ControlDefinition
    {
        public TabBodyDefinition()
        {
            Name = "Body";
        }
    }
}
