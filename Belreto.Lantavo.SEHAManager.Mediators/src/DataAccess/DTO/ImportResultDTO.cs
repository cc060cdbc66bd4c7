using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Mediators;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The outcome of an import, with the errors met on single objects.
    /// </summary>
    public class ImportResultDTO
    {
        public Enum.ImportExportResultState ResultState { get; set; }

        public string FailureMessage { get; set; }

        /// <summary>
        /// A list, so one import can report errors on several objects. It is not created here and
        /// may be null.
        /// </summary>
        public IList<ObjectExceptionToLogDTO> ExceptionsOnObjects { get; set; }
    }
}
