namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    /// <summary>
    /// Ads block schema
    /// </summary>
    public class AdsBlock
    {
        /// <summary>
        /// Initializes a new instance of the AdsBlock
        /// </summary>
        public AdsBlock()
        {
            // Params starts as an empty array so loaders can enumerate a block that lists no
            // parameters.
            this.Params = new AdsBlockParam[0];
        }

        /// <summary>
        /// Gets or sets the block name
        /// </summary>
        public string Block { get; set; }

        /// <summary>
        /// Gets or sets the block tab
        /// </summary>
        public string Tab { get; set; }

        /// <summary>
        /// Gets or sets the collection of block parameters
        /// </summary>
        public AdsBlockParam[] Params { get; set; }
    }
}
