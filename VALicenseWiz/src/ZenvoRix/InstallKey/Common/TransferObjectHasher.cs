using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// Serializes a transfer object together with a keyed hash (HMAC-SHA256 of the password), so
    /// that a changed or foreign answer is refused on Deserialize. Text form:
    /// base64(xml) + "." + base64(hmac).
    /// </summary>
    public static class TransferObjectHasher
    {
        /// <summary>
        /// Deserialize must use the same password, or it throws "hash does not match".
        /// </summary>
        public static string Serialize<T>(T transferObject, string password)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            byte[] content;
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, transferObject);
                content = stream.ToArray();
            }
            // '.' is not a base64 character, so it separates the two parts unambiguously.
            return Convert.ToBase64String(content) + "." + Convert.ToBase64String(ComputeHash(content, password));
        }

        public static T Deserialize<T>(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
                throw new InstallKeyException("Empty transfer object");
            string[] parts = text.Split('.');
            // Exactly two parts are required, so any extra '.' makes the text invalid.
            if (parts.Length != 2)
                throw new InstallKeyException("Transfer object has a wrong format");
            byte[] content;
            byte[] hash;
            try
            {
                content = Convert.FromBase64String(parts[0]);
                hash = Convert.FromBase64String(parts[1]);
            }
            catch (FormatException ex)
            {
                throw new InstallKeyException("Transfer object has a wrong format", ex);
            }
            // The hash is checked before any XML is parsed, so changed content is never
            // deserialized.
            if (!ComputeHash(content, password).SequenceEqual(hash))
                throw new InstallKeyException("Transfer object hash does not match");

            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(content, XmlDictionaryReaderQuotas.Max))
            {
                return (T)serializer.ReadObject(reader);
            }
        }

        private static byte[] ComputeHash(byte[] content, string password)
        {
            // A null password is treated as the empty string.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password ?? string.Empty)))
            {
                return hmac.ComputeHash(content);
            }
        }
    }
}
