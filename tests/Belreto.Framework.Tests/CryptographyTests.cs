using Belreto.Framework.Cryptography;
using Xunit;

namespace Belreto.Framework.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void RijndaelDecodeReturnsWhatEncodeWasGiven()
        {
            // The non-ASCII ä checks that the round trip keeps characters beyond ASCII.
            string encoded = Rijndael.Encode("actuator settings ä");
            Assert.NotEqual("actuator settings ä", encoded);
            Assert.Equal("actuator settings ä", Rijndael.Decode(encoded));
        }

        [Fact]
        public void Sha1HashIsTheDashedHexOfTheAsciiDigest()
        {
            // This is the SHA-1 digest of "abc", written as upper-case hex pairs joined by dashes.
            Assert.Equal("A9-99-3E-36-47-06-81-6A-BA-3E-25-71-78-50-C2-6C-9C-D0-D8-9D", SHA1.GetHash("abc"));
        }
    }
}
