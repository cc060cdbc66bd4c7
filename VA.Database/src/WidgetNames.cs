namespace PRINENOR.Database
{
    /// <summary>
    /// Each value equals its field name; keep them identical so the name used for a widget and the
    /// string stored for it stay interchangeable.
    /// </summary>
    public static class WidgetNames
    {
        /// <summary>
        /// Widget name of Status Monitor
        /// </summary>
        public const string StatusMonitorWidget = "StatusMonitorWidget";

        /// <summary>
        /// Widget name of Detailed Set Up
        /// </summary>
        public const string DetailedSetUpWidget = "DetailedSetUpWidget";

        /// <summary>
        /// Widget name of Torque Profile
        /// </summary>
        public const string TorqueProfileWidget = "TorqueProfileWidget";

        /// <summary>
        /// Widget name of Torque Curve
        /// </summary>
        public const string TorqueCurveWidget = "TorqueCurveWidget";

        /// <summary>
        /// Widget name of XTERS232 Torque Curve
        /// </summary>
        public const string XTERS232TorqueCurveWidget = "XTERS232TorqueCurveWidget";

        /// <summary>
        /// Widget name of Max Torque Profile
        /// </summary>
        public const string MaxTorqueProfileWidget = "MaxTorqueProfileWidget";

        /// <summary>
        /// Widget name of Factory Settings
        /// </summary>
        public const string FactorySettingWidget = "FactorySettingWidget";

        /// <summary>
        /// Widget name of PSTCurveWidget
        /// </summary>
        public const string PSTCurveWidget = "PSTCurveWidget";

        /// <summary>
        /// Widget name of EFSCurveWidget
        /// </summary>
        public const string EFSCurveWidget = "EFSCurveWidget";

        /// <summary>
        /// Widget name of PressureProfile
        /// </summary>
        public const string PressureProfileWidget = "PressureProfileWidget";

        /// <summary>
        /// Widget name of PSTFSTTorqueProfileWidget
        /// </summary>
        public const string PSTFSTTorqueProfileWidget = "PSTFSTTorqueProfileWidget";
        /// <summary>
        /// Widget name of SelfCalibrationPressureProfileWidget
        /// </summary>
        public const string SelfCalibrationPressureProfileWidget = "SelfCalibrationPressureProfileWidget";
        /// <summary>
        /// Widget name of TimestampAdvancedDiagnosticsWidget
        /// </summary>
        public const string TimestampAdvancedDiagnosticsWidget = "TimestampAdvancedDiagnosticsWidget";
        /// <summary>
        /// Widget name of PositionAdvancedDiagnosticsWidget
        /// </summary>
        public const string PositionAdvancedDiagnosticsWidget = "PositionAdvancedDiagnosticsWidget";
        /// <summary>
        /// Widget name of ElapsedTimeAdvancedDiagnosticsWidget
        /// </summary>
        public const string ElapsedTimeAdvancedDiagnosticsWidget = "ElapsedTimeAdvancedDiagnosticsWidget";
    }
}
