namespace SOLRELIO.Common
{
    /// <summary>
    /// Specify the Modes in which an Actuator can work
    /// </summary>
    public enum ActuatorModeEnum
    {
        /// <summary>
        /// Stop Mode
        /// </summary>
        Stop,

        /// <summary>
        /// Remote mode,The actuator reacts exclusively to control signals from the process control.
        /// </summary>
        Remote,

        /// <summary>
        /// Local mode where the actuator can only be operated via the local interface
        /// </summary>
        Local,

        /// <summary>
        /// Setup mode,except during commissioning, not used - it is automatically changed to Stop Mode
        /// </summary>
        Setup
    }
}
