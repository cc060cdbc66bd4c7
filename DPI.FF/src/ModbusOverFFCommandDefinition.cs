/*
 * Describes a register or bit read through Modbus over FF, filled from configuration XML through
 * the field attributes. Setting the location string picks both the location type and the access
 * mode. Setting the data type also names the converters unless they are already set. The
 * constructor defaults the read command and sets a scaling factor of "100".
 */
namespace SOLRELIO.FF
{
    public class ModbusOverFFCommandDefinition : FFCommandDefinition
    {
        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("isContinuous")]
        public bool IsContinuous { get; set; }

        //This property is populated via the StringLocation property - it should not
        //be populated by config XML directly
        public LocationType LocationType { get; set; } 

        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("length")]
        public int Length { get; set; }

        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("address")]
        public int Address { get; set; }

        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("location")]
        public string StringLocation
        {
            set
            {
                // Holding registers and coils get "ReadWrite", while input registers and input
                // bits get "Read". Any other string, including a different casing, matches no case
                // and leaves both properties as they were.
                switch(value)
                {
                    case "HoldingRegister":
                        LocationType = SOLRELIO.FF.LocationType.HoldingRegister;
                        Access = "ReadWrite";
                        break;
                    case "InputRegister":
                        LocationType = SOLRELIO.FF.LocationType.InputRegister;
                        Access = "Read";
                        break;
                    case "InputBit":
                        LocationType = SOLRELIO.FF.LocationType.InputBit;
                        Access = "Read";
                        break;
                    case "Coil":
                        LocationType = SOLRELIO.FF.LocationType.Coil;
                        Access = "ReadWrite";
                        break;
                }
            }
        }

        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("dataType")]
        public override string DataType
        {
            get
            {
                return base.DataType;
            }
            set
            {
                base.DataType = value;
                // Only converters that are still null are filled. A converter set before the data
                // type keeps its value, and one set afterwards replaces the data type name.
                if (DeviceToHostConverter == null)
                {
                    DeviceToHostConverter = value;
                }
                if (HostToDeviceConverter == null)
                {
                    HostToDeviceConverter = value;
                }
            }
        }

        public ModbusOverFFCommandDefinition()
        {
            ReadCommand = "ModbusOverFFReadCommand";
            ScalingFactor = "100";
        }
    }
}
