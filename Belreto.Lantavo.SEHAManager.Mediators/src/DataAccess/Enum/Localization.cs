namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// The languages of the program.
    /// </summary>
    public enum Localization
    {
        /// <summary>
        /// English is the zero value, so an unset field of this type means English.
        /// </summary>
        English,
        Italian
    }
}
