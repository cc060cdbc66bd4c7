using System;
using System.Linq;
using System.Reflection;
using System.Threading;

using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// The encrypted RTS-ACP session. The constructor runs the key exchange (function 0x06, item
    /// "VA_InitializeEncryption"): the host sends its NIST P-256 public key as X||Y (64 bytes, 0x20
    /// words); the device answers 128 bytes, its own public key X||Y followed by a 64-byte session
    /// nonce. Both sides compute the ECDH shared secret Z; the session key is SHA-256(Z || nonce).
    /// Frame data is then enciphered with AES-256 in counter mode, each frame starting at the counter
    /// block formed by the first 16 nonce bytes, so the data keeps its length (the word counts of
    /// the frames stay valid) and a repeated frame is enciphered the same way.
    /// The framework's ECDiffieHellman is not implemented under Mono, so the curve arithmetic comes
    /// from BouncyCastle.
    /// </summary>
    public class ECDHEncryptionDecryption
    {
        #region Constants

        public const string InitializeEncryptionItemName = "VA_InitializeEncryption";
        public const int PublicKeyLength = 64;
        public const int NonceLength = 64;
        private const int CounterBlockLength = 16;

        #endregion

        #region Private Variables

        private byte[] _SessionKey = null;
        private byte[] _InitialCounterBlock = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// True when the key exchange succeeded and the session key is set.
        /// </summary>
        public bool Initialized { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs the key exchange with the device behind the data source. Any failure leaves
        /// Initialized false and is logged.
        /// </summary>
        public ECDHEncryptionDecryption(RTSACPDataSource dataSource)
        {
            try
            {
                // P-256 has a 32-byte field, so X and Y are 32 bytes each and the public key sent
                // without its prefix is the 64 bytes in PublicKeyLength.
                X9ECParameters curve = NistNamedCurves.GetByName("P-256");
                ECDomainParameters domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
                ECKeyPairGenerator generator = new ECKeyPairGenerator();
                generator.Init(new ECKeyGenerationParameters(domain, new SecureRandom()));
                AsymmetricCipherKeyPair hostKeys = generator.GenerateKeyPair();

                // Uncompressed point 04||X||Y; the device gets X||Y.
                byte[] hostPublicKey = ((ECPublicKeyParameters)hostKeys.Public).Q.GetEncoded(false).Skip(1).ToArray();

                RTSACPCommandDefinition tag = dataSource.RTSACPConfiguration.GetDataItemDefinition(InitializeEncryptionItemName);
                // A missing item returns here without throwing, so Initialized stays false and the
                // session passes data through unchanged.
                if (tag == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "No " + InitializeEncryptionItemName + " item in the device configuration");
                    return;
                }

                RTSACPItemResult result = null;
                DiagnosticInfo diagnosticInfo = null;
                StatusCode status = dataSource.Write(new OperationContext(), new RTSACPItemValue(tag, hostPublicKey), out result, out diagnosticInfo);
                // Only a reply of exactly 128 bytes (64-byte key plus 64-byte nonce) is parsed;
                // any other length counts as a failed exchange.
                if (!StatusCode.IsGood(status) || result == null || result.ResponseFrame == null || result.ResponseFrame.Data == null
                    || result.ResponseFrame.Data.Length != PublicKeyLength + NonceLength)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Key exchange with the device failed");
                    return;
                }

                byte[] reply = result.ResponseFrame.Data;
                byte[] nonce = reply.Skip(PublicKeyLength).Take(NonceLength).ToArray();
                // Prefixing 0x04 rebuilds the uncompressed point encoding that DecodePoint
                // expects; bytes that do not decode to a point throw and land in the catch.
                byte[] devicePoint = new byte[] { 0x04 }.Concat(reply.Take(PublicKeyLength)).ToArray();
                ECPublicKeyParameters devicePublicKey = new ECPublicKeyParameters(curve.Curve.DecodePoint(devicePoint), domain);

                ECDHBasicAgreement agreement = new ECDHBasicAgreement();
                agreement.Init(hostKeys.Private);
                // Z is padded to the 32-byte field size, so a secret with leading zero bytes still
                // hashes the same on both sides.
                byte[] sharedSecret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(devicePublicKey));

                _SessionKey = DeriveSessionKey(sharedSecret, nonce);
                // The first 16 of the 64 nonce bytes form the counter block, and the whole nonce
                // also feeds the key.
                _InitialCounterBlock = nonce.Take(CounterBlockLength).ToArray();
                // Set last, only once both the key and the counter block exist; Transform relies
                // on this.
                Initialized = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Key exchange with the device failed", ex);
                Initialized = false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Enciphers frame data; the result has the same length. Null or empty data is returned as is.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            return Transform(data);
        }

        /// <summary>
        /// Deciphers frame data; the result has the same length. Null or empty data is returned as is.
        /// </summary>
        public byte[] DecryptData(byte[] data)
        {
            // Counter mode XORs the same keystream, so deciphering is the same transform as
            // enciphering.
            return Transform(data);
        }

        /// <summary>
        /// SHA-256 of the shared secret followed by the device nonce.
        /// </summary>
        public static byte[] DeriveSessionKey(byte[] sharedSecret, byte[] nonce)
        {
            Sha256Digest digest = new Sha256Digest();
            digest.BlockUpdate(sharedSecret, 0, sharedSecret.Length);
            digest.BlockUpdate(nonce, 0, nonce.Length);
            // 32 bytes, the AES-256 key length.
            byte[] key = new byte[digest.GetDigestSize()];
            digest.DoFinal(key, 0);
            return key;
        }

        #endregion

        #region Private Methods

        private byte[] Transform(byte[] data)
        {
            // Until the exchange has succeeded, data goes out and comes back unchanged.
            if (!Initialized || data == null || data.Length == 0)
            {
                return data;
            }
            // A fresh cipher per call restarts the counter, so every frame begins at the initial
            // counter block; forEncryption is true in both directions because CTR is symmetric.
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            cipher.Init(true, new ParametersWithIV(new KeyParameter(_SessionKey), _InitialCounterBlock));
            return cipher.DoFinal(data);
        }

        #endregion
    }
}
