/*
 * Sets the Akavache application name and initialises BlobCache; FinalizeCache blocks until the
 * cache has shut down.
 */
using Akavache;

namespace ElraVo.Managers
{
    public static class CacheManager
    {
        public static void InitCache()
        {
            BlobCache.ApplicationName = "Flow";
            BlobCache.EnsureInitialized();
        }

        public static void FinalizeCache()
        {
            BlobCache.Shutdown().Wait();
        }
    }
}
