/*
 * Defines twenty compile-time string constants that name FDA special variables, each starting with
 * the VA_ prefix. Every value is spelled exactly like its own identifier. The names cover tags,
 * software version IDs, LDM and RDM temperatures, LDM revisions, actuator mode, type and number,
 * torque and position percentages, and user levels.
 */
namespace PRINENOR.Modbus
{
    /// <summary>
    /// FDA special variables names
    /// </summary>
    public static class FDAVariables
    {
        public const string VA_CustomCharPoint = "VA_CustomCharPoint";
        public const string VA_M2CPTag = "VA_M2CPTag";
        public const string VA_XTEModbusTag = "VA_XTEModbusTag";
        public const string VA_RTSModbusTag = "VA_RTSModbusTag";
        public const string VA_SoftwareVersionID = "VA_SoftwareVersionID";
        /// <summary>
        /// A name separate from VA_SoftwareVersionID that differs from it only by the FC4 suffix.
        /// </summary>
        public const string VA_SoftwareVersionIDFC4 = "VA_SoftwareVersionIDFC4";
        public const string VA_Tag = "VA_Tag";
        public const string VA_LDMTemperature = "VA_LDMTemperature";
        public const string VA_RDM1Temperature = "VA_RDM1Temperature";
        public const string VA_RDM2Temperature = "VA_RDM2Temperature";
        public const string VA_ActuatorModeState = "VA_ActuatorModeState";
        public const string VA_TorquePercentage = "VA_TorquePercentage";
        public const string VA_XTEActuatorType = "VA_XTEActuatorType";
        public const string VA_LDMRevision1 = "VA_LDMRevision1";
        public const string VA_LDMRevision2 = "VA_LDMRevision2";
        public const string VA_LDMRevision3 = "VA_LDMRevision3";
        public const string VA_ActuatorNumber = "VA_ActuatorNumber";
        public const string VA_CurrentUserLevel = "VA_CurrentUserLevel";
        public const string VA_UserLevelLogged = "VA_UserLevelLogged";
        public const string VA_PositionPercentage = "VA_PositionPercentage";
    }
}
