namespace PRINENOR.Core
{
    using System;

    /// <summary>
    /// Constant classs
    /// </summary>
    public static class VAConstants
    {
        /// <summary>
        /// Publishing cycle constant
        /// </summary>
        public const String PublishingCycle = "O,H,H,M,H,H,M,L";
        /// <summary>
        /// Parameter for Calibration Run
        /// </summary>

        public const string IsAutoStopAfterOneCompleRead = "IsAutoStopAfterOneCompleRead";

        /// <summary>
        /// Parameters for CalibrationRun results configuration
        /// </summary>
        public const string IsOneTimeReadCompleted = "IsOneTimeReadCompleted";

        /// <summary>
        /// Parameter for Custom Chararacterization
        /// </summary>
        public const int CustomCharitemsPerGroup = 26;
        /// <summary>
        /// Number of points on a custom characterization curve.
        /// </summary>
        public const int CustomCharTotalPoints = 101;

        /// <summary>
        /// Constant for Input Charecterization
        /// </summary>
        public const string VA_InputCharacterizationType = "VA_InputCharacterizationType";
    }
}
