using System.Runtime.Serialization;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// A named value carried by a surety, grouped by GroupName (for example the product features).
    /// </summary>
    [DataContract(Namespace = "http://schemas.zenvorix.example/InstallKey")]
    public class SuretyProperty
    {
        public SuretyProperty()
        {
            // String is the default type, and the name/value constructor keeps it.
            this.PropertyType = EnumSuretyPropertyType.String;
        }

        public SuretyProperty(string name, string value, string groupName)
            : this()
        {
            this.Name = name;
            this.Value = value;
            this.GroupName = groupName;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public SuretyProperty(SuretyProperty other)
        {
            // Does not chain to this(), so PropertyType comes only from other. A null other throws
            // NullReferenceException.
            this.Name = other.Name;
            this.Value = other.Value;
            this.GroupName = other.GroupName;
            this.PropertyType = other.PropertyType;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public EnumSuretyPropertyType PropertyType { get; set; }
    }
}
