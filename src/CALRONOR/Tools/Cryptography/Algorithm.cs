/*
 * Enumerates hash, symmetric and asymmetric cipher choices, numbered zero through eight.
 */
namespace CALRONOR.Tools.Cryptography
{
    internal enum Algorithm
    {
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        AES = 3,
        TripleDES = 4,
        Rijndael = 5,
        SM4 = 6,
        RSA = 7,
        SM2 = 8
    }
}
