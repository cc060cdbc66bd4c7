namespace SOLRELIO.Localization
{
    /// <summary>
    /// Value formatter supporting range formatting.
    /// </summary>
    public interface IValueRangeFormatter: IValueFormatter
    {
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="formatString">The format.</param>
        /// <returns></returns>
        object Format(object value, string formatString);
    }
}
