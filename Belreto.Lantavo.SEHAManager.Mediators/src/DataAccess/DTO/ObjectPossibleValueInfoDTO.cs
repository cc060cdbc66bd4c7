namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// One of the values an enumerated object can take.
    /// </summary>
    public class ObjectPossibleValueInfoDTO
    {
        /// <summary>
        /// Copied unchanged; the list keeps the domain order of the possible values.
        /// </summary>
        public short Code { get; set; }

        public string Description { get; set; }
    }
}
