using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// One ECDH key pair on a NIST curve (ECDH_P256 is P-256); the shared key is the hash of the
    /// agreed secret. Mono has no ECDH, so BouncyCastle does the curve work.
    /// </summary>
    public class EcDiffieHellmanAlg
    {
        private readonly ECDomainParameters m_domain;
        private readonly AsymmetricCipherKeyPair m_keyPair;
        private readonly string m_hashName;

        public EcDiffieHellmanAlg(CngAlgorithm curve, CngAlgorithm hash)
        {
            m_domain = new ECDomainParameters(NistNamedCurves.GetByName("P-" + curve.Algorithm.Substring("ECDH_P".Length)));
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(m_domain, new SecureRandom()));
            m_keyPair = generator.GenerateKeyPair();
            m_hashName = hash.Algorithm;
        }

        /// <summary>
        /// The public point, uncompressed.
        /// </summary>
        public byte[] GetEcdhPublicKey()
        {
            return ((ECPublicKeyParameters)m_keyPair.Public).Q.GetEncoded(false);
        }

        public byte[] DeriveKeyMaterial(byte[] otherPublicKey)
        {
            var agreement = new ECDHBasicAgreement();
            agreement.Init(m_keyPair.Private);
            var otherKey = new ECPublicKeyParameters(m_domain.Curve.DecodePoint(otherPublicKey), m_domain);
            byte[] secret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(otherKey));
            using (HashAlgorithm hashAlg = HashAlgorithm.Create(m_hashName))
            {
                return hashAlg.ComputeHash(secret);
            }
        }
    }
}
