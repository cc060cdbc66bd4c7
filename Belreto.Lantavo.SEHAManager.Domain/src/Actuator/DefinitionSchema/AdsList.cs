namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    /// <summary>
    /// Ads list schema
    /// </summary>
    public class AdsList
    {
        /// <summary>
        /// Gets or sets the list name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the possible values
        /// </summary>
        public string[] Values { get; set; }
    }
}
