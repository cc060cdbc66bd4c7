namespace SOLRELIO.Common
{
    /// <summary>
    /// Constant class for FDA Variables referenced throughout DTM, when there is a need to do some custom action for the particular variable/s
    /// </summary>
    public static class FDAVariables
    {
        /// <summary>
        /// Keys the DTM matches against variable names when a variable needs custom handling; each
        /// value is the exact name the device model uses, so renaming a value breaks the match.
        /// </summary>
        public const string VA_ActuatorModeState = "VA_ActuatorModeState";
        public const string VA_XTERS232ActuatorModeState = "VA_XTERS232ActuatorModeState";
        public const string VA_ControlMode_Enumeration = "VA_ControlMode_Enumeration";
        public const string VA_InternalRegisterStatus = "VA_InternalRegisterStatus";
        public const string VA_LDMRevision = "VA_LDMRevision";
        public const string VA_DaylightSavingTime = "VA_DaylightSavingTime";
        public const string VA_TimeZone = "VA_TimeZone";
        public const string VA_ActuatorVariant = "VA_ActuatorVariant";
        public const string VA_CYTATIXDevRevision = "VA_CYTATIXDevRevision";
        public const string VA_XTEDevRevision = "VA_XTEDevRevision";
        public const string VA_LogicCardManufacturer = "VA_LogicCardManufacturer";
        /// <summary>
        /// The constant name and its string differ, so lookups must use the string value rather
        /// than the member name.
        /// </summary>
        public const string VA_CurrentUserLevel = "VA_UserLevelLogged";    
    }
}
