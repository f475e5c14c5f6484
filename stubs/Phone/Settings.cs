// Stands in for the phone runtime's IsolatedStorageSettings: a store of string keys kept in a file of
// the app's isolated store, read at first use and written by Save.
using System.Collections.Generic;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "ApplicationSettings.json";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Clear() => values.Clear();

        public void Save()
        {
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using Stream file = store.CreateFile(FileName);
            JsonSerializer.Serialize(file, values);
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // Values come back as strings whatever type was saved, whereas the phone's settings
            // keep each value's type.
            if (store.FileExists(FileName))
                using (Stream file = store.OpenFile(FileName, FileMode.Open))
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(file)) settings.values[pair.Key] = pair.Value;
            return settings;
        }
    }
}
