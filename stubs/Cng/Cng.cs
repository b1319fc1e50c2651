// Stand-in for Windows CNG (ECDiffieHellmanCng, CngKey, ...), which Mono lacks.
// Only the members used by the product are provided; the real work (ECDH on
// NIST P-521, SHA-256 key derivation) is done through BouncyCastle.
// Public keys use CNG's ECCPUBLIC blob layout: magic 0x354B4345
// (BCRYPT_ECDH_PUBLIC_P521_MAGIC, little-endian), key length 66
// (little-endian), then X and Y as 66-byte big-endian unsigned values.
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace System.Security.Cryptography
{
    internal enum ECDiffieHellmanKeyDerivationFunction
    {
        Hash
    }

    internal sealed class CngAlgorithm
    {
        /// <summary>
        /// Carries no algorithm name here, unlike .NET, where CngAlgorithm.Sha256 holds the name
        /// "SHA256".
        /// </summary>
        public static readonly CngAlgorithm Sha256 = new CngAlgorithm();
    }

    internal sealed class CngKeyBlobFormat
    {
        public static readonly CngKeyBlobFormat EccPublicBlob = new CngKeyBlobFormat();
    }

    internal sealed class CngKey
    {
        private const int Magic = 0x354B4345; // BCRYPT_ECDH_PUBLIC_P521_MAGIC
        private const int KeySize = 66;
        private const int BlobSize = 8 + 2 * KeySize;

        internal static readonly ECDomainParameters Domain = CreateDomain();

        private CngKey(ECPublicKeyParameters key)
        {
            Key = key;
        }

        internal ECPublicKeyParameters Key { get; }

        public static CngKey Import(byte[] keyBlob, CngKeyBlobFormat format)
        {
            // The format argument is not read, and only a P-521 ECDH public blob passes this
            // check. CngKey.Import in .NET parses the blob according to the format given and also
            // accepts keys on other curves.
            if (keyBlob.Length != BlobSize
                || BitConverter.ToInt32(keyBlob, 0) != Magic
                || BitConverter.ToInt32(keyBlob, 4) != KeySize)
            {
                throw new CryptographicException("Not a P-521 ECDH public key blob.");
            }
            var x = new BigInteger(1, keyBlob, 8, KeySize);
            var y = new BigInteger(1, keyBlob, 8 + KeySize, KeySize);
            return new CngKey(new ECPublicKeyParameters(Domain.Curve.ValidatePoint(x, y), Domain));
        }

        internal static byte[] Export(ECPublicKeyParameters key)
        {
            var q = key.Q.Normalize();
            var blob = new byte[BlobSize];
            Array.Copy(BitConverter.GetBytes(Magic), 0, blob, 0, 4);
            Array.Copy(BitConverter.GetBytes(KeySize), 0, blob, 4, 4);
            BigIntegers.AsUnsignedByteArray(q.AffineXCoord.ToBigInteger(), blob, 8, KeySize);
            BigIntegers.AsUnsignedByteArray(q.AffineYCoord.ToBigInteger(), blob, 8 + KeySize, KeySize);
            return blob;
        }

        private static ECDomainParameters CreateDomain()
        {
            var curve = NistNamedCurves.GetByName("P-521");
            return new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H, curve.GetSeed());
        }
    }

    internal sealed class ECDiffieHellmanCngPublicKey
    {
        private readonly byte[] mBlob;

        internal ECDiffieHellmanCngPublicKey(byte[] blob)
        {
            mBlob = blob;
        }

        public byte[] ToByteArray()
        {
            return (byte[])mBlob.Clone();
        }
    }

    internal sealed class ECDiffieHellmanCng
    {
        private readonly ECPrivateKeyParameters mPrivateKey;

        public ECDiffieHellmanCng()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(CngKey.Domain, new SecureRandom()));
            var pair = generator.GenerateKeyPair();
            mPrivateKey = (ECPrivateKeyParameters)pair.Private;
            PublicKey = new ECDiffieHellmanCngPublicKey(CngKey.Export((ECPublicKeyParameters)pair.Public));
        }

        // Only the SHA-256 "Hash" derivation is done, the one that the product sets.
        public CngAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Neither this nor HashAlgorithm is read by DeriveKeyMaterial, which always hashes with
        /// SHA-256. .NET applies the chosen derivation, such as HMAC, instead.
        /// </summary>
        public ECDiffieHellmanKeyDerivationFunction KeyDerivationFunction { get; set; }

        public ECDiffieHellmanCngPublicKey PublicKey { get; }

        public byte[] DeriveKeyMaterial(CngKey otherPartyPublicKey)
        {
            var agreement = new ECDHBasicAgreement();
            agreement.Init(mPrivateKey);
            var secret = BigIntegers.AsUnsignedByteArray(66, agreement.CalculateAgreement(otherPartyPublicKey.Key));
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(secret);
            }
        }
    }
}
