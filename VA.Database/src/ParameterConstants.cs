/*
 * Defines parameter names as string constants whose values are spaced, capitalised text rather
 * than copies of their identifiers.
 */
namespace PRINENOR.Database
{
    /// <summary>
    /// As const fields, these values are built into each assembly that references them. Renaming an
    /// identifier leaves the text unchanged, while changing the text changes what any comparison
    /// against it sees.
    /// </summary>
    public static class ParameterConstants
    {
        public const string PSTTorque = "PST Torque";
        public const string FSTTorque = "FST Torque";
        public const string PSTArchiveTorque = "PST Archive Torque";
        public const string FSTArchiveTorque = "FST Archive Torque";
        public const string Torque = "Torque";
        public const string ArchiveTorque = "Archive Torque";
        public const string PSTPressure = "PST Pressure";
        /// <summary>
        /// The value says Archived, whereas the torque archive entries say Archive.
        /// </summary>
        public const string PSTArchivedPressure = "PST Archived Pressure";
        public const string MaxTorque = "Max Torque";
        public const string TorqueProfile = "Torque Profile";
        public const string TorqueCurve = "Torque Curve";
        public const string ReferenceTorqueProfile = "Reference Torque Profile";
        public const string ReferenceTorqueCurve = "Reference Torque Curve";
        public const string PSTReferenceCurve = "PST Reference Curve";
        public const string PSTCurve = "PST Curve";
        public const string EFSCurve = "EFS Curve";
        public const string EFSReferenceCurve = "EFS Reference Curve";
        public const string SelfCalibrationPressure = "Self Calibration Pressure";
    }
}
