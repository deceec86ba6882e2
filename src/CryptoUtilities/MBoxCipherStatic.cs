using System;

namespace CryptoUtilities
{
    /// <summary>
    /// The hash input is upper(name) + separator + cipher + salt in UTF-8. Any change to that order
    /// or to the separator breaks matching with existing hashes.
    /// </summary>
    public class MBoxCipherStatic
    {
            // separator between user name and cipher.
            // This value cannot be updated without the verifying side being updated too.
            private const string User_Name_Cipher_Separator = "SEPARATOR_PLACEHOLDER";
            /// <summary>
            /// Generates a salted hash of a user name and cipher string
            /// </summary>
            /// <param name="name">username (upper-cased before hashing)</param>
            /// <param name="cipher">cipher to hash</param>
            /// <param name="salt">salt to use</param>
            /// <returns>hashed bytes, null if the user name is empty</returns>
            public static byte[] GenerateSosCredential(string name, string cipher, string salt)
            {
                if (string.IsNullOrWhiteSpace(name))
                    return null;

                // The name is upper-cased, so "bob" and "BOB" hash alike. A null cipher is joined
                // as empty text.
                return CryptoUtils.GenerateSHA256Hash(System.Text.Encoding.UTF8.GetBytes(name.ToUpper() + User_Name_Cipher_Separator + cipher + salt));
            }
        }
}
