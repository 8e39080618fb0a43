// Stand-in for the Xamarin.Essentials package: SecureStorage, key-value secrets kept in a JSON file in the app's data folder (not encrypted: the stand-in device has no keystore).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static partial class SecureStorage
    {
        private static readonly object _lock = new object();

        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "secure-storage.json");

        /// <summary>
        /// Null when the key has no value.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the key had a value.
        /// </summary>
        public static bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Load();
                if (!values.Remove(key))
                    return false;
                Save(values);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (_lock)
                Save(new Dictionary<string, string>());
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(StorePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StorePath))
                    : new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonSerializer.Serialize(values));
        }
    }
}
