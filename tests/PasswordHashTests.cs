/*
 * Checks that a hash verifies only with the same password and the same key argument, that a count
 * below 50 is raised to 50, and that a persisted value of the wrong shape throws
 * ArgumentException.
 */
using System;
using CryptoUtils;
using Xunit;

namespace Tests
{
    public class PasswordHashTests
    {
        private readonly PasswordHash _passwordHash = new PasswordHash();

        [Fact]
        public void VerifyPasswordAcceptsOnlyThePasswordItWasCreatedFrom()
        {
            string hashed = _passwordHash.CreateFromUserInput("correct horse");
            Assert.True(_passwordHash.VerifyPassword("correct horse", hashed));
            Assert.False(_passwordHash.VerifyPassword("wrong horse", hashed));
        }

        [Fact]
        public void VerifyPasswordNeedsTheSameEncryptionKey()
        {
            string hashed = _passwordHash.CreateFromUserInput("keyed", 0x41);
            Assert.True(_passwordHash.VerifyPassword("keyed", hashed, 0x41));
            Assert.False(_passwordHash.VerifyPassword("keyed", hashed, 0x42));

            string wide = _passwordHash.CreateFromUserInput("\u0141", 0x41);
            Assert.True(_passwordHash.VerifyPassword("\u0141", wide, 0x41));
            // U+0141 and the letter A share the low byte 0x41, so this check fails if characters
            // are cut to one byte.
            Assert.False(_passwordHash.VerifyPassword("A", wide, 0x41));

            // stored earlier for "Grüße" with key 0x41; one byte a char within Latin-1 keeps it verifying
            const string stored = "50|umzcWXbT06CBNWk2t/AB8E2kJpERab88GPXnfH4eCMVZQJcfgHV0+vk8kd1hq30rdVWjnekJ/uA41ZUq+CoUyg==|qzFN8s14LwdtSUAR/y3P6RvoN0Cm542Aw2K5+A8IsOOpy2HRwM9xu+N2OLCZ+RA8jnVlCP6deRbkXegPdRcd0Q==";
            Assert.True(_passwordHash.VerifyPassword("Gr\u00fc\u00dfe", stored, 0x41));
        }

        [Fact]
        public void CountBelowTheMinimumIsRaisedToFifty()
        {
            string hashed = _passwordHash.CreateFromUserInputWithCount("few", 3);
            // The persisted form starts with the count and a | separator; the stored value above
            // has three fields: the count, then two Base64 parts.
            Assert.StartsWith("50|", hashed);
            Assert.True(_passwordHash.VerifyPassword("few", hashed));
        }

        [Fact]
        public void PersistedValueInTheWrongFormatThrows()
        {
            // A value with only two fields, and a blank string, both lack the three-field form and
            // must throw rather than return false.
            Assert.Throws<ArgumentException>(() => _passwordHash.VerifyPassword("any", "10000|no-hash"));
            Assert.Throws<ArgumentException>(() => _passwordHash.VerifyPassword("any", " "));
        }
    }
}
