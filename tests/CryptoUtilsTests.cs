/*
 * Checks the SHA-256 helpers against a known digest and against each other, the SecureString round
 * trip and its null case, and the TLS setting.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Tests
{
    public class CryptoUtilsTests
    {
        [Fact]
        public void HashesAreSha256AsUpperCaseHex()
        {
            // 64 upper-case hex digits make up the 32-byte SHA-256 digest of the ASCII bytes of
            // abc.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
                CryptoUtilities.CryptoUtils.GenerateSHA256HashToHexString(Encoding.ASCII.GetBytes("abc")));

            byte[] content = Encoding.UTF8.GetBytes("file to hash");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                File.WriteAllBytes(path, content);
                Assert.Equal(CryptoUtilities.CryptoUtils.GenerateSHA256HashToHexString(content),
                    CryptoUtilities.CryptoUtils.GenSHA256HashStringFromFile(path));
            }
            finally
            {
                // Runs even when an assertion fails, so the temp file is not left behind.
                File.Delete(path);
            }
        }

        [Fact]
        public void SecureStringRoundTripAndNull()
        {
            Assert.Equal("p@ss wörd", CryptoUtilities.CryptoUtils.SecureStringToString(CryptoUtilities.CryptoUtils.StringToSecureString("p@ss wörd")));
            Assert.Null(CryptoUtilities.CryptoUtils.SecureStringToString(null));
        }

        [Fact]
        public void DefaultTlsConfigurationIsTls12()
        {
            // Starts from plain TLS, so the assertion passes only if the call replaces the value;
            // expecting exactly Tls12 also rules out Tls12 being added to the old flag. The
            // setting is process-wide and stays for later tests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            CryptoUtilities.CryptoUtils.SetupDefaultTLSConfiguration();
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        }
    }
}
