#region NameSpaces
using System.Xml.Serialization;
using SOLRELIO.Configuration;

#endregion NameSpaces

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Contains information about the FDT channel.
    /// </summary>
    [System.Serializable]
    public class DTMPersistantChannelDefinition
    {
        #region  Properties Getter/Setter

        /// <summary>
        /// Gets/sets Name.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets DataType.
        /// </summary>
        [XmlAttribute("DataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Gets/sets ChannelType.
        /// </summary>
        [XmlAttribute("ChannelType")]
        public string ChannelType { get; set; }

        /// <summary>
        /// Gets/sets Label.
        /// </summary>
        [XmlAttribute("Label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets/sets CommandNumber.
        /// </summary>
        [XmlAttribute("CommandNumber")]
        public int CommandNumber { get; set; }

        /// <summary>
        /// Gets/sets Operation.
        /// </summary>
        [XmlAttribute("Operation")]
        public string Operation { get; set; }

        /// <summary>
        /// Gets/sets Input.
        /// </summary>
        [ConfigXMLFieldAttribute("Input")]
        public string Input { get; set; }

        /// <summary>
        /// Gets/sets BitPosition.
        /// </summary>
        [XmlAttribute("BitPosition")]
        public int BitPosition { get; set; }
        
        /// <summary>
        /// Gets/sets BitLength.
        /// </summary>
        [XmlAttribute("BitLength")]
        public int BitLength { get; set; }
        
        /// <summary>
        /// Gets/sets Api.
        /// </summary>
        [XmlAttribute("Api")]
        public string Api { get; set; }

        /// <summary>
        /// Gets/sets ChannelNumber.
        /// </summary>
        [XmlAttribute("ChannelNumber")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Gets/sets Protected.
        /// </summary>
        [XmlAttribute("Protected")]
        public int Protected { get; set; }

        /// <summary>
        /// Gets/sets Response.
        /// </summary>
        [XmlAttribute("Response")]
        public string Response { get; set; }

        /// <summary>
        /// Gets/sets Slot.
        /// </summary>
        [XmlAttribute("Slot")]
        public int Slot { get; set; }

        /// <summary>
        /// Gets/sets Index.
        /// </summary>
        [XmlAttribute("Index")]
        public int Index { get; set; }

        /// <summary>
        /// Gets/sets SubIndex.
        /// </summary>
        [XmlAttribute("SubIndex")]
        public int SubIndex { get; set; }

        /// <summary>
        /// Gets/sets ClassId.
        /// </summary>
        [XmlAttribute("ClassId")]
        public int ClassId { get; set; }

        /// <summary>
        /// Gets/sets InstanceId.
        /// </summary>
        [XmlAttribute("InstanceId")]
        public int InstanceId { get; set; }

        /// <summary>
        /// Gets/sets AttributeId.
        /// </summary>
        [XmlAttribute("AttributeId")]
        public int AttributeId { get; set; }
        #endregion
    }

}
