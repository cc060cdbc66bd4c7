using System.Collections.Generic;
using System.Data;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The header of a graph object: its columns and curve containers.
    /// </summary>
    public class GraphObjectDTO
    {
        /// <summary>
        /// Nothing here ties ColumnHeader to the columns of TableData.
        /// </summary>
        public List<string> ColumnHeader { get; set; }

        public List<GraphCurvesContainerHeaderDTO> GraphCurvesContainerHeaders { get; set; }

        public string StringData { get; set; }

        public DataTable TableData { get; set; }

        public int ObjectID { get; set; }
    }
}
