/*
 * Provides a fixed set of string keys, each a public const whose value is exactly its own
 * identifier with the res_ prefix included; the class holds no state and has no methods.
 */
namespace PRINENOR.Database
{
    /// <summary>
    /// Because these are const fields, each value is copied into every assembly that references it
    /// at compile time, so editing a value means rebuilding those assemblies. Most entries match a
    /// ParameterConstants member once the res_ prefix is dropped; the pressure and trends keys do
    /// not.
    /// </summary>
    public static class LanguageVariables
    {
        public const string res_PSTTorque = "res_PSTTorque";
        public const string res_FSTTorque = "res_FSTTorque";
        public const string res_PSTArchiveTorque = "res_PSTArchiveTorque";
        public const string res_FSTArchiveTorque = "res_FSTArchiveTorque";
        public const string res_Torque = "res_Torque";
        public const string res_MaxTorque = "res_MaxTorque";
        public const string res_ArchiveTorque = "res_ArchiveTorque";
        public const string res_Pressure = "res_Pressure";
        public const string res_ArchivePressure = "res_ArchivePressure";
        public const string res_TorqueProfile = "res_TorqueProfile";
        public const string res_ReferenceTorqueProfile = "res_ReferenceTorqueProfile";
        public const string res_TorqueCurve = "res_TorqueCurve";
        public const string res_ReferenceTorqueCurve = "res_ReferenceTorqueCurve";
        public const string res_PSTCurve = "res_PSTCurve";
        public const string res_PSTReferenceCurve = "res_PSTReferenceCurve";
        public const string res_SelfCalibrationPressure = "res_SelfCalibrationPressure";
        public const string res_TrendsAnalysisByTimestamp = "res_TrendsAnalysisByTimestamp";
        public const string res_TrendsAnalysisByPosition = "res_TrendsAnalysisByPosition";
        public const string res_TrendsAnalysisByElapsedTime = "res_TrendsAnalysisByElapsedTime";
        public const string res_EFSCurve = "res_EFSCurve";
        public const string res_EFSReferenceCurve = "res_EFSReferenceCurve";
    }
}
