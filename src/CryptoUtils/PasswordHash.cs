/*
 * Salts and stretches passwords with PBKDF2 (Rfc2898DeriveBytes) and stores each result as one
 * text record, "iterations|saltBase64|hashBase64". The COM-visible PasswordHash maps every call
 * onto HashedPassword. Creating a hash draws a fresh random salt and serialises the record.
 * Verifying parses a stored record and recomputes the hash with that record's own salt and
 * iteration count. A positive szEncryptionKey is XORed into each password byte before hashing, so
 * the same value must be passed when creating and when verifying.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;


namespace CryptoUtils
{
    [ComVisible(true)]
    [Guid("D5624C17-435A-4416-96A9-FC3F2021FFF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPasswordHash
    {
        String CreateFromUserInput(String cleartextPassword, int szEncryptionKey = 0);
        bool VerifyPassword(String cleartextPassword, String hashedPassword, int szEncryptionKey = 0);
        String CreateFromUserInputWithCount(String cleartextPassword, int iterationCount, int szEncryptionKey = 0);
    }


    /// <summary>
    /// Holds one parsed or freshly made hash. Its values are set only in the constructor and never
    /// change afterwards.
    /// </summary>
    internal class HashedPassword
    {
        private const int DefaultHashIterations = 10000;
        private const int SaltLength = 64;
        private const int HashLength = 64;
        /// <summary>
        /// Base64 output never contains '|', so splitting a record on this character cannot cut a
        /// salt or a hash apart.
        /// </summary>
        private const char PersistenceDelimeter = '|';

        private byte[] Salt { get; }
        private byte[] Hash { get; }
        private int Iterations { get; }

        internal HashedPassword(int iterations, byte[] salt, byte[] hash)
        {
            Iterations = iterations;
            Salt = salt;
            Hash = hash;
        }

        /// <summary>
        /// The iteration count is not checked here; a zero or negative count makes the
        /// Rfc2898DeriveBytes constructor throw.
        /// </summary>
        internal static HashedPassword CreateFromUserInput(String cleartextPassword, int nIterationCount = DefaultHashIterations, int szEncryptionKey = 0)
        {
            var salt = GenerateRandomSalt();
            var hash = GenerateHash(cleartextPassword, salt, nIterationCount, szEncryptionKey);

            return new HashedPassword(nIterationCount, salt, hash);
        }

        internal static HashedPassword CreateFromPersistedValue(String persistedValue)
        {
            if (String.IsNullOrWhiteSpace(persistedValue))
            {
                throw new ArgumentException("Persisted value cannot be an empty string.");
            }

            try
            {
                // Parts after the third are ignored. A record with fewer than three parts, such as
                // "10000|abc", makes the index lookup throw, and the catch below turns that into
                // an ArgumentException.
                var parts = persistedValue.Split(PersistenceDelimeter);

                var iterations = int.Parse(parts[0], CultureInfo.InvariantCulture);
                var salt = Convert.FromBase64String(parts[1]);
                var hash = Convert.FromBase64String(parts[2]);

                return new HashedPassword(iterations, salt, hash);
            }
            catch (Exception e)
            {
                // The whole persisted value is written into the exception message, with the parse
                // error kept as the inner exception.
                throw new ArgumentException(
                    String.Format(CultureInfo.InvariantCulture, "Persisted value '{0}' is in the wrong format", persistedValue), e);
            }
        }

        internal bool VerifyPassword(String cleartextPassword, int szEncryptionKey = 0)
        {
            var newHash = GenerateHash(cleartextPassword, this.Salt, this.Iterations, szEncryptionKey);
            // SequenceEqual compares length and then every byte, so a stored hash of any length
            // other than 64 never matches.
            return newHash.SequenceEqual(this.Hash);
        }

        private static byte[] GenerateHash(String cleartext, byte[] salt, int iterations, int szEncryptionKey = 0)
        {
            // Zero and negative keys take the string branch, which hands the password to
            // Rfc2898DeriveBytes unaltered.
            if (szEncryptionKey > 0)
            {
                // Xor cleartext with szEncryptionKey
                // One byte per char while every char fits in a byte; a password with a char above 255
                // is taken as its UTF-8 bytes, so no char loses its high byte.
                byte[] baCleartext = cleartext.Any(c => c > 0xFF) ? Encoding.UTF8.GetBytes(cleartext) : cleartext.Select(c => (byte)c).ToArray();
                for (int k = 0; k < baCleartext.Length; k++)
                {
                    // Only the low 8 bits of the key count because of the byte cast; for example
                    // 'A' (0x41) with key 0x20 becomes 0x61, and key 0x120 gives the same result.
                    // Key 256 XORs with 0, so for a password with no char above 0x7F it yields the
                    // same hash as key 0.
                    baCleartext[k] = (byte)(baCleartext[k] ^ szEncryptionKey);
                }

                using (Rfc2898DeriveBytes hasher = new Rfc2898DeriveBytes(baCleartext, salt, iterations))
                {
                    // Wipes the local XORed copy of the password once the hasher has been built
                    // from it.
                    Array.Clear(baCleartext, 0, baCleartext.Length);
                    // Both branches return 64 bytes, so hashes from either branch have the same
                    // length and fit the same record format.
                    return hasher.GetBytes(HashLength);  // Key Size = 64
                }
            }
            else
            {
                using (var hasher = new Rfc2898DeriveBytes(cleartext, salt, iterations))
                {
                    return hasher.GetBytes(HashLength);  // Key Size = 64
                }
            }

        }

        private static byte[] GenerateRandomSalt()
        {
            var buffer = new byte[SaltLength];
            // Fills all 64 salt bytes with cryptographic random data, giving each stored password
            // its own salt.
            using (var saltGenerator = new RNGCryptoServiceProvider())
            {
                saltGenerator.GetBytes(buffer);
                return buffer;
            }
        }

        internal String GetPersistenceValue()
        {
            // Produces for example "10000|" followed by two 88-character Base64 strings;
            // CreateFromPersistedValue reads this layout back.
            return String.Join(PersistenceDelimeter.ToString(), Iterations, Convert.ToBase64String(Salt), Convert.ToBase64String(Hash));
        }
    }

    [ComVisible(true)]
    [Guid("ABF6AEA0-8814-4566-8757-0F122C9E8EB6")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PasswordHash : IPasswordHash
    {
        /// <summary>
        /// CreateFromUserInputWithCount raises any lower count to this floor, so 10, 0 and -5 all
        /// become 50.
        /// </summary>
        private const int MinHashIterations = 50;  // Less Secure
        private const int DefaultHashIterations = 10000;  // Highly Secure

        public String CreateFromUserInput(String cleartextPassword, int szEncryptionKey = 0)
        {
            return HashedPassword.CreateFromUserInput(cleartextPassword, DefaultHashIterations, szEncryptionKey).GetPersistenceValue();
        }

        public String CreateFromUserInputWithCount(String cleartextPassword, int iterationCount, int szEncryptionKey = 0)
        {
            iterationCount = iterationCount < MinHashIterations ? MinHashIterations : iterationCount;
            return HashedPassword.CreateFromUserInput(cleartextPassword, iterationCount, szEncryptionKey).GetPersistenceValue();
        }

        public bool VerifyPassword(String cleartextPassword, String hashedPassword, int szEncryptionKey = 0)
        {
            // The iteration count comes from the stored record, so records made with any count
            // still verify. A malformed record throws ArgumentException instead of returning
            // false.
            return HashedPassword.CreateFromPersistedValue(hashedPassword).VerifyPassword(cleartextPassword, szEncryptionKey);
        }
    }
}
