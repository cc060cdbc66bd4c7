using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// One machine identifier (for example a disk serial or a MAC address). Only its hash is
    /// compared, so the raw value never has to leave the machine.
    /// </summary>
    [DataContract(Namespace = "http://schemas.zenvorix.example/InstallKey")]
    public class InstallIdentifier
    {
        public InstallIdentifier()
        {
        }

        public InstallIdentifier(string name, string value)
        {
            this.Name = name;
            // The name is part of the hash, so the same value under two names gives two different
            // hashes.
            this.HashedValue = ComputeHash(name, value);
        }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// SHA1 of "name=value" in upper-case hex.
        /// </summary>
        [DataMember]
        public string HashedValue { get; set; }

        private static string ComputeHash(string name, string value)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // A null value is hashed as if empty, e.g. name "Mac" with a null value hashes the
                // text "Mac=".
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(name + "=" + (value ?? string.Empty)));
                // The 20 SHA1 bytes become 40 hex characters.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
