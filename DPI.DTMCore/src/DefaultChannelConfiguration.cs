using System.Linq;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class gets the data available in default channel configuration file object Model 
    /// </summary>
    public class DefaultChannelConfiguration : SOLRELIO.Configuration.Configuration
    {
        /// <summary>
        /// Initializes a new instance of the DefaultChannelConfiguration class
        /// </summary>
        public DefaultChannelConfiguration()          
        {
        }       

        /// <summary>
        /// This method creates the list of some of the channel module element definition class
        /// from the configuration view of default channel Xml object tree returned by channel module manager.
        /// Contains the definition of the channel module with the element definition name
        /// </summary>
        /// <returns list <see cref="System.Collections.Generic.List"/> of <see cref="SOLRELIO.DTM.DTMModuleDefinition"/> > return channel modules </returns>        
        public List<DTMModuleDefinition> GetChannelModules()
        {
            // Modules keep the order of the section's children.
            List<DTMModuleDefinition> ChannelModules = new List<DTMModuleDefinition>();

            // The section is read on every call, and the list is built fresh each time.
            Section section = GetSection("modules");
            if (section != null)
            {
                foreach (IConfigurationElement childItem in section.Children)
                {
                    // This direct cast throws InvalidCastException for a child of any other type,
                    // so the null branch below only sees children that are themselves null.
                    DTMModuleDefinition moduleDef = (DTMModuleDefinition)childItem;
                    if (moduleDef != null)
                    {
                        ChannelModules.Add(moduleDef);
                    }
                    else
                    {
                        // moduleDef is null here, so the formatted message carries no module name.
                        Log.Error(string.Format("DefaultChannelConfiguration::GetChannelModules: Failed to add the module {0} ", moduleDef));
                    }
                }
            }
            else
            {
                Log.Error("DefaultChannelConfiguration::GetChannelModules: Failed to get ChannelModules, moduleSection pointer is Null");
            }

            // An absent modules section produces an empty list, never null.
            return ChannelModules;
        }
      
    }
}
