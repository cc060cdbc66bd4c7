namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The outcome of an export.
    /// </summary>
    public class ExportResultDTO
    {
        public Enum.ImportExportResultState ResultState { get; set; }

        /// <summary>
        /// Nothing here ties the text of the message to ResultState.
        /// </summary>
        public string Message { get; set; }
    }
}
