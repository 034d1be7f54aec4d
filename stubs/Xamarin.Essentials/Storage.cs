// Stands in for Xamarin.Essentials' FileSystem.AppDataDirectory, SecureStorage and Preferences on
// a machine without a phone: each store is a JSON file of keys and values in the data folder, so
// the values survive a restart as they do on a phone. The folder comes from ZENTETO_DATA (default:
// a folder under the system temp folder) and may be set before the app starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string appDataDirectory;

        public static string AppDataDirectory
        {
            get
            {
                if (appDataDirectory == null)
                {
                    var folder = Environment.GetEnvironmentVariable("ZENTETO_DATA");
                    appDataDirectory = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "ZenteTo") : folder;
                }
                return appDataDirectory;
            }
            // Settable here, unlike Xamarin.Essentials, where AppDataDirectory is read-only.
            set { appDataDirectory = value; }
        }
    }

    class KeyValueFile
    {
        readonly string fileName;

        public KeyValueFile(string fileName)
        {
            this.fileName = fileName;
        }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        public string Get(string key)
        {
            lock (this)
            {
                Read().TryGetValue(key, out var value);
                return value;
            }
        }

        public void Change(Action<Dictionary<string, string>> change)
        {
            lock (this)
            {
                var values = Read();
                change(values);
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                ?? new Dictionary<string, string>();
        }
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written unencrypted into this JSON file, unlike Xamarin.Essentials, which
        /// keeps them in the platform's keychain or keystore.
        /// </summary>
        static readonly KeyValueFile store = new KeyValueFile("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(store.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            store.Change(values => values[key] = value);
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            store.Change(values => values.Clear());
        }
    }

    public static class Preferences
    {
        static readonly KeyValueFile store = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return store.Get(key) ?? defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            var value = store.Get(key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void Set(string key, string value)
        {
            // As on a phone, a null value removes the key.
            store.Change(values =>
            {
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
            });
        }

        public static void Set(string key, int value)
        {
            store.Change(values => values[key] = value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Remove(string key)
        {
            store.Change(values => values.Remove(key));
        }

        public static void Clear()
        {
            store.Change(values => values.Clear());
        }
    }
}
