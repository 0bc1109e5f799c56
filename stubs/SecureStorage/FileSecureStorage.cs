// Stand-in for the SecureStorage plugin's keychain-backed store: values live in one JSON file, at the
// path in FENLELIO_SECURE_STORAGE or else ~/.config/FenleLio/securestorage.json, and survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage
{
    internal class FileSecureStorage : ISecureStorage
    {
        private const string PathVariable = "FENLELIO_SECURE_STORAGE";
        private readonly object _gate = new object();

        public string GetValue(string key, string defaultValue = null)
        {
            lock (_gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            lock (_gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
                return true;
            }
        }

        public bool DeleteKey(string key)
        {
            lock (_gate)
            {
                var values = Load();
                if (!values.Remove(key))
                    return false;
                Save(values);
                return true;
            }
        }

        private static string StorePath()
        {
            var path = Environment.GetEnvironmentVariable(PathVariable);
            if (!string.IsNullOrEmpty(path))
                return path;
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, "FenleLio", "securestorage.json");
        }

        private static Dictionary<string, string> Load()
        {
            var path = StorePath();
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                   ?? new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            var path = StorePath();
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            var temp = Path.Combine(directory, Path.GetFileName(path) + "." + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
