using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The header of one curve container of a graph object.
    /// </summary>
    public class GraphCurvesContainerHeaderDTO
    {
        public int ID { get; set; }

        /// <summary>
        /// Nothing here stops two items from having the same Key.
        /// </summary>
        public List<GraphCurvesContainerHeaderItemDTO> Items { get; set; }
    }
}
