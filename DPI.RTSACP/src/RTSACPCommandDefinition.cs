using System;
using SOLRELIO.Configuration;
using SOLRELIO.DataAccess;
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    #region RTSACPCommandDefinition

    /// <summary>
    /// Base for RTS-ACP item definitions; the fields below are read from XML configuration
    /// attributes.
    /// </summary>
    public class RTSACPCommandDefinition : CommandDefinition
    {      
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPCommandDefinition"/> class.
        /// ScalingFactor defaults to the text "100".
        /// </summary>
        public RTSACPCommandDefinition()
        {
            // The command names default to "ReadCommand" and "WriteCommand". An item with no
            // readCommand or writeCommand attribute is therefore handled by the commands
            // registered under those names.
            ReadCommand = "ReadCommand";
            WriteCommand = "WriteCommand";
            // Kept as text, unlike the numeric fields. It is replaced only when the XML supplies a
            // scalingFactor attribute.
            ScalingFactor = "100";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets XML SwReqIndex.
        /// </summary>
        [ConfigXMLField("swreqindex")]
        public int SWREQIndex { get; set; }

        /// <summary>
        /// Gets or sets XML multiplier.
        /// </summary>
        [ConfigXMLField("multiplier")]
        public Double Multiplier { get; set; }

        /// <summary>
        /// Gets or sets XML offset.
        /// </summary>
        [ConfigXMLField("offset")]
        public Double Offset { get; set; }

        /// <summary>
        /// Gets or sets XML resultIndex.
        /// </summary>
        [ConfigXMLField("resultIndex")]
        public int resultIndex { get; set; }

        /// <summary>
        /// Register address of the item.
        /// </summary>
        [ConfigXMLField("address")]
        public int Address { get; set; }

        /// <summary>
        /// Length of the item in bytes.
        /// </summary>
        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        /// <summary>
        /// Command number of the item.
        /// </summary>
        [ConfigXMLField("number")]
        public int Number { get; set; }

        /// <summary>
        /// Items that name the same read command are grouped together and handled by that one
        /// command.
        /// </summary>
        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        [ConfigXMLField("writeCommand")]
        public string WriteCommand { get; set; }

        /// <summary>
        /// This name is looked up in the device-to-host converter dictionary. When no attribute
        /// gives it, the dataType setter fills it in.
        /// </summary>
        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// Converters not yet set take the data type as their name.
        /// </summary>
        [ConfigXMLField("dataType")]
        public override string DataType
        {
            get { return base.DataType; }
            // An explicit converter name survives in either attribute order. If it was set before
            // dataType, it is not null and is kept. If it is set after dataType, it overwrites the
            // copied name. An empty string also counts as set.
            set
            {
                base.DataType = value;
                if (this.DeviceToHostConverter == null)
                {
                    this.DeviceToHostConverter = value;
                }
                if (this.HostToDeviceConverter == null)
                {
                    this.HostToDeviceConverter = value;
                }
            }
        }

        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        [ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        /// <summary>
        /// Scaling factor between the host value and the device value.
        /// </summary>
        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        [ConfigXMLField("parameterType")]
        public string ParameterType { get; set; }

        [ConfigXMLField("isContinuous")]
        public bool IsContinuous { get; set; }

        [ConfigXMLField("isBigEndian")]
        public bool IsBigEndian { get; set; }

        /// <summary>
        /// Kind of request (function) the item is read or written with.
        /// </summary>
        public LocationType LocationType { get; set; }

        /// <summary>
        /// Sets LocationType from its name in the XML (e.g. "RegisterBlock"); an unknown name leaves it unchanged.
        /// </summary>
        [ConfigXMLField("location")]
        public string StringLocation
        {
            // Write-only. This Enum.TryParse overload is case-sensitive. It also accepts a numeric
            // string, even one that matches no named member. A null value simply fails to parse.
            set
            {
                LocationType locationType;
                if (Enum.TryParse(value, out locationType))
                {
                    LocationType = locationType;
                }
            }
        }

        /// <summary>
        /// Firmware download frame the item is sent with; 0 (none) for ordinary items.
        /// </summary>
        public FWLocationType FWLocationType { get; set; }

        /// <summary>
        /// Sets FWLocationType from its name in the XML (e.g. "DisplayWriteApplication"); an unknown name leaves it unchanged.
        /// </summary>
        [ConfigXMLField("fwLocation")]
        public string StringFWLocation
        {
            // The same parsing rules apply as for StringLocation: the match is case-sensitive,
            // numeric text is accepted, and anything that fails to parse keeps the earlier value.
            set
            {
                FWLocationType fwLocationType;
                if (Enum.TryParse(value, out fwLocationType))
                {
                    FWLocationType = fwLocationType;
                }
            }
        }
        #endregion
    }

    #endregion
}
