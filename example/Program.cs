/*
 * Runs the crypto utilities on the first command-line argument and prints each result: a
 * SimpleEncryption round trip under a freshly generated key, a password hash and its check, and an
 * MBoxCipher string round trip. When a file path follows, it also signs that file and checks the
 * signature.
 */
using System;
using CryptoUtilities;

namespace Example
{
    // Usage: Example "text" [file]
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without the text argument, the usage line goes to standard error and the exit code
            // is 1.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example \"text\" [file]");
                return 1;
            }
            string text = args[0];

            string key = new CryptoUtils.EncryptionKey().GenerateKey();
            CryptoUtils.SimpleEncryption simple = new CryptoUtils.SimpleEncryption();
            string encrypted = simple.Encrypt(key, text);
            Console.WriteLine("SimpleEncryption.Encrypt: " + encrypted);
            Console.WriteLine("SimpleEncryption.Decrypt: " + simple.Decrypt(key, encrypted));

            CryptoUtils.PasswordHash passwordHash = new CryptoUtils.PasswordHash();
            string hashed = passwordHash.CreateFromUserInput(text);
            Console.WriteLine("PasswordHash.CreateFromUserInput: " + hashed);
            Console.WriteLine("PasswordHash.VerifyPassword: " + passwordHash.VerifyPassword(text, hashed));

            MBoxCipher cipher = MBoxCipher.GetInstance();
            string boxed = cipher.EncryptToString(text);
            Console.WriteLine("MBoxCipher.EncryptToString: " + boxed);
            Console.WriteLine("MBoxCipher.DecryptFromString: " + cipher.DecryptFromString(boxed));

            // Only the second argument is read as a file path; any further arguments are ignored.
            if (args.Length > 1)
            {
                string signature = cipher.GetSignatureOfFileAsString(args[1]);
                Console.WriteLine("MBoxCipher.GetSignatureOfFileAsString: " + signature);
                Console.WriteLine("MBoxCipher.VerifySignature: " + cipher.VerifySignature(args[1], signature));
            }
            // The exit code is 0 even when a check printed False.
            return 0;
        }
    }
}
