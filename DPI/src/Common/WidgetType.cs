namespace SOLRELIO.Common
{
    /// <summary> Enumeration of the widget types.</summary>
    public enum WidgetType
    {
        /// <summary> Unidentified widget type</summary>
        None = 0,

        /// <summary> Monitoring widget type</summary>
        Monitoring = 1,

        /// <summary> Configuration widget type</summary>
        Configuration = 2,

        /// <summary> Calibration widget type</summary>
        Calibration = 3,

        /// <summary> Valve handler widget type</summary>
        ValveHandler = 4,

        /// <summary> Profiling widget type</summary>
        Profiling = 5,

        /// <summary> Restart widget type</summary>
        Restart = 6,
    }
}
