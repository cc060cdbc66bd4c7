namespace SOLRELIO.HART
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Configuration entry for one parameter of a HART request or reply, filled from XML
    /// attributes of the same names.
    /// </summary>
    public class HartParamDefinition : ElementDefinition
    {
        /// <summary>
        /// -1 stays when the "index" attribute is absent.
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; } = -1;

        /// <summary>
        /// Starts at 0 when "length" is absent, unlike Index and Position, which start at -1.
        /// </summary>
        [ConfigXMLField("length")]
        public int Length { get; set; }

        /// <summary>
        /// Byte offset of the parameter in the command data; -1 when the attribute is absent.
        /// </summary>
        [ConfigXMLField("position")]
        public int Position { get; set; } = -1;

        [ConfigXMLField("bitmask")]
        public int Bitmask { get; set; }

        [ConfigXMLField("shiftLeft")]
        public int ShiftLeft { get; set; }

        [ConfigXMLField("shiftRight")]
        public int ShiftRight { get; set; }

        /// <summary>
        /// Starts as null when "group" is absent, while ProcessItemName starts empty.
        /// </summary>
        [ConfigXMLField("group")]
        public string Group { get; set; }

        /// <summary>
        /// Starts false when "isConstantParam" is absent; the same holds for isDynamicParam.
        /// </summary>
        [ConfigXMLField("isConstantParam")]
        public bool IsConstantParam { get; set; }

        [ConfigXMLField("isDynamicParam")]
        public bool IsDynamicParam { get; set; }

        /// <summary>
        /// BitPosition and BitLength both start at 0 when their attributes are absent.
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
    }
}
