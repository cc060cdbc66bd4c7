using System;
using System.Linq;
using System.Xml.Serialization;

using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class represents data and detail of a channel
    /// deserilized from persistant channel configuration file or LoadChannel Method
    /// </summary>
    [Serializable()]
    public class DTMChannelDefinition : ElementDefinition
    {      
        /// <summary>
        /// Specifies the data length in bit of the logical channel
        /// </summary>
        [ConfigXMLFieldAttribute("bitLength")]
        public int BitLength
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the data postion in bit of the logical channel
        /// </summary>
        [ConfigXMLFieldAttribute("bitPosition")]
        public int BitPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the channel SignalInteface
        /// </summary>
        [ConfigXMLFieldAttribute("channelType")]
        public string ChannelType 
        {
            get;
            set;
        }

        /// <summary>
        /// read_only flag specifies the protectiion mode of the channel. 
        /// </summary>
        [ConfigXMLFieldAttribute("protected")]
        public int Protected
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the exact physical channel or virtual signal
        /// </summary>
        [ConfigXMLFieldAttribute("api")]
        public string Api
        {
            get;
            set;
        }

        /// <summary>
        /// Tells the DevicePort ID of the physical port. overridden a few times along the hirarchy.
        /// </summary>
        [ConfigXMLFieldAttribute("channelNumber")]
        public string ChannelNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the specific physical channel or virtual signal,
        /// Defines the offset in byte to data within the sensorTypes.
        /// Byte offset is used to distinguish between different diagnostic signals 
        /// Byte offset is used for Genric/Ethernet/Uart type of protocol only
        /// </summary>
        [ConfigXMLFieldAttribute("byteCount")]
        public int ByteCount
        {
            get;
            set;
        }
    }
}
