/*
 * Holds one Modbus item's configuration, with properties filled from XML attributes through
 * ConfigXMLField. Setting location chooses both the LocationType and the Access, and setting
 * dataType also fills either converter that is still null. Because of that, the order in which
 * attributes are applied matters for the converters. The constructor supplies the default command
 * names and scaling factor.
 */
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    public class ModbusCommandDefinition : ElementDefinition
    {
        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("address")]
        public int Address { get; set; }

        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        [ConfigXMLField("writeCommand")]

        public string WriteCommand { get; set; }

        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// Write-only: an unrecognised text leaves both LocationType and Access unchanged, at their
        /// earlier values.
        /// </summary>
        [ConfigXMLField("location")]
        public string StringLocation
        {
            set
            {
                switch (value)
                {
                    case "HoldingRegister":
                        LocationType = LocationType.HoldingRegister;
                        // Holding registers and coils become read-write; input registers, input
                        // bits and file blocks become read-only.
                        this.Access = AccessType.ReadWrite.ToString();
                        break;
                    case "InputRegister":
                        LocationType = LocationType.InputRegister;
                        this.Access = AccessType.Read.ToString();
                        break;
                    case "InputBit":
                        LocationType = LocationType.InputBit;
                        this.Access = AccessType.Read.ToString();
                        break;
                    case "Coil":
                        LocationType = LocationType.Coil;
                        this.Access = AccessType.ReadWrite.ToString();
                        break;
                    case "FileBlock":
                        LocationType = LocationType.FileBlock;
                        this.Access = AccessType.Read.ToString();
                        break;
                }
            }
        }

        [ConfigXMLField("dataType")]
        public override string DataType
        {
            get { return base.DataType; }
            set
            {
                base.DataType = value;
                // Example: with dataType "int16" and no converters yet, both converters become
                // "int16". A converter assigned before this keeps its value, but one assigned
                // afterwards replaces it.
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

        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        /// <summary>
        /// Has no XML field of its own and is set only through the location setter.
        /// </summary>
        public LocationType LocationType { get; set; }

        [ConfigXMLField("parameterType")]
        public string ParameterType { get; set; }

        [ConfigXMLField("isContinuous")]
        public bool IsContinuous { get; set; }

        [ConfigXMLField("isBigEndian")]
        public bool IsBigEndian { get; set; }

        [ConfigXMLField("fileNumber")]
        public int FileNumber { get; set; }

        [ConfigXMLField("recordNumber")]
        public int RecordNumber { get; set; }

        [ConfigXMLField("recordLength")]
        public int RecordLength { get; set; }

        [ConfigXMLField("valueDependentOn")]
        public string ValueDependentOn { get; set; }

        public ModbusCommandDefinition()
        {
            this.ReadCommand = "ReadCommand";
            this.WriteCommand = "WriteCommand";
            // Stored as text; "100" applies when the configuration gives no scalingFactor.
            ScalingFactor = "100";
        }
    }
}
