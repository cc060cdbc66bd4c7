namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    /// <summary>
    /// Format used to present a value on the terminal
    /// </summary>
    public enum DisplayFormat
    {
        /// <summary>
        /// Data types match these formats by their names, so renaming a member changes behaviour.
        /// </summary>
        BIN,
        DEC,
        DEC_1,
        DEC_2,
        DEC_3,
        FLOAT,
        HEX,
        DDMM,
        DDMMYY,
        HHMM,
        HHMMSS,
        FULL_DATE,
        STRING,
        LIST,
        PASSWORD
    }
}
