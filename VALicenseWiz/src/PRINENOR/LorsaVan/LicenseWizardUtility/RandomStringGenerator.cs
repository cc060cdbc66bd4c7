using System.Security.Cryptography;
using System.Text;

namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// Random strings of upper-case letters and digits.
    /// </summary>
    public static class RandomStringGenerator
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// A length of 0 gives an empty string. A negative length throws when the array is created.
        /// </summary>
        public static string GenerateRandomString(int length)
        {
            byte[] data = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            StringBuilder builder = new StringBuilder(length);
            foreach (byte value in data)
                builder.Append(Alphabet[value % Alphabet.Length]);
            return builder.ToString();
        }
    }
}
