/*
 * Persists an MSAL token cache in a file next to the running assembly, encrypted with DPAPI for
 * the current Windows user. The constructor registers LoadToken to run before each cache access
 * and SaveToken after it, so the file is read into the cache each time and written back only when
 * the cache reports a change. One static lock serialises file reads and writes across every
 * instance in the process.
 */
using Microsoft.Identity.Client;
using System.IO;

namespace CyveZo.Fuse2.SignIn.Caching
{
    using System.Reflection;
    using System.Security.Cryptography;

    public class FileTokenRepository : ITokenRepository
    {
        /// <summary>
        /// Every instance builds the same path, so all of them share one file.
        /// </summary>
        private readonly string _CacheFilePath = Assembly.GetExecutingAssembly().Location + ".msalcache.bin";
        private static readonly object _FileLock = new object();

        public FileTokenRepository(ITokenCache tokenCache)
        {
            tokenCache?.SetBeforeAccess(LoadToken);
            tokenCache?.SetAfterAccess(SaveToken);
        }

        public void LoadToken(TokenCacheNotificationArgs args)
        {
            lock (_FileLock)
            {
                if (args == null) return;

                // If the file is missing, null is deserialized, which leaves the cache empty. A
                // corrupt file, or one written by another user, also leaves the cache empty.
                byte[] data = null;
                if (File.Exists(_CacheFilePath))
                {
                    try
                    {
                        data = ProtectedData.Unprotect(File.ReadAllBytes(_CacheFilePath), null, DataProtectionScope.CurrentUser);
                    }
                    catch (CryptographicException)
                    {
                        data = null;
                    }
                }
                args.TokenCache.DeserializeMsalV3(data);
            }
        }

        public void SaveToken(TokenCacheNotificationArgs args)
        {
            // Plain reads leave the cache unchanged, so they cause no file write.
            if (args.HasStateChanged)
            {
                lock (_FileLock)
                {
                    File.WriteAllBytes(_CacheFilePath, ProtectedData.Protect(args?.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }
    }
}
