/*
 * XML serialization shapes for a DeviceTypes element, whose DeviceType children deserialize into a
 * list of AMSDeviceType, each holding its identity attributes as strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro
{
    //<DeviceType KEY="Device0001" Manufacturer="Honeywell, Inc." DevType="Smart Valve Positioner" DevRev="1" Protocol="Hart" MfrId="179" DevTypeCode="53" />  
    [XmlRoot(ElementName = "DeviceType")]
    public class AMSDeviceType
    {
        [XmlAttribute(AttributeName = "KEY")]
        public string KEY { get; set; }
        [XmlAttribute(AttributeName = "Manufacturer")]
        public string Manufacturer { get; set; }
        [XmlAttribute(AttributeName = "DevType")]
        public string DevType { get; set; }
        [XmlAttribute(AttributeName = "DevRev")]
        public string DevRev { get; set; }
        [XmlAttribute(AttributeName = "Protocol")]
        public string Protocol { get; set; }
        /// <summary>
        /// MfrId and DevTypeCode carry numeric codes such as 179 and 53 in the sample, but they are
        /// kept as strings, so any numeric use needs parsing.
        /// </summary>
        [XmlAttribute(AttributeName = "MfrId")]
        public string MfrId { get; set; }
        [XmlAttribute(AttributeName = "DevTypeCode")]
        public string DevTypeCode { get; set; }
    }

    [XmlRoot(ElementName = "DeviceTypes")]
    public class DeviceTypes
    {
        [XmlElement(ElementName = "DeviceType")]
        public List<AMSDeviceType> DeviceType { get; set; }
    }
}
