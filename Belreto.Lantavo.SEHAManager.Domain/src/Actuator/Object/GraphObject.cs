using System;
using System.Collections.Generic;
using System.Data;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    /// <summary>
    /// Class that contains informations related to a graph object (id, header, data)
    /// </summary>
    public class GraphObject
    {
        #region Ctor
        /// <summary>
        /// Every collection starts empty and StringData starts as "", so readers never meet a null
        /// before parsing fills the object in.
        /// </summary>
        public GraphObject()
        {
            ColumnHeader = new List<string>();           
            GraphCurvesContainerHeaders = new List<GraphCurvesContainerHeader>();
            StringData = "";
            TableData = new DataTable();
        }
        #endregion

        #region Property

        /// <summary>
        /// Id of the object
        /// </summary>
        public int ObjectID { get; set; }

        /// <summary>
        /// Header of the object column details
        /// </summary>
        public List<string> ColumnHeader { get; set; }

        /// <summary>
        /// List of the headers of the container that contains curves serialized
        /// </summary>
        public List<GraphCurvesContainerHeader> GraphCurvesContainerHeaders { get; set; }

        /// <summary>
        /// String data of the object (GRAPH or STRING_TABLE)
        /// </summary>
        public string StringData { get; set; }

        /// <summary>
        /// Table data of the object
        /// </summary>
        public DataTable TableData { get; set; }

        #endregion

    }
}
