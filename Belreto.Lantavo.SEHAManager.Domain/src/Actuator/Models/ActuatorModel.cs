namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Models
{
    /// <summary>
    /// Supported actuator models
    /// </summary>
    public enum ActuatorModel
    {
        /// <summary>
        /// SEHA is the only supported model.
        /// </summary>
        SEHA
    }
}
