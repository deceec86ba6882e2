/*
 * Produces fresh 64-byte random keys for COM callers from Inferno's CryptoRandom. Each call
 * returns them either as Base64 text or as raw bytes and keeps no state between calls.
 */
using System;
using System.Security.Cryptography;


using System.Security.Permissions;
using System.Security;
using SecurityDriven.Inferno;

using System.Runtime.InteropServices;


namespace CryptoUtils
{
    [ComVisible(true)]
    [Guid("F2ED3C15-2147-4089-9BEF-92CB10C0AF4A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEncryptionKey
    {
        String GenerateKey();
        byte[] GenerateKeyAsByteArray();
    }

    [ComVisible(true)]
    [Guid("358A4BB6-DC61-46D7-900B-44748AD94451")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EncryptionKey : IEncryptionKey
    {
        /// <summary>
        /// Key size in bytes. As Base64 it becomes 88 characters: 64 bytes need 22 three-byte
        /// groups, the last holding one byte, so the string ends with two '=' pads.
        /// </summary>
        private const int KEY_LENGTH = 64;

        public String GenerateKey()
        {
            return Convert.ToBase64String(new CryptoRandom().NextBytes(KEY_LENGTH));
        }

        public byte[] GenerateKeyAsByteArray()
        {
            // Draws new bytes on each call, so this never returns the key that GenerateKey
            // produced.
            return new CryptoRandom().NextBytes(KEY_LENGTH);
        }
    }
}
