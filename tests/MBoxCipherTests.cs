/*
 * Checks failed string decryptions on the shared MBoxCipher instance and the static credential
 * generator.
 */
using System;
using CryptoUtilities;
using Xunit;

namespace Tests
{
    // MBoxCipher is one shared instance, so the classes that use it don't run in parallel.
    [Collection("MBoxCipher")]
    public class MBoxCipherTests
    {
        private readonly MBoxCipher _cipher = MBoxCipher.GetInstance();

        [Fact]
        public void StringRoundTripWorksAfterAFailedDecryption()
        {
            // Base64 of 16 zero bytes must give null, and the round trip that follows shows the
            // failure leaves the shared instance usable.
            Assert.Null(_cipher.DecryptFromString(Convert.ToBase64String(new byte[16])));
            Assert.Equal("hello after failure", _cipher.DecryptFromString(_cipher.EncryptToString("hello after failure")));
        }

        [Fact]
        public void DecryptFromStringGivesNullForTextThatIsNotBase64OrIsBlank()
        {
            Assert.Null(_cipher.DecryptFromString("not base64!"));
            Assert.Null(_cipher.DecryptFromString("   "));
        }

        [Fact]
        public void SosCredentialIgnoresNameCaseAndNeedsAName()
        {
            // The credential must not depend on the letter case of the name, but must depend on
            // the second argument. An empty and a null second argument must give the same result,
            // and an empty name must give null.
            byte[] credential = MBoxCipher.GenerateSosCredential("User", "cipher");
            Assert.Equal(credential, MBoxCipher.GenerateSosCredential("USER", "cipher"));
            Assert.NotEqual(credential, MBoxCipher.GenerateSosCredential("User", "other"));
            Assert.Equal(MBoxCipher.GenerateSosCredential("User", ""), MBoxCipher.GenerateSosCredential("User", null));
            Assert.Null(MBoxCipher.GenerateSosCredential("", "cipher"));
        }
    }
}
