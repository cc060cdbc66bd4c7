using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// The keyset of a product: its name and the public key (RSA key XML) that the validation
    /// service's signature is checked against. Only the service holds the private key, so no
    /// client can make a surety that verifies.
    /// </summary>
    public class KeysetFactor
    {
        /// <summary>
        /// 32 characters, leaving out I, O, 0 and 1. Because 256 is a multiple of 32, every
        /// character is equally likely from one byte.
        /// </summary>
        private const string KeyAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly string _keysetName;
        private readonly string _publicKey;

        public KeysetFactor(string keysetName, string publicKey)
        {
            this._keysetName = keysetName;
            this._publicKey = publicKey;
        }

        public string KeysetName
        {
            get { return _keysetName; }
        }

        /// <summary>
        /// The install key shown for an install guid: the guid of this keyset in groups of five
        /// characters, e.g. "ABCDE-FGHJK-...".
        /// </summary>
        public string ConvertToInstallKey(Guid installGuid)
        {
            byte[] data;
            using (SHA1 sha1 = SHA1.Create())
            {
                // The keyset name is hashed in, so one install guid gives different keys in
                // different keysets.
                data = sha1.ComputeHash(Encoding.UTF8.GetBytes(_keysetName + ":" + installGuid.ToString("N")));
            }
            StringBuilder builder = new StringBuilder();
            // Uses all 20 SHA1 bytes, giving four groups of five characters, 23 characters with
            // the dashes.
            for (int i = 0; i < 20; i++)
            {
                if (i > 0 && i % 5 == 0)
                    builder.Append('-');
                builder.Append(KeyAlphabet[data[i] % KeyAlphabet.Length]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// True only when the surety carries a signature that verifies with the public key. A
        /// missing signature or an unusable public key gives false.
        /// </summary>
        public bool IsSignatureValid(Surety surety)
        {
            if (surety == null || string.IsNullOrEmpty(surety.Signature) || string.IsNullOrEmpty(_publicKey))
                return false;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // Keeps the imported public key out of the machine's key container.
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(_publicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(surety.GetSignedContent()), "SHA256", Convert.FromBase64String(surety.Signature));
                }
            }
            catch (Exception)
            {
                // Malformed key XML, bad base64 and any other verification error all give false
                // here.
                return false;
            }
        }
    }
}
