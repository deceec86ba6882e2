/*
 * Checks the round trip of SimpleEncryption with keys from EncryptionKey and the rejection of a
 * wrong key or altered data. It also checks that a raw key and its Base64 form work together, and
 * covers the variant that wipes its input and returns machine-protected bytes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using CryptoUtils;
using Xunit;

namespace Tests
{
    public class SimpleEncryptionTests
    {
        private readonly SimpleEncryption _encryption = new SimpleEncryption();
        private readonly EncryptionKey _encryptionKey = new EncryptionKey();

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string key = _encryptionKey.GenerateKey();
            // Umlauts, ß and CJK characters check that text beyond ASCII survives the round trip.
            string text = "Grüße, 世界";
            Assert.Equal(text, _encryption.Decrypt(key, _encryption.Encrypt(key, text)));
        }

        [Fact]
        public void DecryptRejectsAWrongKeyOrTamperedDataAndPassesEmptyThrough()
        {
            string key = _encryptionKey.GenerateKey();
            string encrypted = _encryption.Encrypt(key, "secret");
            Assert.Throws<ArgumentException>(() => _encryption.Decrypt(_encryptionKey.GenerateKey(), encrypted));

            byte[] tampered = Convert.FromBase64String(encrypted);
            // Flips the lowest bit of byte 20 of the decoded ciphertext; decryption must then
            // throw rather than return altered text.
            tampered[20] ^= 1;
            Assert.Throws<ArgumentException>(() => _encryption.Decrypt(key, Convert.ToBase64String(tampered)));

            Assert.Equal(string.Empty, _encryption.Decrypt(key, string.Empty));
        }

        [Fact]
        public void RawKeyDecryptsWhatItsBase64FormEncrypted()
        {
            byte[] key = _encryptionKey.GenerateKeyAsByteArray();
            Assert.Equal("raw", _encryption.Decrypt2(key, _encryption.Encrypt2(key, "raw")));
            // Text encrypted under the Base64 string of a key must decrypt with Decrypt2 under the
            // same raw bytes.
            Assert.Equal("shared", _encryption.Decrypt2(key, _encryption.Encrypt(Convert.ToBase64String(key), "shared")));
        }

        [Fact]
        public void Encrypt3WipesThePlaintextAndDecrypt3ProtectsItForThisMachine()
        {
            string key = _encryptionKey.GenerateKey();
            byte[] plain = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            byte[] original = (byte[])plain.Clone();

            string encrypted = _encryption.Encrypt3(key, plain);
            // Encrypt3 must zero the caller's array, which is why the original was cloned first.
            Assert.True(plain.All(b => b == 0));

            byte[] protectedBytes = _encryption.Decrypt3(key, encrypted);
            // ProtectedData works only on Windows. Unprotect with LocalMachine scope and no
            // entropy must give back the original bytes.
            Assert.Equal(original, ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.LocalMachine));
            Assert.Null(_encryption.Decrypt3(key, string.Empty));
        }
    }
}
