using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Version details of the DTM software package; each property maps to the XML attribute named
    /// in its ConfigXMLField.
    /// </summary>
    [Serializable]
    public class DtmVersionInformation : ConfigurationElement
    {
        #region properties
        /// <summary>
        /// string containing the name of the specific DTM provider
        /// </summary>
        [ConfigXMLField("vendor")]
        public string Vendor
        {
            set;
            get;
        }
        /// <summary>
        /// string containing version identification for this release of the DTM software package
        /// </summary>
        [ConfigXMLField("version")]
        public string Version
        {
            set;
            get;
        }
        /// <summary>
        /// String providing descriptive text about the version or NULL
        /// </summary>
        [ConfigXMLField("descriptor")]
        public string Descriptor
        {
            set;
            get;
        }
        /// <summary>
        /// Date of the DTM release, as a text string of 10 characters in the form YYYY-MM-DD
        /// </summary>
        [ConfigXMLField("date")]
        public string Date
        {
            // Held as a plain string; a value that does not fit the ten-character YYYY-MM-DD form
            // is kept unchanged.
            set;
            get;
        }
        #endregion
    }
}
