/*
 * Hashes a string's UTF-8 bytes with SHA-1 and returns the digest as hex text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Belreto.Framework.Cryptography
{
    public static class SHA1
    {
        public static string GetHash(string text)
        {
            var textBytes = Encoding.UTF8.GetBytes(text);
            var sha1 = new SHA1Managed();
            var bytes = sha1.ComputeHash(textBytes);
            // The 20 digest bytes become 59 characters: uppercase hex pairs joined by hyphens,
            // like "0A-1B-...".
            return BitConverter.ToString(bytes);
        }
    }
}
