using System;
using CryptoUtils;
using Xunit;

namespace Tests
{
    public class SimpleEncryptionTests
    {
        private readonly SimpleEncryption _encryption = new SimpleEncryption();

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string key = new EncryptionKey().GenerateKey();
            string text = "Grüße, 世界";
            Assert.Equal(text, _encryption.Decrypt(key, _encryption.Encrypt(key, text)));
        }
    }
}
