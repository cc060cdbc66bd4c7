namespace NationalInstruments.FieldBus.Wrapper.Attribute
{
    /// <summary>
    /// Status of nifGetObjectAttributes.
    /// </summary>
    internal enum ApiStatus : int
    {
        /// <summary>
        /// Only success is named; any other status casts to an unnamed value.
        /// </summary>
        SUCCESS = 0
    }

    /// <summary>
    /// Device Description item types of the attribute block.
    /// </summary>
    internal enum ItemType : short
    {
        /// <summary>
        /// Backed by short; 2 to 12 are not members.
        /// </summary>
        VARIABLE = 1,
        RECORD = 13,
        ARRAY = 14
    }
}
