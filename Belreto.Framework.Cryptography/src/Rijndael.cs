using System;
using System.Security.Cryptography;
using System.Text;

namespace Belreto.Framework.Cryptography
{
    /// <summary>
    /// 
    /// A Class For Encrypting Texts With Rijndael Cipher
    /// 
    /// It Needs 128bit Initialization Vector "IV" And 128bit "Key"
    ///
    /// This Class Can Deal With 128bit,192bit And 256bit Keys
    /// 
    /// </summary>
    public static class Rijndael
    {
        /// <summary>
        /// Each constant is 16 ASCII characters, which gives the 128-bit key and IV.
        /// </summary>
        private const string constKey = @"PLACEHOLDER_KEY!";
        private const string constIv = @"PLACEHOLDER_IV__";

        ///<param name="text">Text</param>
        public static string Encode(string text)
        {
            return Encode(text, constKey, constIv);
        }

        ///<param name="text">Text</param>
        ///<param name="key">Shared Key</param>
        ///<param name="iv">Initialization Vector (IV)</param>
        public static string Encode(string text, string key, string iv)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Mode = CipherMode.CFB;
            // Setting Key overrides the KeySize above. A key of 16, 24 or 32 ASCII characters
            // gives 128, 192 or 256 bits, and any other length throws. Non-ASCII characters become
            // '?'.
            rijndaelManaged.Key = Encoding.ASCII.GetBytes(key);
            // The IV must be exactly 16 bytes to match the 128-bit block size.
            rijndaelManaged.IV = Encoding.ASCII.GetBytes(iv);
            var rowBytes = Encoding.UTF8.GetBytes(text);
            var encryptedData = rijndaelManaged.CreateEncryptor().TransformFinalBlock(rowBytes, 0, rowBytes.Length);
            return Convert.ToBase64String(encryptedData);
            
        }

        ///<param name="text">Text</param>
        public static string Decode(string text)
        {
            return Decode(text, constKey, constIv);
        }
        ///<param name="text">Encrypted Text</param>
        ///<param name="key">Shared Key</param>
        ///<param name="iv">Initialization Vector (IV)</param>
        public static string Decode(string text, string key, string iv)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Mode = CipherMode.CFB;
            rijndaelManaged.Key = Encoding.ASCII.GetBytes(key);
            rijndaelManaged.IV = Encoding.ASCII.GetBytes(iv);
            // Key, IV and mode must match those used by Encode. Text that isn't Base64 throws
            // FormatException.
            var rowBytes = Convert.FromBase64String(text);
            var decryptedData = rijndaelManaged.CreateDecryptor().TransformFinalBlock(rowBytes, 0, rowBytes.Length);
            return Encoding.UTF8.GetString(decryptedData);

        }
    }
}
