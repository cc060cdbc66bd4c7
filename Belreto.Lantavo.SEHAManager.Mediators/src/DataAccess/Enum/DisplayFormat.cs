namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// How a value is shown. The names equal the display formats of the definition file, which are
    /// parsed into this enum by name.
    /// </summary>
    public enum DisplayFormat
    {
        /// <summary>
        /// Renaming a member makes Enum.Parse fail for that name, which aborts the whole structure
        /// parse.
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
