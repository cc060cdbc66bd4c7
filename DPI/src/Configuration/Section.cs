using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Any section under configuration 
    /// </summary>
    public abstract class Section : ConfigurationElement, ISection
    {
        /// <summary>
        /// Configuration instance of which this section is part.
        /// </summary>
        [NonSerialized]
        protected IConfiguration _Configuration;

        /// <summary>
        /// Does the actual XML parsing, for each section a reader is used to pass the necessary information
        /// </summary>
        /// <param name="reader">XML reader parameter.</param>
        public abstract void Process(ConfigXmlReader reader);

        /// <summary>
        /// Default constructor for Section
        /// </summary>
        /// <param name="name">The Container node name</param>
        /// <param name="configuration">Configuration root instance to which this section belongs.</param>
        public Section(string name, IConfiguration configuration) : base(name)
        {
            // _Configuration is NonSerialized, so a deserialized section holds null here until it
            // is assigned again; the constructor does not check for null.
            this._Configuration = configuration;
        }
    }
}
