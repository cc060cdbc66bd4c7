namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// Standard type for DataType (IEC 1131−3 Table 10) in Determinated Screen LowLevelObjects
    /// </summary>
    public enum StandardType
    {       
        /// <summary>
        /// The order here fixes each member's numeric value, so inserting a member in the middle
        /// renumbers every member after it.
        /// </summary>
        INT8,
        INT16,
        UINT8,
        UINT16,
        UINT32,
        VISIBLE_STRING,
        DATE,
        TIME,
        STRING_TABLE,
        BIT_STRING,
        /// <summary>
        /// NONE and ENUM follow GRAPH, so neither is 0: a StandardType field left at its default
        /// reads as INT8, not NONE.
        /// </summary>
        GRAPH,
        /// <summary>
        /// No standard type (an object not built from a standard data type).
        /// </summary>
        NONE,
        /// <summary>
        /// Enumeration: the value is one of the codes listed for the object.
        /// </summary>
        ENUM
    }
}
