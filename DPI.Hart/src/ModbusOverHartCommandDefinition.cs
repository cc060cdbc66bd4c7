namespace SOLRELIO.HART
{
    /// <summary>
    /// Config command for register or coil data tunnelled over the bus; location, address and
    /// length pick the register block read by ModbusOverHartReadCommand.
    /// </summary>
    public class ModbusOverHartCommandDefinition : HartCommandDefinition
    {
        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("isContinuous")]
        public bool IsContinuous { get; set; }

        //This property is populated via the StringLocation property - it should not
        //be populated by config XML directly
        public LocationType LocationType { get; set; } 

        /// <summary>
        /// When writing, Length is halved and rounded up to give the register count, so 3 gives 2.
        /// </summary>
        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("length")]
        public int Length { get; set; }

        /// <summary>
        /// Masked to 16 bits when put into a frame, so values above 65535 wrap.
        /// </summary>
        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("address")]
        public int Address { get; set; }

        /// <summary>
        /// Write-only: an unrecognised location string changes nothing, leaving LocationType and
        /// Access at their previous values.
        /// </summary>
        [SOLRELIO.Configuration.ConfigXMLFieldAttribute("location")]
        public string StringLocation
        {
            set
            {
                // Matching is exact and case-sensitive; the alias names DiscreteInput and
                // CoilStatus are not accepted here.
                switch(value)
                {
                    // Holding registers and coils get ReadWrite access; input registers and input
                    // bits get Read only.
                    case "HoldingRegister":
                        LocationType = SOLRELIO.HART.LocationType.HoldingRegister;
                        Access = "ReadWrite";
                        break;
                    case "InputRegister":
                        LocationType = SOLRELIO.HART.LocationType.InputRegister;
                        Access = "Read";
                        break;
                    case "InputBit":
                        LocationType = SOLRELIO.HART.LocationType.InputBit;
                        Access = "Read";
                        break;
                    case "Coil":
                        LocationType = SOLRELIO.HART.LocationType.Coil;
                        Access = "ReadWrite";
                        break;
                }
            }
        }

        public ModbusOverHartCommandDefinition()
        {
            // Names the read command used for these items by default.
            ReadCommand = "ModbusOverHartReadCommand";
        }
    }
}
