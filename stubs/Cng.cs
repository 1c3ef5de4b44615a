// Stand-in for Windows CNG's CngKey and ECDsaCng, which Mono does not implement: named persisted ECDSA keys
// (one file per key name under the user's local application data), EccPublicBlob import, and SHA-512 signatures in
// the IEEE P1363 form, handed on to BouncyCastle. It clashes with Mono's System.Core, so this source file is compiled
// into each project that uses it (the source type wins, warning CS0436).
using System.IO;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace System.Security.Cryptography
{
    internal sealed class CngKey : IDisposable
    {
        private static readonly X9ECParameters Curve = ECNamedCurveTable.GetByName("P-521");
        internal static readonly ECDomainParameters Domain = new ECDomainParameters(Curve);

        private CngKey(ECPublicKeyParameters publicKey, ECPrivateKeyParameters privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        internal ECPublicKeyParameters PublicKey { get; }
        internal ECPrivateKeyParameters PrivateKey { get; }

        private static string KeyPath(string keyName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CngKeys", keyName);

        private static CngKey FromPrivate(BigInteger d) =>
            new CngKey(new ECPublicKeyParameters(Domain.G.Multiply(d).Normalize(), Domain), new ECPrivateKeyParameters(d, Domain));

        public static CngKey Open(string keyName)
        {
            var path = KeyPath(keyName);
            if (!File.Exists(path))
            {
                throw new CryptographicException($"The key {keyName} does not exist.");
            }

            return FromPrivate(new BigInteger(File.ReadAllText(path).Trim(), 16));
        }

        public static CngKey Create(CngAlgorithm algorithm, string keyName, CngKeyCreationParameters creationParameters)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Domain, new SecureRandom()));
            var key = FromPrivate(((ECPrivateKeyParameters)generator.GenerateKeyPair().Private).D);
            var path = KeyPath(keyName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, key.PrivateKey.D.ToString(16));

            return key;
        }

        /// <summary>Imports a BCRYPT_ECCKEY_BLOB public key: magic, key length, X and Y.</summary>
        public static CngKey Import(byte[] keyBlob, CngKeyBlobFormat format)
        {
            var length = BitConverter.ToInt32(keyBlob, 4);
            var x = new BigInteger(1, keyBlob, 8, length);
            var y = new BigInteger(1, keyBlob, 8 + length, length);

            return new CngKey(new ECPublicKeyParameters(Curve.Curve.ValidatePoint(x, y), Domain), null);
        }

        public void Dispose() { }
    }

    internal sealed class ECDsaCng : IDisposable
    {
        private readonly CngKey _key;

        public ECDsaCng(CngKey key) => _key = key;

        public CngAlgorithm HashAlgorithm { get; set; } = CngAlgorithm.Sha256;

        private ISigner Signer(bool forSigning)
        {
            var signer = SignerUtilities.GetSigner($"{HashAlgorithm.Algorithm.Replace("SHA", "SHA-")}withPLAIN-ECDSA");
            signer.Init(forSigning, forSigning ? (ICipherParameters)_key.PrivateKey : _key.PublicKey);

            return signer;
        }

        private static ISigner Feed(ISigner signer, Stream data)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
            {
                signer.BlockUpdate(buffer, 0, read);
            }

            return signer;
        }

        public byte[] SignData(Stream data) => Feed(Signer(true), data).GenerateSignature();

        public bool VerifyData(Stream data, byte[] signature) => Feed(Signer(false), data).VerifySignature(signature);

        public bool VerifyData(byte[] data, byte[] signature) => VerifyData(new MemoryStream(data), signature);

        public void Dispose() { }
    }
}
