namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A control mode of the actuator: its code and description.
    /// </summary>
    public class ControlModeInfoDTO
    {
        /// <summary>
        /// A short holds values from -32768 to 32767.
        /// </summary>
        public short Code { get; set; }

        public string Description { get; set; }
    }
}
