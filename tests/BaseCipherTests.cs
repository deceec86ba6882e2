/*
 * Checks file encryption, decryption and signatures on the shared MBoxCipher instance. Each test
 * registers its temporary files, and Dispose deletes them, because xUnit builds a new instance of
 * the class for every test and disposes it afterwards. The Collection attribute keeps these tests
 * from running at the same time as MBoxCipherTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CryptoUtilities;
using Xunit;

namespace Tests
{
    // Files and signatures of BaseCipher, through MBoxCipher.
    [Collection("MBoxCipher")]
    public class BaseCipherTests : IDisposable
    {
        private readonly MBoxCipher _cipher = MBoxCipher.GetInstance();
        private readonly List<string> _files = new List<string>();

        private string TempFile(string content = null)
        {
            // A GUID in N format is 32 hex digits without hyphens, so each path is a fresh name in
            // the temp folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            _files.Add(path);
            // With no content no file is created, which gives a path for an output or for a
            // missing input.
            if (content != null)
                File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // File.Delete does nothing for a path that was never created, so unwritten paths need
            // no check.
            _files.ForEach(File.Delete);
        }

        [Fact]
        public void EncryptFileThenDecryptFileGivesTheSameBytes()
        {
            string source = TempFile("file content\n");
            string encrypted = TempFile();
            string decrypted = TempFile();
            Assert.True(_cipher.EncryptFile(source, encrypted));
            Assert.True(_cipher.DecryptFile(encrypted, decrypted));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(decrypted));
        }

        [Fact]
        public void DecryptFileFailsForAFileThatIsNotItsOutputOrIsMissing()
        {
            string destination = TempFile("older content");
            // A failed decryption must leave the existing destination file untouched.
            Assert.False(_cipher.DecryptFile(TempFile("plain text, not encrypted"), destination));
            Assert.Equal("older content", File.ReadAllText(destination));
            Assert.False(_cipher.DecryptFile(TempFile(), destination));
            Assert.False(_cipher.EncryptFile(TempFile(), destination));
        }

        [Fact]
        public void SignatureVerifiesUntilTheFileChanges()
        {
            string file = TempFile("signed content");
            string signature = _cipher.GetSignatureOfFileAsString(file);
            Assert.True(_cipher.VerifySignature(file, signature));

            File.AppendAllText(file, "!");
            Assert.False(_cipher.VerifySignature(file, signature));
            // A malformed signature must give false rather than an exception.
            Assert.False(_cipher.VerifySignature(file, "not base64!"));
        }
    }
}
