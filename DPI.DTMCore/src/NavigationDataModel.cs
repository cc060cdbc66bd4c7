using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// To hold ComDTM of device DTMs
    /// </summary>
    public class DeviceDTM
    {
        /// <summary>
        /// Object id in the atabase
        /// </summary>
        public long DeviceId { get; set; }

        /// <summary>
        /// These identifying fields get no defaults, so a device not filled in reads zero or null.
        /// </summary>
        public int DeviceCode { get; set; }
        public int PollingAddress { get; set; }
        public string DeviceTag { get; set; }
        public string DeviceModel { get; set; }
        public int ManufactureId { get; set; }
        public int DeviceTypeCode { get; set; }
        public int BusAddress { get; set; }
        public string InfoName { get; set; }

        /// <summary>
        /// Whether the device is launched
        /// </summary>
        public bool IsLaunched { get; set; }

        /// <summary>
        /// Whether the device is selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Software version Id
        /// </summary>
        public int SoftwareVersionId { get; set; }

        /// <summary>
        /// Communication reference
        /// </summary>
        public string CommunicationReference { get; set; }
        /// <summary>
        /// Parameter set version
        /// </summary>
        public string ParameterSetVersion { get; set; }
        
        /// <summary>
        /// HART UniqueID for Hart device
        /// </summary>
        public string HARTUniqueID { get; set; }
    }

    /// <summary>
    /// To hold combined data of ComDTM
    /// </summary>
    public class ComDTM
    {
        /// <summary>
        /// User level of the ComDTM
        /// </summary>
        public int UserLevel { get; set; }

        /// <summary>
        /// Unique id for each ComDTM
        /// </summary>
        public string UniqueID { get; set; }
 
        /// <summary>
        /// User name to display in the navigation
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Parent tag
        /// </summary>
        public string ParentTag { get; set; }

        /// <summary>
        /// Protocol ID
        /// </summary>
        public string ProtocolID { get; set; }

        /// <summary>
        /// Parent channel
        /// </summary>
        public string ParentChannel { get; set; }

        /// <summary>
        /// List of device DTM's connected to that com DTM
        /// </summary>
        public List<DeviceDTM> DeviceDTMCollection { get; set; }

        /// <summary>
        /// Every new ComDTM gets a fresh GUID, so two instances never share an ID unless one is
        /// assigned afterwards.
        /// </summary>
        public ComDTM()
        {
            UniqueID = System.Guid.NewGuid().ToString();
            // Starts as an empty list so callers can add devices at once without a null check.
            DeviceDTMCollection = new List<DeviceDTM>();
        }
    }

    /// <summary>
    /// To hold the list of comDTM's
    /// </summary>
    [XmlRoot(ElementName = "NavigationData")]
    public class NavigationData
    {
        /// <summary>
        /// List of comDTM's used currently
        /// </summary>
        public List<ComDTM> ComDTMCollection { get; set; }

        /// <summary>
        /// Begins with an empty list, so a navigation tree with no channels still yields an empty
        /// collection, not null.
        /// </summary>
        public NavigationData()
        {
            ComDTMCollection = new List<ComDTM>();
        }
    }

}
