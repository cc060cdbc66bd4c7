namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    /// <summary>
    /// Ads Block param, contains all the low level object definition informations
    /// for a single low level object
    /// </summary>
    public class AdsBlockParam
    {
        /// <summary>
        /// Gets or sets the param ID
        /// </summary>
        public short ID { get; set; }

        /// <summary>
        /// Gets or sets the param help text
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// Gets or sets the param name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the param short name
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Gets or sets the param flags
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// Gets or sets the param size
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Gets or sets the param object type
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets or sets the param data type
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the param components number
        /// </summary>
        public string ComponentsNumber { get; set; }

        /// <summary>
        /// Gets or sets the param display format
        /// </summary>
        public string DisplayFormat { get; set; }

        /// <summary>
        /// Gets or sets the param password level
        /// </summary>
        public string PasswordLevel { get; set; }

        /// <summary>
        /// Gets or sets the param unit of meseure
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the param default value
        /// </summary>
        public string Default { get; set; }

        /// <summary>
        /// Gets or sets the param min value
        /// </summary>
        public string Min { get; set; }

        /// <summary>
        /// Gets or sets the param max value
        /// </summary>
        public string Max { get; set; }

        /// <summary>
        /// Gets or sets the param sub index
        /// </summary>
        public string SubIndexAccess { get; set; }

        /// <summary>
        /// Gets or sets the param ads block type
        /// </summary>
        public AdsBlockParamType AdsBlockParamType { get; set; }

        /// <summary>
        /// Gets or sets the the parameter block reference
        /// </summary>
        public AdsBlock AdsBlock { get; set; }
    }
}
