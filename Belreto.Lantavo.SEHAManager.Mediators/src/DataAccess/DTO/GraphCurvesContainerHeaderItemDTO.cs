namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// One key/value pair of a curve container header.
    /// </summary>
    public class GraphCurvesContainerHeaderItemDTO
    {
        /// <summary>
        /// Both parts are text, so any number must be parsed by the reader.
        /// </summary>
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
