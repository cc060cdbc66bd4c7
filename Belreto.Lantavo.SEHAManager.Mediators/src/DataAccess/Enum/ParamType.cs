namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// The kind of an object as the definition file gives it.
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// The zero value, passed through from the domain rather than rejected.
        /// </summary>
        Unknown,
        PARAM,
        CMD,
        TABLE,
        DISPLAY,
        GRAPH,
        PUSHBUTTON,
        SELECTOR,
        SCMD
    }
}
