namespace SOLRELIO.FF
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Selects a single bit of an indexed value through BitPosition.
    /// </summary>
    public class BitIndexCommandDefinition : ModbusOverFFCommandDefinition
    {
        /// <summary>
        /// Bit offset within the indexed value, read from the bitPosition attribute.
        /// </summary>
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }

        public BitIndexCommandDefinition()
        {
            ReadCommand = "BitwiseIndexReadCommand";
        }
    }
}
