/*
 * Sets the PercentRange read and write command names for a composite integer command, with an
 * Index configured from "index".
 */
namespace SOLRELIO.Modbus
{
    public class PercentRangeCommandDefinition : CompositeIntegerCommandDefinition
    {
        [Configuration.ConfigXMLField("index")]
        public int Index { get; set; }

        public PercentRangeCommandDefinition()
        {
            ReadCommand = "PercentRangeReadCommand";
            WriteCommand = "PercentRangeWriteCommand";
        }
    }
}
