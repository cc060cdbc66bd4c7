/*
 * Root XML shape that joins the PhysicalNetworks, DeviceTypes and Devices sections of a network
 * topology document.
 */
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro
{
    [XmlRoot(ElementName = "Root")]
    public class AMSNetworkTopology
    {
        [XmlElement(ElementName = "PhysicalNetworks")]
        public PhysicalNetworks PhysicalNetworks { get; set; }
        [XmlElement(ElementName = "DeviceTypes")]
        public DeviceTypes DeviceTypes { get; set; }
        [XmlElement(ElementName = "Devices")]
        public Devices Devices { get; set; }
        /// <summary>
        /// Because it sits in the xmlns namespace, this attribute captures the AmsDac2 prefix
        /// declaration on Root.
        /// </summary>
        [XmlAttribute(AttributeName = "AmsDac2", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string AmsDac2 { get; set; }
        /// <summary>
        /// These five properties carry no XML attribute, so XmlSerializer treats them as child
        /// elements named after each property.
        /// </summary>
        public string UserName { get; set; }
        public string MaxVersion { get; set; }
        public string MinVersion { get; set; }
        public string PlantServer { get; set; }
        public string SelectedTag { get; set; }
    }
}
