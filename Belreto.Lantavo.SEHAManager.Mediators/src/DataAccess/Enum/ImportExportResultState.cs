namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// The outcome of an import or export.
    /// </summary>
    public enum ImportExportResultState
    {
        Ok,
        /// <summary>
        /// The import completed, and per-object problems are listed in ExceptionsOnObjects.
        /// </summary>
        OkButErrorsLogged,
        Failed
    }
}
