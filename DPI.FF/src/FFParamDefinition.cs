namespace SOLRELIO.FF
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Configuration entry for one parameter of an FF request or reply, filled from XML
    /// attributes of the same names.
    /// </summary>
    public class FFParamDefinition : ElementDefinition
    {
        [ConfigXMLField("length")]
        public int Length { get; set; }

        /// <summary>
        /// Byte offset of the parameter in the command data.
        /// </summary>
        [ConfigXMLField("position")]
        public int Position { get; set; }

        /// <summary>
        /// Element (subindex) of the FF parameter the value belongs to.
        /// </summary>
        [ConfigXMLField("subIndex")]
        public int SubIndex { get; set; }

        [ConfigXMLField("bitmask")]
        public int Bitmask { get; set; }

        [ConfigXMLField("shiftLeft")]
        public int ShiftLeft { get; set; }

        [ConfigXMLField("shiftRight")]
        public int ShiftRight { get; set; }

        [ConfigXMLField("group")]
        public string Group { get; set; }

        [ConfigXMLField("isConstantParam")]
        public bool IsConstantParam { get; set; }

        /// <summary>
        /// Bit fields use BitPosition and BitLength, while Position gives a byte offset.
        /// </summary>
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }

        [ConfigXMLField("bitLength")]
        public int BitLength { get; set; }

        /// <summary>
        /// Name of the request parameter whose byte this bit or byte field fills.
        /// </summary>
        [ConfigXMLField("processItemName")]
        public string ProcessItemName { get; set; } = string.Empty;

        /// <summary>
        /// The scaling factor and the operation stay as the raw attribute text.
        /// </summary>
        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        [ConfigXMLField("operation")]
        public string Operation { get; set; }

        /// <summary>
        /// Name of the device description item the parameter maps to.
        /// </summary>
        [ConfigXMLField("ddItemName")]
        public string DDItemName { get; set; }
    }
}
