// Stand-in for Xamarin.Essentials: Preferences, SecureStorage and FileSystem kept in files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	static class DataFolder
	{
		public static string Path(string name)
		{
			var folder = Environment.GetEnvironmentVariable("ELRAVO_DATA");
			if (string.IsNullOrEmpty(folder))
				folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elravo");
			Directory.CreateDirectory(folder);
			return System.IO.Path.Combine(folder, name);
		}
	}

	// A string map kept as JSON in one file of the data folder, read and written on each call.
	class KeyValueFile
	{
		readonly string fileName;

		public KeyValueFile(string fileName) => this.fileName = fileName;

		Dictionary<string, string> Read(string path) =>
			File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

		public bool TryGet(string key, out string value)
		{
			lock (this)
				return Read(DataFolder.Path(fileName)).TryGetValue(key, out value);
		}

		public bool Change(string key, string value, bool remove)
		{
			lock (this)
			{
				var path = DataFolder.Path(fileName);
				var map = Read(path);
				var found = map.Remove(key);
				if (!remove)
					map[key] = value;
				File.WriteAllText(path, JsonSerializer.Serialize(map));
				return found;
			}
		}
	}

	public static class Preferences
	{
		static readonly KeyValueFile store = new KeyValueFile("essentials-preferences.json");

		public static bool ContainsKey(string key) => store.TryGet(key, out _);

		public static string Get(string key, string defaultValue) => store.TryGet(key, out var value) ? value : defaultValue;

		public static void Set(string key, string value) => store.Change(key, value, value == null);
	}

	public static class SecureStorage
	{
		static readonly KeyValueFile store = new KeyValueFile("essentials-securestorage.json");

		public static Task<string> GetAsync(string key) => Task.FromResult(store.TryGet(key, out var value) ? value : null);

		/// <summary>
		/// A null value is stored here, whereas Essentials' SecureStorage.SetAsync throws
		/// ArgumentNullException for it.
		/// </summary>
		public static Task SetAsync(string key, string value)
		{
			store.Change(key, value, false);
			return Task.CompletedTask;
		}

		public static bool Remove(string key) => store.Change(key, null, true);
	}

	public static class FileSystem
	{
		public static string CacheDirectory => Directory.CreateDirectory(DataFolder.Path("essentials-cache")).FullName;
	}
}
