// Stand-in for Akavache's BlobCache and IBlobCache: each cache is a JSON file in the data folder.
using System.Reactive;
using System.Reactive.Subjects;
using Akavache.Sqlite3;

namespace Akavache
{
    public static class BlobCache
    {
        public static string ApplicationName { get; set; }

        public static IBlobCache LocalMachine { get; } = new SQLitePersistentBlobCache("akavache-localmachine.json");

        public static IBlobCache Secure { get; } = new SQLitePersistentBlobCache("akavache-secure.json");

        /// <summary>
        /// The caches open their files on each call, so there is nothing to prepare.
        /// </summary>
        public static void EnsureInitialized()
        {
        }

        /// <summary>
        /// Every insert is written at once, so nothing is left to flush.
        /// </summary>
        public static Task Shutdown()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The results are AsyncSubjects: observables that can also be awaited without System.Reactive.Linq.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Fails with KeyNotFoundException when the key is not in the cache.
        /// </summary>
        AsyncSubject<T> GetObject<T>(string key);

        AsyncSubject<Unit> InsertObject<T>(string key, T value);

        AsyncSubject<Unit> Invalidate(string key);
    }
}
