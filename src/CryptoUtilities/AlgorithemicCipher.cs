using System;
using System.Security.Cryptography;
using System.Text;
using LogWrapper;

namespace CryptoUtilities
{
    /*
     * Symmetric encryption and decryption class (Rijndael, CBC, PKCS7).
     * The key and IV are derived with SHA-256 from three seeds and a salt,
     * so anyone holding the same seeds and salt can decrypt the data.
    */
    public class AlgorithemicCipher : BaseCipher
    {
        /// <summary>
        /// Derived classes overwrite these four values in their own constructor and then call
        /// InitRijndaelManaged again. The base constructor has already built transforms from the
        /// values written here.
        /// </summary>
        protected string Salt = "SALT_PLACEHOLDER";
        protected string seed1 = "seed1";
        protected string seed2 = "seed2";
        protected string seed3 = "seed3";

        /// <summary>
        /// SHA-256 output is 32 bytes. Every seed buffer below is 64 bytes, holding two hashes side
        /// by side.
        /// </summary>
        private const int SHA256_LENGTH = 32;
        /// <summary>
        /// The IV is the first 16 bytes of a 32-byte hash, which matches Rijndael's default 128-bit
        /// block.
        /// </summary>
        private const int MAX_IV_LENGTH = 16;
        /// <summary>
        /// A 256-bit key matches the 32-byte hash that GenerateKey returns.
        /// </summary>
        private const int KEY_SIZE = 256;

        private ICryptoTransform _encryptor; // to speed up the multiple Encrypt/Decrypt calls better
        private ICryptoTransform _decryptor; // to speed up the multiple Encrypt/Decrypt calls better

        private object _syncRoot = new object();

        protected AlgorithemicCipher()
        {
            InitRijndaelManaged();
        }

        // Builds the encryptor and decryptor from the current seeds and salt.
        protected bool InitRijndaelManaged()
        {
            byte[] key = null;
            byte[] iv = null;
            byte[] tempseed1 = null;
            byte[] tempseed2 = null;
            byte[] tempseed3 = null;
            

            // ConvertSeed fails only when a seed or the salt is null. The transforms are then left
            // as they were.
            if (!ConvertSeed(ref tempseed1, ref tempseed2, ref tempseed3, seed1, seed2, seed3, Salt))
            {
                Logger.Fatal(this.GetType().Name + ": failed to convert cipher seeds");
                return false;
            }

            key = GenerateKey(tempseed1, tempseed2);
            if(key == null)
            {
                Logger.Fatal(this.GetType().Name + ": failed to generate cipher key");
                return false;
            }

            iv = GenerateIV(tempseed3, tempseed2);
            if (iv == null)
            {
                Logger.Fatal(this.GetType().Name + ": failed to generate cipher iv");
                return false;
            }
            
            // Key and IV are fixed for a given set of seeds and salt, so encrypting the same
            // plaintext always gives the same ciphertext.
            using (RijndaelManaged r = new RijndaelManaged())
            {
                // KeySize must be assigned before Key, because setting KeySize discards any key
                // already set.
                r.KeySize = KEY_SIZE;
                r.Key = key;
                r.IV = iv;
                r.Mode = CipherMode.CBC;
                r.Padding = PaddingMode.PKCS7;
                _encryptor = r.CreateEncryptor();
                _decryptor = r.CreateDecryptor();
            }
            
            return true;
        }

