using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents the PersistantChannelConfiguration which contains List of Module object,
    /// deserialized from the persistant channel configuration file or LoadChannel Method
    /// </summary>    
    [Serializable()]
	public class DTMPersistantChannelConfiguration
    {
        /// <summary>
        /// The list is exposed without a setter, so XmlSerializer adds deserialized modules into
        /// this instance's list.
        /// </summary>
        private List<DTMPersistantModuleDefinition> _FDTDTMModules;

        /// <summary>
        /// Gets the list of FDT DTM Modules, which has properties of Name and List of ChannelViews,
        /// to communicate with the physical Device
	    /// This is mapped to the fdtDtmModules Node in the fdtCommunicationModuleConfiguration.xml
        /// </summary>
        public List<DTMPersistantModuleDefinition> FDTDTMModules
        {
            get { return _FDTDTMModules; }
        }

        /// <summary>
		/// Initializes a new instance of the DTMPersistantChannelConfiguration class
		/// </summary>
		public DTMPersistantChannelConfiguration()
		{
			_FDTDTMModules = new List<DTMPersistantModuleDefinition>();
		}

        /// <summary>
        /// Returns module from the DTMPersistantModuleDefinition object,
        /// which has properties of Name and List of ChannelViews
        /// </summary>
        /// <param name="name">Name of the module</param>
        /// <returns>Module object - <see cref="SOLRELIO.DTM.DTMPersistantModuleDefinition"/></returns>
        public DTMPersistantModuleDefinition GetModule(string name)
        {
            DTMPersistantModuleDefinition module = null;
            if (_FDTDTMModules != null)
            {
                 // The first module with a matching name wins when names repeat.
                 module = (from FC in _FDTDTMModules 
                           where FC.Name == name 
                           select FC).FirstOrDefault();
            }

            return module;
        }

		/// <summary>
		/// Adds module to the DTMPersistantChannelConfiguration object
		/// </summary>
		/// <param name="module">module object to be added</param>
        public void AddModule(DTMPersistantModuleDefinition module)
        {
            if (_FDTDTMModules == null)
            {
                return;
            }

            // The duplicate check uses Contains, which compares by reference unless the module
            // type overrides Equals, so two modules with the same name can both be added.
            if (!_FDTDTMModules.Contains(module))
            {
                _FDTDTMModules.Add(module);
            }
            else
            {
                Log.Error(string.Format("DTMPersistantChannelConfiguration::AddModule: Failed to add the module {0}",module));
            }
        }

		/// <summary>
		/// Removes module from the DTMPersistantChannelConfiguration object
		/// </summary>
		/// <param name="module">module object to be removed</param>
        public void RemoveModule(DTMPersistantModuleDefinition module)
        {
            if (_FDTDTMModules == null)
            {
                return;
            }

            if (_FDTDTMModules.Contains(module))
            {
                _FDTDTMModules.Remove(module);
            }
            else
            {
                Log.Error(string.Format("DTMPersistantChannelConfiguration::RemoveModule: Failed to remove the module {0}", module));
            }
        }

		/// <summary>
		/// Removes all modules from the DTMPersistantChannelConfiguration object
		/// </summary>
        public void RemoveAllModules()
        {
            if (_FDTDTMModules == null)
            {
                return;
            }

            _FDTDTMModules.Clear();
        }

        /// <summary>
        /// Returns channel from the DTMPersistantChannelDefinition object, 
        /// which has properties of Name and List of ChannelViews
        /// </summary>
        /// <param name="channelName">Name of the channel present in the list of modules views</param>
        /// <returns>Channel object - <see cref="SOLRELIO.DTM.DTMPersistantChannelDefinition"/></returns>
        public DTMPersistantChannelDefinition GetChannel(string channelName)
        {
            // Modules are searched in list order and the first matching channel is returned.
            DTMPersistantChannelDefinition channel = null;

            if (string.IsNullOrEmpty(channelName))
            {
                return channel;
            }

            if (_FDTDTMModules == null)
            {
                Log.Error("DTMPersistantChannelConfiguration::GetChannel: _FDTDTMModules pointer is Null");
                return channel;
            }

            foreach (DTMPersistantModuleDefinition moduleDef in _FDTDTMModules)
            {
                if (moduleDef != null)
                {
                    channel = (from C in moduleDef.FDTDTMChannels 
                               where C.Name == channelName 
                               select C).FirstOrDefault();
                    if (channel != null)
                    {
                        break;
                    }

                    // The failure message is logged for each module that does not hold the
                    // channel, so a channel found in the third module logs twice first.
                    Log.Error(string.Format("DTMPersistantChannelConfiguration::GetChannel: Failed to get the channel {0}", channelName));
                }
            }

            return channel;
        }

        /// <summary>
        /// Gets all channels from the DTMPersistantChannelDefinition object, 
        /// which has properties of Name and List of ChannelViews
        /// </summary>
        /// <returns>List of Channel object - <see cref="SOLRELIO.DTM.DTMPersistantChannelDefinition"/></returns>
        public List<DTMPersistantChannelDefinition> GetAllChannels()
        {
            List<DTMPersistantChannelDefinition> AllChannels = new List<DTMPersistantChannelDefinition>();

            if (_FDTDTMModules == null)
            {
                Log.Error("DTMPersistantChannelConfiguration::GetAllChannels: _FDTDTMModules pointer is Null");
                return AllChannels;
            }

            foreach(DTMPersistantModuleDefinition mod in _FDTDTMModules)
            {
                if (mod != null)
                {
                    // Channels are appended in module order; a null channel list inside a module
                    // would make AddRange throw.
                    AllChannels.AddRange(mod.FDTDTMChannels);
                }
            }

            return AllChannels;
        }

        /// <summary>
        /// This method serializes a channel configuration object into an XML string
        /// </summary>
        /// <param name="channelConfiguration">DTMChannelConfiguration object</param>
        /// <returns>returns string of serialized object</returns>
		public static string Serialize(DTMPersistantChannelConfiguration channelConfiguration)
		{
            // Serialization writes only public readable members; FDTDTMModules goes through its
            // getter.
            return Serializer<DTMPersistantChannelConfiguration>.Serialize(channelConfiguration);            
		}

        /// <summary>
        /// This method deserializes an XML string into an object
        /// </summary>
        /// <param name="xmlString">input XML string to be deserialized</param>
        /// <returns>returns deserialized DTMPersistantChannelConfiguration object</returns>
        public static DTMPersistantChannelConfiguration DeserializeObject(string xmlString)
        {
            // The result of a failed or malformed parse depends on Serializer and is not checked
            // here.
            return Serializer<DTMPersistantChannelConfiguration>.Deserialize(xmlString);
        }
    }
}
