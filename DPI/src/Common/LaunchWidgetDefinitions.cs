/*
 * Declares two serializable launch definitions with a target field. The tab variant starts its
 * Target at Tab, while the plain variant leaves it null.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;
    

    [Serializable]
    public class LaunchWidgetDefinition : ElementDefinition    
    {
        public LaunchWidgetDefinition()
        {
            
        }

      
        [ConfigXMLField("target")]
        public string Target
        {
            get;
            set;
        }
       

      }

    [Serializable]
    public class LaunchTabWidgetDefinition : ElementDefinition
    {
        public LaunchTabWidgetDefinition()
    	{
            // This default holds only until Target is assigned, for instance from a target field.
            Target = "Tab";    
        }

        [ConfigXMLField("target")]
        public string Target { get; set; } 
    
    }


}