        /// <summary>
        /// Builds the three intermediate hashes: tempseed1 = SHA256(H(seed1)|H(lower salt)),
        /// tempseed2 = SHA256(H(seed2)|H(salt)), tempseed3 = SHA256(H(lower salt)|H(seed3)).
        /// Changing any half, its order or the casing step changes the key, and data encrypted
        /// earlier can no longer be decrypted.
        /// </summary>
        private bool ConvertSeed(ref byte[] tempseed1, ref byte[] tempseed2, ref byte[] tempseed3, string seed1, string seed2, string seed3, string seedSalt)
        {
            if (seed1 == null || seed2 == null || seed3 == null || seedSalt == null)
            {
                Logger.Fatal("Crypto seeds can not be null!. seed1:" + (seed1 == null ? "null" : "set")
                + ", seed2:" + (seed2 == null ? "null" : "set") + ", seed3:" + (seed3 == null ? "null" : "set") + " seedSalt:" + (seedSalt == null ? "null" : "set"));
                return false;
            }

            byte[] seedHash1 = CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(seed1));
            byte[] seedHash2 = CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(seed2));
            byte[] seedHash3 = CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(seed3));
            byte[] saltHash = CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(seedSalt));
            // Salts that differ only in case give the same tempseed1 and tempseed3 but a different
            // tempseed2.
            byte[] lowerSaltHash = CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(seedSalt.ToLower()));
            byte[] seedBuffer = new byte[SHA256_LENGTH * 2];
            seedHash1.CopyTo(seedBuffer, 0);
            Array.Copy(lowerSaltHash, 0, seedBuffer, SHA256_LENGTH, SHA256_LENGTH);
            tempseed1 = CryptoUtils.GenerateSHA256Hash(seedBuffer);
            // The buffer is reused, and both 32-byte halves are overwritten every time, so nothing
            // from the previous step leaks into this one.
            seedHash2.CopyTo(seedBuffer, 0);
            Array.Copy(saltHash, 0, seedBuffer, SHA256_LENGTH, SHA256_LENGTH);
            tempseed2 = CryptoUtils.GenerateSHA256Hash(seedBuffer);
            lowerSaltHash.CopyTo(seedBuffer, 0);
            Array.Copy(seedHash3, 0, seedBuffer, SHA256_LENGTH, SHA256_LENGTH);
            tempseed3 = CryptoUtils.GenerateSHA256Hash(seedBuffer);

            return true;
        }

        /// <summary>
        /// Derives the cipher key from two seed hashes.
        /// </summary>
        /// <param name="seed1">the salted hash of seed1, from ConvertSeed</param>
        /// <param name="seed2">the salted hash of seed2, from ConvertSeed</param>
        /// <returns></returns>
        protected virtual byte[] GenerateKey(byte[] seed1, byte[] seed2)
        {
            if (seed1 == null || seed2 == null)
                return null;

            // Inputs must be at least 32 bytes, and seed1 exactly 32 (or CopyTo throws). The
            // ConvertSeed hashes always are.
            byte[] seedBuffer = new byte[SHA256_LENGTH * 2];
            seed1.CopyTo(seedBuffer, 0);
            Array.Copy(seed2, 0, seedBuffer, SHA256_LENGTH, SHA256_LENGTH);
            return CryptoUtils.GenerateSHA256Hash(seedBuffer);
        }

        /// <summary>
        /// Derives the cipher IV from two seed hashes.
        /// </summary>
        /// <param name="seed1">the salted hash of seed3, from ConvertSeed</param>
        /// <param name="seed2">the salted hash of seed2, from ConvertSeed</param>
        /// <returns></returns>
        protected virtual byte[] GenerateIV(byte[] seed1, byte[] seed2)
        {
            if (seed1 == null || seed2 == null)
                return null;

            // IV = first 16 bytes of SHA256(tempseed3|tempseed2). The other 16 bytes of that hash
            // are dropped.
            byte[] seedBuffer = new byte[SHA256_LENGTH * 2];
            seed1.CopyTo(seedBuffer, 0);
            Array.Copy(seed2, 0, seedBuffer, SHA256_LENGTH, SHA256_LENGTH);
            byte[] bufTemp = CryptoUtils.GenerateSHA256Hash(seedBuffer);
            byte[] iv = new byte[MAX_IV_LENGTH];

            Array.Copy(bufTemp, 0, iv, 0, MAX_IV_LENGTH);
            return iv;
        }

        public override byte[] Encrypt(byte[] sourceBytes)
        {
            if (sourceBytes == null)
                return null;

            // Exceptions are not caught here. With PKCS7 the output is always one to sixteen bytes
            // longer, rounded to whole blocks: 20 bytes become 32, 32 bytes become 48, and empty
            // input becomes 16.
            return _encryptor.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
        }


        public override byte[] Decrypt(byte[] encryptedData)
        {
            byte[] decryptedData = null;

            if (encryptedData == null)
                return null;

            try
            {
                decryptedData = _decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
            catch (Exception ex)
            {
                //exceptions is thrown, for example, 'System.Security.Cryptography.CryptographicException: 'Bad Data.''
                //when the encryptor is not the same one that's inside the encrypted file keys/ivs.
                Logger.Error("AlgorithemicCipher.Dncrypt Fail exception: " + ex.Message);
                decryptedData = null;
                // a failed final block leaves the decryptor mid-stream, so the next call starts from fresh transforms
                InitRijndaelManaged();
            }

            return decryptedData;
        }
    }
}
