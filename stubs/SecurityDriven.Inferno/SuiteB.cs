// Stand-in for the Inferno crypto library's SuiteB and CryptoRandom, which no package registry
// here serves. Own design on the framework's classes: AES-256-CBC under a random IV, then
// HMAC-SHA384 over IV and ciphertext (encrypt-then-MAC); both keys are derived from the given key.
// Output: IV (16 bytes) | ciphertext | tag (48 bytes).
using System;
using System.Security.Cryptography;
using System.Text;

namespace SecurityDriven.Inferno
{
    public static class SuiteB
    {
        private const int IvLength = 16;
        private const int BlockLength = 16;
        private const int TagLength = 48;

        public static byte[] Encrypt(byte[] key, ArraySegment<byte> plaintext)
        {
            byte[] iv = new CryptoRandom().NextBytes(IvLength);
            byte[] encrypted;
            using (ICryptoTransform encryptor = CreateTransform(key, iv, true))
            {
                encrypted = encryptor.TransformFinalBlock(plaintext.Array, plaintext.Offset, plaintext.Count);
            }

            byte[] result = new byte[IvLength + encrypted.Length + TagLength];
            Buffer.BlockCopy(iv, 0, result, 0, IvLength);
            Buffer.BlockCopy(encrypted, 0, result, IvLength, encrypted.Length);
            byte[] tag = ComputeTag(key, result, 0, IvLength + encrypted.Length);
            Buffer.BlockCopy(tag, 0, result, IvLength + encrypted.Length, TagLength);
            return result;
        }

        // Returns null when the input is too short or its tag doesn't match.
        public static byte[] Decrypt(byte[] key, ArraySegment<byte> ciphertext)
        {
            if (ciphertext.Count < IvLength + BlockLength + TagLength)
                return null;

            int macCount = ciphertext.Count - TagLength;
            byte[] tag = ComputeTag(key, ciphertext.Array, ciphertext.Offset, macCount);
            int difference = 0;
            for (int i = 0; i < TagLength; i++)
            {
                difference |= tag[i] ^ ciphertext.Array[ciphertext.Offset + macCount + i];
            }
            if (difference != 0)
                return null;

            byte[] iv = new byte[IvLength];
            Buffer.BlockCopy(ciphertext.Array, ciphertext.Offset, iv, 0, IvLength);
            using (ICryptoTransform decryptor = CreateTransform(key, iv, false))
            {
                return decryptor.TransformFinalBlock(ciphertext.Array, ciphertext.Offset + IvLength, macCount - IvLength);
            }
        }

        private static ICryptoTransform CreateTransform(byte[] key, byte[] iv, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] encryptionKey = DeriveKey(key, "enc", 32);
                return encrypt ? aes.CreateEncryptor(encryptionKey, iv) : aes.CreateDecryptor(encryptionKey, iv);
            }
        }

        private static byte[] ComputeTag(byte[] key, byte[] data, int offset, int count)
        {
            using (HMACSHA384 hmac = new HMACSHA384(DeriveKey(key, "mac", 48)))
            {
                return hmac.ComputeHash(data, offset, count);
            }
        }

        private static byte[] DeriveKey(byte[] key, string purpose, int length)
        {
            using (HMACSHA384 hmac = new HMACSHA384(key))
            {
                byte[] derived = new byte[length];
                Buffer.BlockCopy(hmac.ComputeHash(Encoding.UTF8.GetBytes(purpose)), 0, derived, 0, length);
                return derived;
            }
        }
    }

    public class CryptoRandom
    {
        public byte[] NextBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
