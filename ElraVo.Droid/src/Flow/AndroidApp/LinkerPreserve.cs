using System;
using Akavache.Sqlite3;

namespace Flow.AndroidApp
{
    [Preserve]
    public static class LinkerPreserve {
        static LinkerPreserve() {
            // Never meant to run; naming the SQLite blob cache type here keeps the linker from
            // stripping it.
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }

    //Mark types or methods with this attribute to preserve them through the linker
    //http://developer.xamarin.com/guides/cross-platform/advanced/custom_linking/
    public class PreserveAttribute : Attribute { }
}
