// Stand-in for Akavache.Sqlite3's persistent blob cache: keys and JSON values in a file in the data folder, not in SQLite.
using System.Reactive;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Stubs;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private readonly string fileName;

        /// <summary>
        /// The name is resolved inside the data folder, unlike Akavache, where the argument is the
        /// database file's own path.
        /// </summary>
        public SQLitePersistentBlobCache(string fileName)
        {
            this.fileName = fileName;
        }

        public AsyncSubject<T> GetObject<T>(string key)
        {
            var result = new AsyncSubject<T>();
            string json;
            lock (this)
            {
                if (!DataFolder.Load<Dictionary<string, string>>(fileName).TryGetValue(key, out json))
                {
                    result.OnError(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
                    return result;
                }
            }

            result.OnNext(JsonConvert.DeserializeObject<T>(json));
            result.OnCompleted();
            return result;
        }

        public AsyncSubject<Unit> InsertObject<T>(string key, T value)
        {
            return Change(entries => entries[key] = JsonConvert.SerializeObject(value));
        }

        public AsyncSubject<Unit> Invalidate(string key)
        {
            return Change(entries => entries.Remove(key));
        }

        private AsyncSubject<Unit> Change(Action<Dictionary<string, string>> change)
        {
            lock (this)
            {
                var entries = DataFolder.Load<Dictionary<string, string>>(fileName);
                change(entries);
                DataFolder.Save(fileName, entries);
            }

            // Unlike Akavache, which works on a background scheduler, this stub finishes the file
            // work before returning a subject that has already completed.
            var result = new AsyncSubject<Unit>();
            result.OnNext(Unit.Default);
            result.OnCompleted();
            return result;
        }
    }
}
