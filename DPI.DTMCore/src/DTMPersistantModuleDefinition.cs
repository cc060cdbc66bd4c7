#region NameSpaces
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#endregion NameSpaces

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Contains information about the FDT channels under a FDT module.
    /// </summary>
    [System.Serializable]
    public class DTMPersistantModuleDefinition
    {
        #region Instance-Fields
        /// <summary>
        /// Stores the collection of FdtDTMChannel.
        /// </summary>
        private List<DTMPersistantChannelDefinition> _FDTDTMChannels;
        #endregion

        #region Properties Getter/Setter

        /// <summary>
        /// Gets/Sets Name.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets/Sets OptionalName.
        /// </summary>
        [XmlAttribute("OptionalName")]
        public string OptionalName { get; set; }

        /// <summary>
        /// Gets the list of FDTDTMChannels.
        /// </summary>
        public List<DTMPersistantChannelDefinition> FDTDTMChannels
        {
            // The list is handed out by reference, so callers can change it directly and skip the
            // duplicate check in AddChannel.
            get { return _FDTDTMChannels; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the DTMPersistantModuleDefinition class.
        /// </summary>
        public DTMPersistantModuleDefinition()
        {
            // Created here so the null checks in the methods below only matter if a deserializer
            // leaves the field unset.
            _FDTDTMChannels = new List<DTMPersistantChannelDefinition>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the FDT Channel by passing the name.
        /// </summary>
        /// <param name="name">name of the Fdt channel.</param>
        /// <returns>DTMPersistantChannelDefinition.</returns>
        public DTMPersistantChannelDefinition GetChannel(string name)
        {
            DTMPersistantChannelDefinition channel = null;

            if (_FDTDTMChannels == null)
                return channel;

            // Names are compared with ordinal string equality, so case matters; if several
            // channels share a name, the first one in list order wins. Returns null when none
            // match.
            channel = _FDTDTMChannels.Where(FC => FC.Name == name).FirstOrDefault();
           
            return channel;
        }

        /// <summary>
        /// Add FdtDtmChannel to the collection list.
        /// </summary>
        /// <param name="channel">FdtDTMChannel object</param>
        public void AddChannel(DTMPersistantChannelDefinition channel)
        {
            if (_FDTDTMChannels == null)
                return;

            // Contains uses the channel's Equals, which is reference equality unless the type
            // overrides it, so two distinct objects with the same Name can both be added.
            if (!_FDTDTMChannels.Contains(channel))
            {
                _FDTDTMChannels.Add(channel);
            }
            else
            {
                // A duplicate is logged and dropped, not thrown, so callers get no signal that
                // nothing was added.
                Log.Error(string.Format("DTMPersistantChannelConfiguration::AddChannel: Failed to add the channel {0}", channel));
            }
        }

        /// <summary>
        /// Remove FdtDtmChannel from the collection list.
        /// </summary>
        /// <param name="channel"> FdtDTMChannel object</param>
        public void RemoveChannel(DTMPersistantChannelDefinition channel)
        {
            if (_FDTDTMChannels == null)
                return;

            // Remove already returns false for a missing item; the Contains check is there so the
            // miss can be logged.
            if (_FDTDTMChannels.Contains(channel))
            {
                _FDTDTMChannels.Remove(channel);
            }
            else
            {
                Log.Error(string.Format("DTMPersistantChannelConfiguration::RemoveChannel: Failed to remove the channel {0}", channel));
            }
        }

        /// <summary>
        /// Remove all FDT channels from collection list.
        /// </summary>
        public void RemoveAllChannels()
        {
            if (_FDTDTMChannels == null)
                return;

            _FDTDTMChannels.Clear();
        }
        #endregion
    }
}
