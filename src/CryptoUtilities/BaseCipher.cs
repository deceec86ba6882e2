using System;
using System.IO;
using System.Linq;
using System.Text;
using LogWrapper;

namespace CryptoUtilities
{
    /// <summary>
    /// The byte[] Encrypt and Decrypt here only log and return null, so a derived class must
    /// override both. The string, file and signature helpers all build on those two.
    /// </summary>
    public abstract class BaseCipher
    {
        // Size limits for whole-file encryption and decryption;
        // the decryption limit allows for one extra block of padding.
        protected static long Max_File_Encrypt = 8388608; //8M
        /// <summary>
        /// Worked: an 8,388,608-byte file encrypts to 8,388,624 bytes, because PKCS7 adds a full
        /// block when the length is a multiple of 16.
        /// </summary>
        protected static long Max_File_Decrypt = Max_File_Encrypt + 16;

        public virtual byte[] Encrypt(byte[] sourceBytes)
        {
            Logger.Error("BaseCipher.Encrypt Fail: Please implement it in derived classes");
            return null;
        }

        //if encryption fail, this function return null
        public virtual byte[] Encrypt(string sourceContent)
        {
            byte[] toBeEncryptedBytes = null;
            byte[] encryptedBytes = null;

            // Empty or whitespace-only text gives null, not an encrypted empty string. An
            // exception from the derived Encrypt is logged here and also turns into null.
            if (string.IsNullOrWhiteSpace(sourceContent))
                return null;

            try
            {
                toBeEncryptedBytes = Encoding.UTF8.GetBytes(sourceContent);
                encryptedBytes = Encrypt(toBeEncryptedBytes);
            }
            catch (Exception e)
            {
                Logger.Error("The string encryption failed! Exception:" + e.Message);
            }

            return encryptedBytes;
        }

        //if encryption fail, return null
        public string EncryptToString(string dataString)
        {
            // The Base64 output is the form DecryptFromString expects back.
            if (string.IsNullOrWhiteSpace(dataString))
                return null;

            byte[] encryptedBytes = Encrypt(dataString); //if encryption fail, return value is null

            if (encryptedBytes != null)
                return Convert.ToBase64String(encryptedBytes);
            else
                return null;
        }

        //if encryption fail, return false
        public bool EncryptFile(string srcFile, string dstFile)
        {
            bool result = false;
            if (!File.Exists(srcFile))
                return result;

            FileStream stream = null;
            try
            {
                stream = new FileStream(srcFile, FileMode.Open, FileAccess.Read);
                // The size is checked before anything is read. The finally block closes the source
                // stream on this early return.
                if (stream.Length > Max_File_Encrypt)
                {
                    //if you get this message, you MUST modify the Encrypt(byte[] sourceBytes) to encrypt it in a loop stream
                    Logger.Error("The size of the encrypted file exceeds the encrypted file size threshold!");
                    return false;
                }
                
                byte[] sourceBytes = new byte[stream.Length];
                stream.Read(sourceBytes, 0, sourceBytes.Length);
                stream.Close();
                stream = null;

                byte[] encryptedBytes = Encrypt(sourceBytes);
                if (encryptedBytes != null)
                {
                    // dstFile is removed only after encryption succeeded, so a failed encryption
                    // leaves an existing destination untouched.
                    if (File.Exists(dstFile))
                        File.Delete(dstFile);
                    stream = new FileStream(dstFile, FileMode.Create, FileAccess.ReadWrite);
                    stream.Write(encryptedBytes, 0, encryptedBytes.Length);
                    result = true;
                }
                else
                {
                    Logger.Warn("EncryptFile()  failed, file:" + srcFile);
                }

                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("EncryptFile() exceptions:" + e);
            }
            finally
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("close file error" + ex);
                }
            }

