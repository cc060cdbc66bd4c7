namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A user of the actuator's user tables.
    /// </summary>
    public class UserInfoDTO
    {
        public string UserName { get; set; }

        public bool IsSpecial { get; set; }

        /// <summary>
        /// True only when the domain user is a SpecialUserRWInfo, whatever IsSpecial says.
        /// </summary>
        public bool IsSpecialRW { get; set; }

        public int Index { get; set; }
    }
}
