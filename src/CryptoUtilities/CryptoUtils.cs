using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using LogWrapper;

namespace CryptoUtilities
{
    public static class CryptoUtils
    {
        /// <summary>
        /// Assignment replaces the whole SecurityProtocol value instead of adding a flag. IsDefined
        /// skips values that are not named members of the enum.
        /// </summary>
        private static void SetSecurityProtocolType(SecurityProtocolType type)
        {
            try
            {
                // Catch exception if this security type not supported by the current OS version
                if (Enum.IsDefined(typeof(SecurityProtocolType), type))
                {
                    ServicePointManager.SecurityProtocol = type;
                }
            }
            catch (Exception)
            {
                // silently ignore the error if cannot set it.
            }
        }
        public static void SetupDefaultTLSConfiguration()
        {
            // After this call, only TLS 1.2 is enabled for ServicePointManager connections in the
            // whole process.
            SetSecurityProtocolType(SecurityProtocolType.Tls12);
        }

        /// <summary>
        /// Converts a SecureString to a string, clears the Intptr
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string SecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                // Only the unmanaged copy is zeroed. The returned string is an ordinary managed
                // string that stays in memory.
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // Use ZeroFreeGlobalAllocUnicode, since the secure string is in unicode
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
        
        /// <summary>
        /// Convert a string to a SecureString
        /// </summary>
        /// <param name="str">string to convert</param>
        /// <returns>SecureString</returns>
        public static SecureString StringToSecureString(string str)
        {
            SecureString securePW = null;
            // A null input gives null, and an empty string gives an empty SecureString. The result
            // is not made read-only.
            if (str != null)
            {
                securePW = new SecureString();
                foreach (char c in str)
                {
                    securePW.AppendChar(c);
                }
            }

            return securePW;
        }

        //A single shared hash instance is used; every use of it is locked on _syncRoot.
        private static HashAlgorithm _sha256 = new SHA256CryptoServiceProvider();
        private static object _syncRoot = new object();

        /// <summary>
        /// Generate the 32 bytes hash value for bytes. Safe to call from multiple threads.
        /// </summary>
        /// <param name="bytes">the bytes that to be hashed</param>
        /// <returns>null: bytes == null or others fail; non-null:hashed bytes.</returns>
        public static byte[] GenerateSHA256Hash(byte[] bytes)
        {
            if (bytes == null)
                return null;

            byte[] result = null;

            // GenerateSHA256HashFromFile takes the same lock, so hashing a large file blocks every
            // other hash call until it finishes.
            lock (_syncRoot)//call the ComputeHash in the syncroot to avoid the multi-thread issue caused by ComputeHash method.
            {
                result = _sha256.ComputeHash(bytes);
            }

            return result;
        }

        /// <summary>
        /// Generate the SHA256 hash of a file as an upper-case hex string (64 characters).
        /// </summary>
        /// <param name="path">the file that to be hashed</param>
        public static string GenSHA256HashStringFromFile(string path)
        {
            byte[] hash = GenerateSHA256HashFromFile(path);
            if (hash == null)
                return null;
            // BitConverter gives "AB-CD-…" (95 characters for 32 bytes). Removing the hyphens
            // leaves 64 hex characters.
            return BitConverter.ToString(hash).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Generate the SHA256 hash of bytes as an upper-case hex string.
        /// </summary>
        /// <param name="bytes">the source bytes that to be hashed</param>
        public static string GenerateSHA256HashToHexString(byte[] bytes)
        {
            byte[] hash = GenerateSHA256Hash(bytes);

            if (hash == null)
                return null;
            else
                return BitConverter.ToString(hash).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Generate the 32 bytes hash value for file in multi thread supported way.
        /// </summary>
        /// <param name="filePath">the file path that to be hashed</param>
        public static byte[] GenerateSHA256HashFromFile(string filePath)
        {
            byte[] result = null;
            // A missing file gives null rather than an exception. Opening a file that exists can
            // still throw.
            if (File.Exists(filePath))
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    lock (_syncRoot)//call the ComputeHash in the syncroot to avoid the multi-thread issue caused by ComputeHash method.
                    {
                        result = _sha256.ComputeHash(stream);
                    }
                }
            }

            return result;
        }
    }
}
