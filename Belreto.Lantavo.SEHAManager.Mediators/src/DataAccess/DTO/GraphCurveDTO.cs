using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A curve with its axes, series and points.
    /// </summary>
    public class GraphCurveDTO
    {
        public string X_Label { get; set; }

        public string Y_Label { get; set; }

        public string X_UM { get; set; }

        public string Y_UM { get; set; }

        /// <summary>
        /// Nothing here checks that the minimum does not exceed the maximum.
        /// </summary>
        public double X_Max { get; set; }

        public double X_Min { get; set; }

        public double Y_Max { get; set; }

        public double Y_Min { get; set; }

        /// <summary>
        /// Both series allow null entries, and nothing here keeps XSeries and YSeries the same
        /// length.
        /// </summary>
        public List<double?> XSeries { get; set; }

        public List<double?> YSeries { get; set; }

        public List<GraphCurvePointDTO> Points { get; set; }
    }
}
