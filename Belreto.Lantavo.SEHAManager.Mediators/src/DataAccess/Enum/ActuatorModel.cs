namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum
{
    /// <summary>
    /// The actuator models the program handles.
    /// </summary>
    public enum ActuatorModel
    {
        /// <summary>
        /// ParseActuatorModel maps only the domain model with value zero here; any other throws.
        /// </summary>
        SEHA
    }
}
