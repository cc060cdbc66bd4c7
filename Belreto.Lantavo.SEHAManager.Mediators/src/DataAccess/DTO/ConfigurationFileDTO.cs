using System;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The content of a configuration file: header, raw object values and definition file lines.
    /// </summary>
    public class ConfigurationFileDTO
    {
        /// <summary>
        /// RawVals is not created here and may be null.
        /// </summary>
        public IList<RawObjectDTO> RawVals { get; set; }

        public string Actuator { get; set; }

        public string SoftRev { get; set; }

        public string[] AdsFileLines { get; set; }

        /// <summary>
        /// Nullable, because a file may carry no exportation date.
        /// </summary>
        public DateTime? ExportationDate { get; set; }
    }
}
