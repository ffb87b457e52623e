// Stand-in helper: the JSON files the stand-ins keep in the data folder (ELRAVO_DATA, else ~/.elravo).
using Newtonsoft.Json;

namespace Stubs
{
    internal static class DataFolder
    {
        public static string PathOf(string fileName)
        {
            var folder = Environment.GetEnvironmentVariable("ELRAVO_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elravo");

            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// A missing file reads as a new, empty T.
        /// </summary>
        public static T Load<T>(string fileName) where T : new()
        {
            var path = PathOf(fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static void Save(string fileName, object value)
        {
            File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
