using System;
using System.Xml.Serialization;

namespace SOLRELIO.RTSACP.XML
{
    /// <summary>
    /// The register map of an RTS device (RegisterMapping.xml): FDA parameter names with their
    /// registers, formats and user levels, the commands, the units, the formats, the option mask
    /// and the parameter categories.
    /// </summary>
    [Serializable]
    [XmlRoot("RegisterMapping")]
    public class RegisterMapping
    {
        /// <summary>
        /// XmlArray with XmlArrayItem means a Parameters element holding Parameter children. When
        /// the element is absent, the array stays null, not empty, so readers must check for null.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("Parameter")]
        public RegisterMappingParameter[] Parameters { get; set; }

        [XmlArray("Commands")]
        [XmlArrayItem("Command")]
        public RegisterMappingCommand[] Commands { get; set; }

        [XmlArray("Units")]
        [XmlArrayItem("Unit")]
        public RegisterMappingUnit[] Units { get; set; }

        [XmlArray("Formats")]
        [XmlArrayItem("Format")]
        public RegisterMappingFormat[] Formats { get; set; }

        /// <summary>
        /// The features are stored under the element name OptionMask, one Feature element each.
        /// </summary>
        [XmlArray("OptionMask")]
        [XmlArrayItem("Feature")]
        public RegisterMappingFeature[] OptionMask { get; set; }

        /// <summary>
        /// Each category's OptionMaskReference names a feature of the OptionMask list by text.
        /// </summary>
        [XmlArray("ParameterCategories")]
        [XmlArrayItem("ParameterCategory")]
        public RegisterMappingParameterCategory[] ParameterCategories { get; set; }
    }

    /// <summary>
    /// A device parameter: the FDA variable name and how its register is read, shown and written.
    /// A user level of 0 means no access.
    /// </summary>
    [Serializable]
    public class RegisterMappingParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// ushort limits register numbers to 0 through 65535. A larger value makes deserialization
        /// throw, and LoadDataFromXML then returns null.
        /// </summary>
        [XmlAttribute]
        public ushort RegisterNumber { get; set; }

        [XmlAttribute]
        public int Length { get; set; }

        [XmlAttribute]
        public string DataType { get; set; }

        [XmlAttribute]
        public string VariableType { get; set; }

        /// <summary>
        /// Boolean attributes take the XML Schema forms "true", "false", "1" or "0". Any other text
        /// fails the load.
        /// </summary>
        [XmlAttribute]
        public bool IsValueSigned { get; set; }

        /// <summary>
        /// A missing numeric attribute leaves the default 0, so a parameter without ScalingFactor
        /// has a factor of 0, not 1.
        /// </summary>
        [XmlAttribute]
        public float ScalingFactor { get; set; }

        [XmlAttribute]
        public string FormatString { get; set; }

        [XmlAttribute]
        public string Formatter { get; set; }

        [XmlAttribute]
        public string Unit { get; set; }

        /// <summary>
        /// Min, max and increment are kept as text and are not parsed when the map is loaded.
        /// </summary>
        [XmlAttribute]
        public string MinValue { get; set; }

        [XmlAttribute]
        public string MaxValue { get; set; }

        [XmlAttribute]
        public string IncrementBy { get; set; }

        /// <summary>
        /// A missing user level attribute leaves 0, the same as no access.
        /// </summary>
        [XmlAttribute]
        public int ReadUserLevel { get; set; }

        [XmlAttribute]
        public int WriteUserLevel { get; set; }

        [XmlAttribute]
        public bool IsSmartCodeApplicable { get; set; }

        [XmlAttribute]
        public string UpdateMask { get; set; }

        [XmlAttribute]
        public bool IsActivated { get; set; }
    }

    /// <summary>
    /// A device command (menu item or button) and the user level needed to send it.
    /// </summary>
    [Serializable]
    public class RegisterMappingCommand
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ushort RegisterNumber { get; set; }

        [XmlAttribute]
        public int WriteUserLevel { get; set; }
    }

    /// <summary>
    /// A unit code of the device and its text.
    /// </summary>
    [Serializable]
    public class RegisterMappingUnit
    {
        /// <summary>
        /// byte limits unit codes to 0 through 255.
        /// </summary>
        [XmlAttribute]
        public byte Value { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }

    /// <summary>
    /// A format code of the device and how values of that format are shown.
    /// </summary>
    [Serializable]
    public class RegisterMappingFormat
    {
        /// <summary>
        /// byte limits format codes to 0 through 255. A parameter's FormatString and Formatter can
        /// also be set directly on the parameter.
        /// </summary>
        [XmlAttribute]
        public byte Value { get; set; }

        [XmlAttribute]
        public string DataType { get; set; }

        [XmlAttribute]
        public bool IsValueSigned { get; set; }

        [XmlAttribute]
        public string FormatString { get; set; }

        [XmlAttribute]
        public string Formatter { get; set; }

        [XmlAttribute]
        public string IncrementBy { get; set; }

        [XmlAttribute]
        public float ScalingFactor { get; set; }
    }

    /// <summary>
    /// An option of the device and whether it is activated.
    /// </summary>
    [Serializable]
    public class RegisterMappingFeature
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ushort RegisterNumber { get; set; }

        [XmlAttribute]
        public bool IsActivated { get; set; }
    }

    /// <summary>
    /// A parameter category with the user levels that see the category and its parameters.
    /// </summary>
    [Serializable]
    public class RegisterMappingParameterCategory
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ushort RegisterNumber { get; set; }

        /// <summary>
        /// Missing visibility attributes leave 0.
        /// </summary>
        [XmlAttribute]
        public int CategoryVisibility { get; set; }

        [XmlAttribute]
        public int ParametersVisibility { get; set; }

        [XmlAttribute]
        public string OptionMaskReference { get; set; }

        [XmlAttribute]
        public bool IsActivated { get; set; }
    }
}
