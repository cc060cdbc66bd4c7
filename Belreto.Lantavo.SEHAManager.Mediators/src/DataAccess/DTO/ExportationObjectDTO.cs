namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A selection for export: everything, all parameters, all logs or graphs, or one log, graph or
    /// curve (ObjectInfo); a curve has its graph as Parent.
    /// </summary>
    public class ExportationObjectDTO
    {
        public Enum.ExportationObjectType ExportationObjectType { get; set; }

        /// <summary>
        /// Set for a single log, graph or curve selection, not for the "all" kinds.
        /// </summary>
        public ObjectLightInfoDTO ObjectInfo { get; set; }

        /// <summary>
        /// For a curve, Parent holds the graph selection that the curve belongs to.
        /// </summary>
        public ExportationObjectDTO Parent { get; set; }
    }
}
