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
        }

        [Fact]
        public void CountBelowTheMinimumIsRaisedToFifty()
        {
            string hashed = _passwordHash.CreateFromUserInputWithCount("few", 3);
            Assert.StartsWith("50|", hashed);
            Assert.True(_passwordHash.VerifyPassword("few", hashed));
        }

        [Fact]
        public void PersistedValueInTheWrongFormatThrows()
        {
            Assert.Throws<ArgumentException>(() => _passwordHash.VerifyPassword("any", "10000|no-hash"));
            Assert.Throws<ArgumentException>(() => _passwordHash.VerifyPassword("any", " "));
        }
    }
}
