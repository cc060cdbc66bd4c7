/*
 * XML serialization shapes for a Devices element. Devices gathers each Device child into a list of
 * AMSDevice, and each Device attribute maps to a string property. Values such as LatencyFactor or
 * SoftwareRev therefore stay text, and an attribute missing from the XML leaves its property null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro
{
    //<Device NetworkKEYREF="STD_USER_NETWORK" TypeKEYREF="Device0001" AMSTag="FT-139|I" ConnectionState="Degraded" SoftwareRev="5.7.15" AMSPath="#Device142" Moniker="opc:///program.TestHARTPlant.1/!143![8888]" LatencyFactor="2" />
    [XmlRoot(ElementName = "Device")]
    public class AMSDevice
    {
        [XmlAttribute(AttributeName = "NetworkKEYREF")]
        public string NetworkKEYREF { get; set; }
        /// <summary>
        /// In the sample element above, this value matches the KEY of a DeviceType entry in the
        /// DeviceTypes section.
        /// </summary>
        [XmlAttribute(AttributeName = "TypeKEYREF")]
        public string TypeKEYREF { get; set; }
        [XmlAttribute(AttributeName = "AMSTag")]
        public string AMSTag { get; set; }
        [XmlAttribute(AttributeName = "ConnectionState")]
        public string ConnectionState { get; set; }
        [XmlAttribute(AttributeName = "SoftwareRev")]
        public string SoftwareRev { get; set; }
        [XmlAttribute(AttributeName = "AMSPath")]
        public string AMSPath { get; set; }
        [XmlAttribute(AttributeName = "Moniker")]
        public string Moniker { get; set; }
        [XmlAttribute(AttributeName = "SISDevice")]
        public string SISDevice { get; set; }
        [XmlAttribute(AttributeName = "AMSId")]
        public string AMSId { get; set; }
        [XmlAttribute(AttributeName = "LatencyFactor")]
        public string LatencyFactor { get; set; }
    }

    [XmlRoot(ElementName = "Devices")]
    public class Devices
    {
        /// <summary>
        /// XmlElement on the list makes Device elements repeat directly under Devices, with no
        /// wrapper element around them.
        /// </summary>
        [XmlElement(ElementName = "Device")]
        public List<AMSDevice> Device { get; set; }
    }
}
