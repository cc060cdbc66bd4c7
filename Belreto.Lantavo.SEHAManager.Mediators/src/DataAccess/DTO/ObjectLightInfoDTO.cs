namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// An object (or curve) ID with its description.
    /// </summary>
    public class ObjectLightInfoDTO
    {
        /// <summary>
        /// A short here, while RawObjectDTO.ID is an int.
        /// </summary>
        public short ID { get; set; }

        public string Description { get; set; }
    }
}
