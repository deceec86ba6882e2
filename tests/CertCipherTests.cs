/*
 * Checks that text encrypted with the public certificate decrypts with the private key, loaded
 * either from the PFX file with its password or from a certificate object. It also checks that a
 * missing certificate file makes encryption give null.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CryptoUtilities;
using Xunit;

namespace Tests
{
    public class CertCipherTests
    {
        private const string PfxPassword = "test-password";
        /// <summary>
        /// test.cer and test.pfx are read from the folder the tests run from.
        /// </summary>
        private static readonly string CerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.cer");
        private static readonly string PfxPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx");

        [Fact]
        public void PublicCertificateEncryptsWhatThePrivateKeyDecrypts()
        {
            string encrypted = new CertCipher(CerPath).EncryptToString("for the key holder");
            Assert.Equal("for the key holder", new CertCipher(PfxPath, PfxPassword, false).DecryptFromString(encrypted));
            X509Certificate2 certificate = new X509Certificate2(PfxPath, PfxPassword);
            Assert.Equal("for the key holder", new CertCipher(certificate, false).DecryptFromString(encrypted));
        }

        [Fact]
        public void MissingCertificateCannotEncrypt()
        {
            // A new GUID name points at no file; construction must not throw, and EncryptToString
            // must give null.
            Assert.Null(new CertCipher(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cer")).EncryptToString("text"));
        }
    }
}