            return result;
        }


        public virtual byte[] Decrypt(byte[] encryptorByte)
        {
            Logger.Error("BaseCipher.Dncrypt Fail: Please implement it in derived classes");
            return null;
        }

        /// <summary>
        /// Returns null for blank input, invalid Base64, or a Decrypt that returns null. None of
        /// these throws to the caller.
        /// </summary>
        public string DecryptFromString(string dataString)
        {
            if (string.IsNullOrWhiteSpace(dataString))
            {
                Logger.Error("BaseCipher.Dncrypt Fail: dataString is null");
                return null;
            }

            string plainText = null;
            byte[] encryptedBytes = null;
            byte[] decryptedBytes = null;
            try
            {
                encryptedBytes = Convert.FromBase64String(dataString);
                decryptedBytes = Decrypt(encryptedBytes);
                if (decryptedBytes != null)
                    plainText = Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (FormatException fe)
            {
                Logger.Error("The length of " + dataString + @" (ignoring spaces) is not a multiple of 0 or 4! FormatException:" + fe.Message);
            }
            catch (ArgumentException ae)
            {
                Logger.Error(string.Format("The byte {0} contains invalid Unicode code points! ArgumentException:{1}", decryptedBytes, ae.Message));
            }
            catch (Exception e)
            {
                Logger.Error("The string " + dataString + " decryption failed! Exception:" + e.Message);
            }

            return plainText;
        }

        /// <summary>
        /// Same steps as EncryptFile, but with Decrypt and the decryption size rule.
        /// </summary>
        public bool DecryptFile(string srcFile, string dstFile)
        {
            bool result = false;
            if (!File.Exists(srcFile))
                return result;

            FileStream stream = null;
            try
            {
                stream = new FileStream(srcFile, FileMode.Open, FileAccess.Read);
                // Above the encryption limit, only a file of exactly Max_File_Decrypt bytes is
                // accepted. That is the ciphertext of a file exactly at the limit. For example,
                // 8,388,624 passes and 8,388,620 is refused.
                if (stream.Length > Max_File_Encrypt && stream.Length != Max_File_Decrypt)
                {
                    //if you get this message, you MUST modify the Decrypt(byte[] encryptorByte) to decrypt it in a loop stream
                    Logger.Error("The size of the decrypted file exceeds the decrypted file size threshold!");
                    return false;
                }

                byte[] sourceBytes = new byte[stream.Length];
                stream.Read(sourceBytes, 0, sourceBytes.Length);
                stream.Close();
                stream = null;

                byte[] deSourceBytes = Decrypt(sourceBytes);
                if (deSourceBytes != null)
                {
                    // As in EncryptFile, the destination is replaced only after decryption
                    // succeeded.
                    if (File.Exists(dstFile))
                        File.Delete(dstFile);
                    stream = new FileStream(dstFile, FileMode.Create, FileAccess.ReadWrite);
                    stream.Write(deSourceBytes, 0, deSourceBytes.Length);
                    result = true;
                }
                else
                {
                    Logger.Warn("DecryptFile()  failed, file:" + srcFile);
                }

                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("DecryptFile() exceptions:" + e);
            }
            finally
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("close file error" + ex);
                }
            }

            return result;
        }


        /// <summary>
        /// Use this method to generate the signature for base string, here with SHA256Hash used in this method.
        /// </summary>
        /// <param name="inputString">the string to be signatured</param>
        /// <returns>the signature formated bytes</returns>
        public virtual byte[] GetSignature(string inputString)
        {
            // The signature is the 32-byte hash encrypted with this cipher. With
            // AlgorithemicCipher that gives 48 bytes, and anyone holding the same seeds and salt
            // can produce it. A null inputString makes GetBytes throw.
            byte[] bytes = CryptoUtils.GenerateSHA256Hash(Encoding.UTF8.GetBytes(inputString));
            return Encrypt(bytes);
        }

        /// <summary>
        /// Use this method to generate the signature for base string, here with SHA256Hash used in this method.
        /// Get the BASE64 type string result for GetSignature() method
        /// </summary>
        /// <param name="inputString">the string to be signatured</param>
        /// <returns>the signature string content base64 encoded</returns>
        public virtual string GetSignatureAsString(string inputString)
        {
            return Convert.ToBase64String(GetSignature(inputString));
        }

        /// <summary>
        /// Use this method to generate the signature for file, here with SHA256Hash algorithm used.
        /// </summary>
        /// <param name="filePath">the file path for which file will be signatured.</param>
        /// <returns>the signature formated bytes</returns>
        public virtual byte[] GetSignatureOfFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Logger.Warn("BaseCipher.GetSignatureOfFile Fail: filePath doesn't exist.");
                return null;
            }
            // If the file disappears after the existence check, the hash is null and Encrypt(null)
            // returns null.
            byte[] bytes = CryptoUtils.GenerateSHA256HashFromFile(filePath);
            return Encrypt(bytes);
        }
        /// <summary>
        /// Use this method to generate the signature for file in string format, here SHA256Hash used.
        /// </summary>
        /// <param name="filePath">the file path for which file will be signatured.</param>
        /// <returns>the signature string content base64 encoded, or null if the file can't be signed</returns>
        public virtual string GetSignatureOfFileAsString(string filePath)
        {
            byte[] signature = GetSignatureOfFile(filePath);
            if (signature == null)
                return null;
            return Convert.ToBase64String(signature);
        }

        /// <summary>
        /// Verify the signature of file should match with the hash value, this check
        /// will verify the file not be modified by anyone other.
        /// </summary>
        /// <param name="filePath">the file that to be verfied.</param>
        /// <param name="signature">the signature string which base64 encoded for signature formated bytes.</param>
        /// <returns>true: verify signature is ok, false: verify signature failed, parameters invalid.</returns>
        public virtual bool VerifySignature(string filePath, string signature)
        {
            // Checks the file by decrypting the stored signature and comparing the result byte by
            // byte with a fresh hash of the file. This needs the same key material that signed it.
            if (!File.Exists(filePath))
            {
                Logger.Error("BaseCipher.VerifySignature Fail: filePath doesn't exist.");
                return false;
            }
            if (string.IsNullOrEmpty(signature))
            {
                Logger.Error("BaseCipher.VerifySignature Fail: fileSignatureStr is null");
                return false;
            }

            byte[] sha256Checksum = CryptoUtils.GenerateSHA256HashFromFile(filePath);
            byte[] encryptedSignature = null;
            try
            {
                encryptedSignature = Convert.FromBase64String(signature);
            }
            catch
            {
                Logger.Error("BaseCipher.VerifySignature Fail: fileSignatureStr can't Convert.FromBase64String");
                return false;
            }
            byte[] fileSignature = Decrypt(encryptedSignature);
            // Both ciphers shown return null on a wrong key or corrupt data instead of throwing,
            // so this maps to false.
            if (fileSignature == null)
                return false;

            return fileSignature.SequenceEqual(sha256Checksum);
        }

    }

}
