using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class gets the data available in channel configuration file object Model 
    /// </summary>
    public class ChannelModuleConfiguration : SOLRELIO.Configuration.Configuration
    {

        /// <summary>
        /// Initializes a new instance of the ChannelModuleConfiguration class
        /// </summary>
        public ChannelModuleConfiguration()          
        {
        }
      
        /// <summary>
        /// Gets the list of all module definition of the specified module name in a ChannelModules.xml file 
        /// </summary>
        /// <param name="moduleName">Specifies module name to get the module definitions</param>
        /// <returns> <see cref="SOLRELIO.Configuration.IConfigurationElement"/> </returns>
        public IConfigurationElement GetChannelModuleDefinition(string moduleName)
        {              
            // Null is returned both when channelModuleSection is missing and when no module has
            // the name, so a null result alone does not say which.
            IConfigurationElement channelModuleDef = null;
            // The module is looked up by key through GetElement in channelModuleSection, while
            // channels are found by scanning names in channelSection.
            Section section = GetSection("channelModuleSection");
            if (section != null)
            {               
                // The result may be null when no module has that name, and only a missing section
                // is logged.
                channelModuleDef = section.GetElement(moduleName);
            }
            else
            {
                Log.Error( string.Format("ChannelModuleConfiguration::GetChannelModuleDefinition: Failed to get the ChannelModuleDefinition for the module {0},channelModuleSection pointer is Null", moduleName));
            }

            return channelModuleDef;
        }
        
        /// <summary>
        /// Gets the list of all channel definitions of the specified channel name 
        /// in the channelSection of a ChannelModules.xml file 
        /// </summary>
        /// <param name="channelName">Specifies channel name to get the channel definitions</param> 
        /// <returns> <see cref="SOLRELIO.Configuration.IConfigurationElement"/> </returns>
        public IConfigurationElement GetChannelDefinitions(string channelName)
        {          
            // As in GetChannelModuleDefinition, null covers both a missing channelSection and an
            // unknown channel name. Only the missing section is logged.
            IConfigurationElement channel = null;
            Section section = GetSection("channelSection");
            if (section != null)
            {               
                // FirstOrDefault returns the first channel with a matching name and null when none
                // matches, and that case is not logged.
                channel = section.Children.Where(CE => CE.Name == channelName).FirstOrDefault();
            }
            else
            {
                Log.Error("ChannelModuleConfiguration::GetChannelModuleDefinitions: Failed to get the ChannelDefinitions,channelSection pointer is Null");
            }

            return channel;
        }        
    }
}
