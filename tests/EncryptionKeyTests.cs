/*
 * Checks that both key forms hold 64 bytes, the string form as Base64, and that two calls give
 * different keys.
 */
using System;
using CryptoUtils;
using Xunit;

namespace Tests
{
    public class EncryptionKeyTests
    {
        [Fact]
        public void KeysAreFreshSixtyFourRandomBytes()
        {
            EncryptionKey encryptionKey = new EncryptionKey();
            string key = encryptionKey.GenerateKey();
            Assert.Equal(64, Convert.FromBase64String(key).Length);
            Assert.NotEqual(key, encryptionKey.GenerateKey());

            byte[] keyBytes = encryptionKey.GenerateKeyAsByteArray();
            Assert.Equal(64, keyBytes.Length);
            Assert.NotEqual(keyBytes, encryptionKey.GenerateKeyAsByteArray());
        }
    }
}
