/*
 * Encrypts and decrypts with the RSA key of an X.509 certificate. Each constructor loads or takes
 * the certificate, keeps either its public or its private key in _rsa, and fixes the padding flag.
 * Encrypt and Decrypt both use that key and that flag. Constructor errors are logged, not thrown,
 * and leave _rsa unset. BaseCipher's string, file and signature helpers reach RSA through these
 * two overrides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LogWrapper;

namespace CryptoUtilities
{
    //RSA cipher comparing to AES has leaks on Text Size(that is, RSA can encrypt the text with limited length only)
    //but none on the key management( while there are a lot leaks with AES because the the cipher key always need to be placed
    //on a disk or in memory or others place to solve the decryption issue.
    public  class CertCipher : BaseCipher
    {
        private X509Certificate2 _certificate = null;
        private RSACryptoServiceProvider _rsa = null;

        /// <summary>
        /// True selects OAEP padding and false selects PKCS#1 v1.5. Data must be decrypted with the
        /// same setting it was encrypted with.
        /// </summary>
        private bool _fOAEP = true;

        public CertCipher(string certificatePath, string pwd = "", bool isPublicKey = true, bool fOAEP = true)
        {
            if(File.Exists(certificatePath))
            {
                try
                {
                    // A null, empty or whitespace password falls back to the overload without a
                    // password.
                    _certificate = string.IsNullOrWhiteSpace(pwd) ? new X509Certificate2(certificatePath) : new X509Certificate2(certificatePath, pwd);
                    _fOAEP = fOAEP;
                    if (isPublicKey)
                    {
                        _rsa = (RSACryptoServiceProvider)_certificate?.PublicKey.Key;
                    }
                    else
                    {
                        // If the certificate carries no private key, PrivateKey is null and _rsa
                        // stays null.
                        _rsa = (RSACryptoServiceProvider)_certificate?.PrivateKey;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("CertCipher.CertCipher failed with exception. Message:" + e.Message);
                }
            }
            else
            {
                Logger.Error("CertCipher.CertCipher failed.The " + certificatePath + " doesn't exist.");
                _rsa = null;
            }
        }

        public CertCipher(X509Certificate2 cert, bool isPublicKey = true, bool fOAEP = true)
        {
            if (cert != null)
            {
                try
                {
                    _certificate = cert;
                    _fOAEP = fOAEP;

                    if (isPublicKey)
                    {
                        _rsa = (RSACryptoServiceProvider)_certificate?.PublicKey.Key;
                    }
                    else
                    {
                        _rsa = (RSACryptoServiceProvider)_certificate?.PrivateKey;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("CertCipher.CertCipher failed with exception. Message:" + e.Message);
                }
            }
            else
            {
                Logger.Error(string.Format("CertCipher.CertCipher failed.The {0} doesn't exist.", cert));
                _rsa = null;
            }
        }

        public override byte[] Encrypt(byte[] sourceBytes)
        {
            if (sourceBytes == null)
                return null;

            // RSA caps the input by key size and padding: a 2048-bit key with OAEP (SHA-1) takes
            // at most 256 - 2*20 - 2 = 214 bytes. The 32-byte hashes from the signature helpers
            // fit, while larger inputs make the provider throw here.
            return _rsa.Encrypt(sourceBytes, _fOAEP);
        }

        public override byte[] Decrypt(byte[] encryptorByte)
        {
            byte[] decryptedBytes = null;

            if (encryptorByte == null)
            {
                Logger.Error("CertCipher.Dncrypt Fail: encryptorByte is null");
                return null;
            }

            try
            {
                // A wrong key or a padding mismatch lands in the catch, so callers such as
                // VerifySignature get null.
                decryptedBytes = _rsa.Decrypt(encryptorByte, _fOAEP);
            }
            catch (Exception exception)
            {
                Logger.Error("CertCipher Fail exception: " + exception.Message);  
            }

            return decryptedBytes;
        }
    }
}
