using System.Collections.Generic;
using System.Data;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The curves of one container of a graph object, with its data.
    /// </summary>
    public class GraphCurvesContainerDataDTO
    {
        public List<GraphCurveDTO> Curves { get; set; }

        /// <summary>
        /// StringData and TableData are independent, and nothing here keeps them in step.
        /// </summary>
        public string StringData { get; set; }

        public DataTable TableData { get; set; }
    }
}
