using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CALRONOR.Tools.Cryptography;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// CM2: data encryption, signatures and key wrapping, as the .prilavel format uses them.
    /// </summary>
    public class CryptoTests
    {
        /// <summary>
        /// Static, so every test in the class uses the same 1000 random bytes; they change from run
        /// to run.
        /// </summary>
        private static readonly byte[] Data = RandomNumberGenerator.GetBytes(1000);

        public CryptoTests() => TestEnvironment.Init();

        private static X509Certificate2 SelfSigned()
        {
            using RSA rsa = RSA.Create(2048);
            return new CertificateRequest("CN=Test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        }

        private static string PublicKey(X509Certificate2 cert) => Convert.ToBase64String(cert.PublicKey.ExportSubjectPublicKeyInfo());

        [Theory]
        [InlineData("SM4")]
        [InlineData("TripleDES")]
        [InlineData("AES")]
        [InlineData("Rijndael")]
        public void EncryptDecryptRoundTripsOnlyWithTheKey(string name)
        {
            Algorithm algorithm = Enum.Parse<Algorithm>(name);
            // The key from GenerateSM4Key is used with every algorithm, so each algorithm must
            // accept a key of that length.
            byte[] key = CM2.GenerateSM4Key();
            byte[] encrypted = CM2.Encrypt(Data, key, algorithm);
            Assert.Equal(Data, CM2.Decrypt(encrypted, key, algorithm));

            byte[] other;
            // A wrong key may either throw, for example on a padding check, or give other bytes.
            // Both count as a refusal, and null never equals Data.
            try { other = CM2.Decrypt(encrypted, CM2.GenerateSM4Key(), algorithm); }
            catch (CryptographicException) { other = null; }
            Assert.NotEqual(Data, other);
        }

        [Fact]
        public void SignatureVerifiesOnlyForSameDataHashAndKey()
        {
            using X509Certificate2 cert = SelfSigned(), other = SelfSigned();
            byte[] sign = CM2.SignData(Data, cert, Algorithm.SHA256);
            Assert.True(CM2.VerifySignData(Data, sign, PublicKey(cert), Algorithm.SHA256));

            byte[] altered = (byte[])Data.Clone();
            altered[0] ^= 1;
            Assert.False(CM2.VerifySignData(altered, sign, PublicKey(cert), Algorithm.SHA256));
            // The same signature checked under another hash must fail, so the hash name is part of
            // verification.
            Assert.False(CM2.VerifySignData(Data, sign, PublicKey(cert), Algorithm.SHA1));
            Assert.False(CM2.VerifySignData(Data, sign, PublicKey(other), Algorithm.SHA256));
            // A key string that is not a key must give false, not throw.
            Assert.False(CM2.VerifySignData(Data, sign, "not a key", Algorithm.SHA256));
        }

        [Fact]
        public void WrappedKeyUnwrapsWithCertificatePrivateKey()
        {
            using X509Certificate2 cert = SelfSigned();
            byte[] key = CM2.GenerateSM4Key();
            Assert.Equal(key, CM2.DecryptKey(CM2.EncryptKey(key, PublicKey(cert)), cert));
        }
    }
}
