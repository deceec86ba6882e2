using System;
using System.Security;
using LogWrapper;
using SystemHelper;


namespace CryptoUtilities
{
    /*
     * Symmetric cipher bound to this machine: the seeds are built from the
     * machine's service tag, motherboard PPID and BIOS platform id.
    */

    public class MBoxCipher : AlgorithemicCipher
    {
        /// <summary>
        /// The same salt feeds both the cipher key and GenerateSosCredential.
        /// </summary>
        private static string _Salt = "SALT_PLACEHOLDER";

        // each seed is the prefix concatenated with a system value (service tag, motherboard PPID, BIOS platform id)
        private static string _seed1 = null;
        private static string _seed2 = null;
        private static string _seed3 = null;
        
        private static MBoxCipher _instance = null;
        private static object _syncRoot = new object();
        private static SystemHelperFactory factory = SystemHelperFactory.Instance;
        private static readonly string _cipher_seeds_prefix = "s:";

        /// <summary>
        /// The constructor initializes the seeds and salt and builds the cipher
        /// </summary>
        private MBoxCipher()
        {
            // The static constructor has already filled the seeds. This replaces the defaults that
            // the base constructor used and rebuilds the transforms with machine-bound values.
            Salt = _Salt;
            seed1 = _seed1;
            seed2 = _seed2;
            seed3 = _seed3;

            InitRijndaelManaged();
        }


        /// <summary>
        /// Sets the cipher seeds from the system information.
        /// </summary>
        static MBoxCipher()
        {
            // Runs once, before the first use of the type. A missing system value is logged but
            // does not stop anything: joining it with the prefix leaves just "s:", and the key is
            // still built.
            SetCipherSeeds();
        }

        /// <summary>
        /// Get Singleton instance for MBoxCipher class. This is the only way to get the class instance from outside
        /// </summary>
        /// <returns>MBoxCipher singleton</returns>
        public static MBoxCipher GetInstance()
        {
            // Double-checked locking, so only the first callers contend for the lock and only one
            // instance is ever created.
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new MBoxCipher();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Generates a salted hash of a user name and cipher string
        /// </summary>
        /// <param name="userName">username (upper-cased before hashing)</param>
        /// <param name="cipher">cipher to hash</param>
        /// <returns>hashed bytes, null if the user name is empty</returns>
        public static byte[] GenerateSosCredential(string userName, string cipher)
        {
            // Salted with _Salt, so a verifier must use that same salt.
            return MBoxCipherStatic.GenerateSosCredential(userName, cipher, _Salt);
        }


        /// <summary>
        /// call system helper to get this machine's system infos: service tag, motherboard ppid and bios platform id, and make up the string-seeds 
        /// </summary>
        private static void SetCipherSeeds()
        {
            factory.Initializer(true);
            String serviceTag = factory?.SystemInfo?.GetServiceTag();
            String motherboardPPID = factory?.SystemInfo?.GetMotherboardPPID();
            String biosPlatformID = factory?.SystemInfo?.GetBiosPlatformID();
            Logger.FatalIf(string.IsNullOrWhiteSpace(serviceTag), "get s1 failed!");
            Logger.FatalIf(string.IsNullOrWhiteSpace(motherboardPPID), "get s2 failed!");
            Logger.FatalIf(string.IsNullOrWhiteSpace(biosPlatformID), "get s3 failed!");
            // Seeds can be set only once. A second call logs and keeps the first values.
            if (_seed1 == null && _seed2 == null && _seed3 == null)
            {
                _seed1 = _cipher_seeds_prefix + serviceTag;
                _seed2 = _cipher_seeds_prefix + motherboardPPID;
                _seed3 = _cipher_seeds_prefix + biosPlatformID;
            }
            else
            {
                Logger.Fatal("Seeds were set already. They can't be overridden now!");
            }
            return;
        }
    }
}
