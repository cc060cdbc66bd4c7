namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// What an export selection takes: everything, all parameters, all logs, one log, all graphs,
    /// one graph or one curve.
    /// </summary>
    public enum ExportationObjectType
    {
        /// <summary>
        /// Underlying values run 0 to 6 in this order; inserting a member shifts every later one.
        /// </summary>
        ALL,
        ALL_PARAM,
        ALL_LOG,
        LOG_X,
        ALL_GRAPH,
        GRAPH_X,
        CURVE_X
    }
}
