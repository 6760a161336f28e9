// Stand-in for the phone's IsolatedStorageSettings: kept in a file of .NET's own isolated user store.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return _settings[key]; }
            set { _settings[key] = value; }
        }

        public bool Contains(string key)
        {
            return _settings.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _settings.Add(key, value);
        }

        // each value is kept with its type: { key: [type, value] }
        public void Save()
        {
            var saved = new Dictionary<string, string[]>();
            foreach (var setting in _settings)
            {
                // Each value is stored as its type's full name and invariant text, so Load brings
                // back only types that Convert.ChangeType can rebuild from a string, such as
                // numbers, strings and booleans. The phone's class keeps any serializable object.
                saved[setting.Key] = new[] { setting.Value.GetType().FullName, Convert.ToString(setting.Value, CultureInfo.InvariantCulture) };
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
            {
                JsonSerializer.Serialize(stream, saved);
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                    {
                        foreach (var setting in JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream))
                        {
                            settings._settings[setting.Key] = Convert.ChangeType(setting.Value[1], Type.GetType(setting.Value[0]), CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            return settings;
        }

        // a fresh phone: read again from the store
        internal static void Forget()
        {
            _applicationSettings = null;
        }
    }
}
