using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// The licence record of one installation: its install guid, the machine identifiers it is
    /// bound to, the licensed properties, and the trial data. The validation service returns it
    /// signed (Signature); the client only trusts a surety whose signature verifies against the
    /// product's public key (see KeysetFactor).
    /// </summary>
    [DataContract(Namespace = "http://schemas.zenvorix.example/InstallKey")]
    public class Surety
    {
        /// <summary>
        /// The Name values fix the XML element names. Changing them makes stored sureties
        /// unreadable and breaks their signatures.
        /// </summary>
        [DataMember(Name = "InstallIdentifiers")]
        private List<InstallIdentifier> _installIdentifiers;

        [DataMember(Name = "Properties")]
        private List<SuretyProperty> _properties;

        [DataMember(Name = "PropertyBag")]
        private Dictionary<string, object> _propertyBag;

        public Surety()
        {
            _installIdentifiers = new List<InstallIdentifier>();
            _properties = new List<SuretyProperty>();
            _propertyBag = new Dictionary<string, object>();
        }

        [DataMember]
        public Guid InstallGuid { get; set; }

        public IList<InstallIdentifier> InstallIdentifiers
        {
            get { return _installIdentifiers; }
        }

        public IList<SuretyProperty> Properties
        {
            get { return _properties; }
        }

        public IDictionary<string, object> PropertyBag
        {
            get { return _propertyBag; }
        }

        [DataMember]
        public string Keyset { get; set; }

        [DataMember]
        public long TrialExpiresTick { get; set; }

        [DataMember]
        public long LastUsedTick { get; set; }

        [DataMember]
        public bool IsTrial { get; set; }

        [DataMember]
        public EnumValidationStatus ValidationStatus { get; set; }

        [DataMember]
        public DateTime ValidatedDateUtc { get; set; }

        [DataMember]
        public string CustomerName { get; set; }

        /// <summary>
        /// Base64 signature of the service over the surety without this member.
        /// </summary>
        [DataMember]
        public string Signature { get; set; }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer does not run the constructor, so the collections are created
            // here before the members are read.
            _installIdentifiers = new List<InstallIdentifier>();
            _properties = new List<SuretyProperty>();
            _propertyBag = new Dictionary<string, object>();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A member written as nil overwrites the lists created above with null; this puts
            // empty ones back.
            if (_installIdentifiers == null) _installIdentifiers = new List<InstallIdentifier>();
            if (_properties == null) _properties = new List<SuretyProperty>();
            if (_propertyBag == null) _propertyBag = new Dictionary<string, object>();
        }

        /// <summary>
        /// Serializes the surety of the keyset <paramref name="name"/> to text.
        /// </summary>
        public static string SerializeSurety(Surety surety, string name)
        {
            if (surety == null)
                throw new ArgumentNullException("surety");
            // Ordinal comparison, so keyset names must match case-sensitively.
            if (!string.Equals(surety.Keyset, name, StringComparison.Ordinal))
                throw new InstallKeyException("Surety does not belong to keyset " + name);
            return Write(surety);
        }

        /// <summary>
        /// Reads a surety written by SerializeSurety; a surety of another keyset is refused.
        /// </summary>
        public static Surety DeserializeSurety(string surety, string name)
        {
            if (string.IsNullOrEmpty(surety))
                throw new InstallKeyException("Empty surety");
            Surety result;
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Surety));
                using (XmlReader reader = XmlReader.Create(new StringReader(surety)))
                {
                    result = (Surety)serializer.ReadObject(reader);
                }
            }
            catch (Exception ex)
            {
                throw new InstallKeyException("Surety cannot be read", ex);
            }
            // Checked after reading, so a readable surety of another keyset still throws.
            if (!string.Equals(result.Keyset, name, StringComparison.Ordinal))
                throw new InstallKeyException("Surety does not belong to keyset " + name);
            return result;
        }

        /// <summary>
        /// The text the signature is computed over: the surety serialized without its signature.
        /// </summary>
        public string GetSignedContent()
        {
            string signature = this.Signature;
            try
            {
                // The signature is removed while writing so the text matches what was signed. The
                // finally block restores it even when Write throws.
                this.Signature = null;
                return Write(this);
            }
            finally
            {
                this.Signature = signature;
            }
        }

        private static string Write(Surety surety)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Surety));
            StringBuilder builder = new StringBuilder();
            // No XML declaration, so the signed text is the bare element. Changing these writer
            // settings changes the signed text and makes stored signatures fail.
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, surety);
            }
            return builder.ToString();
        }
    }
}
