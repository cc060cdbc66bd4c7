using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Empty configuration element with no members of its own; any content comes from
    /// ConfigurationElement.
    /// </summary>
    [Serializable]
    public class DTMDeviceTypeDefinitions : ConfigurationElement
    {
        #region c tor
        /// <summary>
        /// c tor
        /// </summary>
        public DTMDeviceTypeDefinitions()
        { 
        }
        #endregion

    }
    /// <summary>
    /// Device type description read from configuration; each property is bound to the XML attribute
    /// named in its ConfigXMLField.
    /// </summary>
    [Serializable]
    public class DTMDeviceTypeDefinition : DeviceDefinition
    {
       
        #region c tor
        /// <summary>
        /// c tor
        /// </summary>
        public DTMDeviceTypeDefinition()
        { 
        }
        #endregion

        #region properties

        /// <summary>
        /// Starts as eight zero characters, so a definition whose XML has no serialNumber still
        /// returns a non-null string.
        /// </summary>
        private string _serialNumber = "00000000";
        /// <summary>
        /// This will configure SerialNumber for DTM
        /// </summary>
        [ConfigXMLField("serialNumber")]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }
        /// <summary>
        /// String providing classification id.
        /// </summary>
        [ConfigXMLField("classificationId")]
        public string ClassificationId
        {
            set;
            get;
        }

        /// <summary>
        /// String giving reference to URL for information about the device or NULL.This need to be empty
        /// </summary>
        [ConfigXMLField("deviceTypeInformation")]
        public string DeviceTypeInformation
        {
            // The summary asks for this to be empty, yet nothing here enforces that; whatever the
            // configuration holds is kept.
            set;
            get;
        }

        /// <summary>
        ///  Date of the DTM release, as a text string of 10 characters in the form YYYY-MM-DD.
        /// </summary>
        [ConfigXMLField("date")]
        public string Date
        {
            // Kept as text, not DateTime, so the YYYY-MM-DD form is neither parsed nor checked
            // here.
            set;
            get;
        }

        /// <summary>
        /// String providing descriptive text about the device or NULL. This need to be empty
        /// </summary>
        [ConfigXMLField("descriptor")]
        public string Descriptor
        {
            set;
            get;
        }
        #endregion
    }
}
