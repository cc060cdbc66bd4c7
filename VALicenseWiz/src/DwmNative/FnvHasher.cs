/*
 * Computes a 32-bit FNV-1a hash of a string's UTF-16 chars; null gives 0, and an empty string
 * gives 2166136261.
 */
namespace DwmNative
{
    internal sealed class FnvHasher
    {
        internal static uint ComputeHash(string data)
        {
            uint hash = 0;

            if (data != null)
            {
                // 32-bit FNV prime
                const uint P = 16777619;

                // Perform hash calculation
                hash = 2166136261;

                for (int i = 0; i < data.Length; i++)
                {
                    // Each char is XORed in before the multiply, which wraps modulo 2^32 unless
                    // checked arithmetic is on.
                    hash = (data[i] ^ hash) * P;
                }
            }

            return hash;
        }
    }


}
