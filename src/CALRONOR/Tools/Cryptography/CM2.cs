using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace CALRONOR.Tools.Cryptography
{
    /// <summary>
    /// Symmetric encryption (IV + CBC/PKCS7 cipher text), key wrapping and signatures with RSA.
    /// </summary>
    internal static class CM2
    {
        /// <summary>A new random 128-bit key.</summary>
        internal static byte[] GenerateSM4Key() => RandomNumberGenerator.GetBytes(16);

        /// <summary>Encrypts data with SM4, TripleDES, AES or Rijndael; the result starts with the IV.</summary>
        internal static byte[] Encrypt(byte[] data, byte[] key, Algorithm algorithm)
        {
            IBufferedCipher cipher = Cipher(algorithm);
            byte[] iv = RandomNumberGenerator.GetBytes(cipher.GetBlockSize());
            cipher.Init(true, new ParametersWithIV(new KeyParameter(key), iv));
            byte[] cipherText = cipher.DoFinal(data);
            byte[] result = new byte[iv.Length + cipherText.Length];
            Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
            Buffer.BlockCopy(cipherText, 0, result, iv.Length, cipherText.Length);
            return result;
        }

        /// <summary>Decrypts what <see cref="Encrypt"/> made; a wrong key or bad data throws CryptographicException.</summary>
        internal static byte[] Decrypt(byte[] data, byte[] key, Algorithm algorithm)
        {
            IBufferedCipher cipher = Cipher(algorithm);
            int ivLength = cipher.GetBlockSize();
            cipher.Init(false, new ParametersWithIV(new KeyParameter(key), data, 0, ivLength));
            try
            {
                return cipher.DoFinal(data, ivLength, data.Length - ivLength);
            }
            catch (CryptoException e)
            {
                throw new CryptographicException(e.Message, e);
            }
        }

        /// <summary>Wraps a key with RSA-OAEP-SHA256 for the owner of the public key (base64 DER SubjectPublicKeyInfo).</summary>
        internal static byte[] EncryptKey(byte[] key, string publicKey)
        {
            using (RSA rsa = ImportPublicKey(publicKey))
            {
                return rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA256);
            }
        }

        /// <summary>Unwraps a key with the private key of the certificate.</summary>
        internal static byte[] DecryptKey(byte[] encryptedKey, X509Certificate2 certificate)
        {
            using (RSA rsa = certificate.GetRSAPrivateKey())
            {
                return rsa.Decrypt(encryptedKey, RSAEncryptionPadding.OaepSHA256);
            }
        }

        /// <summary>Signs data (RSA PKCS#1 v1.5) with the certificate's private key; algorithm names the hash.</summary>
        internal static byte[] SignData(byte[] data, X509Certificate2 certificate, Algorithm algorithm)
        {
            using (RSA rsa = certificate.GetRSAPrivateKey())
            {
                return rsa.SignData(data, new HashAlgorithmName(algorithm.ToString()), RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>Checks a signature made by <see cref="SignData"/>; false also for a malformed key or signature.</summary>
        internal static bool VerifySignData(byte[] data, byte[] sign, string publicKey, Algorithm algorithm)
        {
            try
            {
                using (RSA rsa = ImportPublicKey(publicKey))
                {
                    return rsa.VerifyData(data, sign, new HashAlgorithmName(algorithm.ToString()), RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                return false;
            }
        }

        private static IBufferedCipher Cipher(Algorithm algorithm) =>
            CipherUtilities.GetCipher((algorithm == Algorithm.TripleDES ? "DESEDE" : algorithm.ToString()) + "/CBC/PKCS7PADDING");

        private static RSA ImportPublicKey(string publicKey)
        {
            RSA rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            return rsa;
        }
    }
}
