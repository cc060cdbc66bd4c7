namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure
{
    /// <summary>
    /// Class represents basic information fo an Object
    /// </summary>
    public class ObjectLightInfo
    {
        /// <summary>
        /// Both fields are left unset until the factory assigns them.
        /// </summary>
        private ObjectLightInfo()
        {
        }

        /// <summary>
        /// Mehod Factory
        /// </summary>
        /// <param name="id">Object ID</param>
        /// <param name="description">Object Description</param>
        /// <returns>New ObjectLightInfo Object</returns>
        public static ObjectLightInfo Create(short id, string description)
        {
            // No checks: a null description is stored as given.
            return new ObjectLightInfo() { ID = id, Description = description };
        }

        /// <summary>
        /// Gets or sets the unique Object ID
        /// </summary>
        public short ID { get; set; }

        /// <summary>
        /// Gets or sets the Object Description
        /// </summary>
        public string Description { get; set; }
    }
}
