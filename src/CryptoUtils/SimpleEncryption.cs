/*
 * Wraps Inferno's SuiteB encryption for COM callers, using Base64 text for both keys and
 * ciphertexts. String plaintexts are UTF-8 encoded. The *2 methods take the key as raw bytes, and
 * Encrypt3/Decrypt3 handle byte plaintexts and zero their working buffers in finally blocks.
 * Decrypt3 does not return the plaintext itself but a copy sealed with Windows DPAPI under machine
 * scope. Every failure inside the try blocks, including bad Base64, comes back as an
 * ArgumentException with a fixed message and the original as its inner exception.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SecurityDriven.Inferno;

namespace CryptoUtils
{
    [ComVisible(true)]
    [Guid("6A69F8A8-C6C6-4464-B953-E0104281167A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleEncryption
    {
        String Encrypt(string key,  string plaintext);
        String Decrypt(string key,  string encryptedData);

        String Encrypt2(byte[] key, string plaintext);  // byte[]
        String Decrypt2(byte[] key, string encryptedData);  // byte[]
    }

    /// <summary>
    /// Extends the first interface under its own GUID, so COM clients that use only the original
    /// four methods keep working.
    /// </summary>
    [ComVisible(true)]
    [Guid("C5411F88-0A01-49F5-B681-F4EB6E266F41")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleEncryption2 : ISimpleEncryption
    {
        String Encrypt3(string key, byte[] plaintext);  // byte[] plaintext input
        byte[] Decrypt3(string key, string encryptedData);  // byte[] as results
    }

    [ComVisible(true)]
    [Guid("769B69CF-A7D5-4172-80F4-07086DED7D20")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SimpleEncryption : ISimpleEncryption2
    {
        private static string Message_Decrypt_Failure = "Decryption failure";
        private static string Message_Encrypt_Failure = "Encryption failure";
        
        public String Encrypt(string key, string plaintext)
        {
            try
            {
                byte[] keyBytes = System.Convert.FromBase64String(key);    // Convert key to binary (byte array)
                // A null plaintext makes GetBytes throw; that error is wrapped like any other
                // encryption failure.
                return Convert.ToBase64String(SuiteB.Encrypt(keyBytes, new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(plaintext))));
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Encrypt_Failure, ex);
            }
        }

        public String Decrypt(string key, string encryptedData)
        {
            // Only the exact empty string returns early; null goes on to FromBase64String, fails,
            // and is rethrown as a decryption failure.
            if (encryptedData == string.Empty) { return string.Empty; }

            try
            {
                byte[] keyBytes = System.Convert.FromBase64String(key);    // Convert key to binary (byte array)
                byte[] dataBytes = System.Convert.FromBase64String(encryptedData);    // Convert the base64 string to binary (byte array)

                // If decryption yields null, GetString throws, and that also surfaces as the
                // ArgumentException below.
                var result = SuiteB.Decrypt(keyBytes, new ArraySegment<byte>(dataBytes));     // Inferno
                return System.Text.Encoding.UTF8.GetString(result);
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Decrypt_Failure, ex);
            }
        }

        // byte[]
        public String Encrypt2(byte[] key, string plaintext)
        {
            try
            {
                // Unlike Encrypt, the key bytes are passed to SuiteB as given, with no Base64
                // decoding.
                return Convert.ToBase64String(SuiteB.Encrypt(key, new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(plaintext))));
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Encrypt_Failure, ex);
            }
        }

        public String Decrypt2(byte[] key, string encryptedData)
        {
            if (encryptedData == string.Empty) { return string.Empty; }

            try
            {
                byte[] dataBytes = System.Convert.FromBase64String(encryptedData);    // Convert the base64 string to binary (byte array)

                var result = SuiteB.Decrypt(key, new ArraySegment<byte>(dataBytes));     // Inferno
                return System.Text.Encoding.UTF8.GetString(result);
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Decrypt_Failure, ex);
            }
        }
        
        public string Encrypt3(string key, byte[] plainArray)
        {
            // Sizes the Base64 buffer as 4 chars per 3 bytes, rounded up to a multiple of 4. For
            // 10 bytes, 40 / 3 = 13 is padded to 16, the exact length of 10 bytes in Base64. A
            // null plainArray throws here, outside the try, so that error is not wrapped.
            long charSize = plainArray.Length * 4 / 3;
            if (charSize % 4 != 0) { charSize += 4 - (charSize % 4); }
            // plainArray.Length * 4 is computed in int before it is widened to long, so very large
            // inputs can overflow.
            char[] base64Array = new char[charSize];
            // A default segment has a null Array, which the finally block checks to skip wiping
            // when the copy was never made.
            ArraySegment<byte> dataBytes = new ArraySegment<byte>();

            try
            {
                Convert.ToBase64CharArray(plainArray, 0, plainArray.Length, base64Array, 0);
                byte[] keyBytes = System.Convert.FromBase64String(key);
                // Encoding to Base64 and decoding back leaves dataBytes holding a separate copy of
                // plainArray's bytes, and that copy is what gets encrypted.
                dataBytes = new ArraySegment<byte>(System.Convert.FromBase64CharArray(base64Array, 0, base64Array.Length));
                return Convert.ToBase64String(SuiteB.Encrypt(keyBytes, dataBytes));
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Encrypt_Failure, ex);
            }
            finally
            {
                // Zeroes the decoded copy whether encryption succeeded or threw.
                if (dataBytes.Array != null)
                {
                    for (int i = 0; i < dataBytes.Array.Length; i++) { dataBytes.Array[i] = 0; }
                }

                if (base64Array != null) 
                { 
                    for (int i = 0; i < base64Array.Length; i++) { base64Array[i] = '\0'; }
                }
                
                // The caller's own plainArray is zeroed too, so after this call returns or throws,
                // its contents are gone.
                if (plainArray != null)
                {
                    for (int i = 0; i < plainArray.Length; i++) { plainArray[i] = 0; }
                }

            }

        }

        public byte[] Decrypt3(string key, string encryptedData)
        {
            // Empty input gives null rather than an empty array, unlike Decrypt and Decrypt2,
            // which return an empty string.
            if (encryptedData == string.Empty) 
            { 
                return null; 
            }

            byte[] plainArray = null;

            try
            {
                byte[] keyBytes = System.Convert.FromBase64String(key);    // Convert key to binary (byte array)
                byte[] dataBytes = System.Convert.FromBase64String(encryptedData);    // Convert the base64 string to binary (byte array)

                plainArray = SuiteB.Decrypt(keyBytes, new ArraySegment<byte>(dataBytes));     // Inferno

                // An empty decrypted plaintext also returns null, so callers cannot tell it apart
                // from empty input.
                if (plainArray != null && plainArray.Length > 0)
                {
                    // The caller receives DPAPI-sealed bytes, not the plaintext; getting the
                    // plaintext back needs ProtectedData.Unprotect with LocalMachine scope on the
                    // same machine, with no extra entropy.
                    byte[] enData = ProtectedData.Protect(plainArray, null, DataProtectionScope.LocalMachine);  // Required .NET Framework or .NET 5/6 on Windows - Must use .NET Framework
                    return enData;
                }
                return null;
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(Message_Decrypt_Failure, ex);
            }
            finally
            {
                // Zeroes the decrypted plaintext on every path. The array handed back is the
                // separate output of Protect, so this wipe does not touch it.
                if (plainArray != null) 
                {
                    for (int i = 0; i < plainArray.Length; i++)
                    {
                        plainArray[i] = 0;
                    }                
                }   
            }
        }
    }
}
