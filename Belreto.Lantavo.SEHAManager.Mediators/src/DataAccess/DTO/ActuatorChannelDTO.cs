namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A communication channel the user can choose, with its display name.
    /// </summary>
    public class ActuatorChannelDTO
    {
        public Enum.ChannelType ChannelType { get; set; }

        /// <summary>
        /// The text the user sees; ChannelType holds the value that is used.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
