namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// An actuator object being read or written: its ID and short name.
    /// </summary>
    public class ActuatorObjectDTO
    {
        /// <summary>
        /// Kept as text, with no format or uniqueness check here.
        /// </summary>
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
