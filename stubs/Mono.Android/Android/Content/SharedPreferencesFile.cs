// Stand-in for the Android host (Mono.Android): the implementation of ISharedPreferences on the stand-in device
// (not an Android type). Each named store is a JSON file <DataDirectory>/shared_prefs/<name>.json, written on
// Commit/Apply and read on first use; one instance per name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Android.Content
{
    public sealed partial class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> Instances = new Dictionary<string, SharedPreferencesFile>();

        private readonly object gate = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners are held by strong references here, while Android does not keep a strong
        /// reference to them, so a listener stays alive until it is unregistered.
        /// </summary>
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        private readonly string dataDirectory;

        private SharedPreferencesFile(string name, string filePath)
        {
            Name = name;
            FilePath = filePath;
            dataDirectory = Android.App.Application.DataDirectory;
            Load();
        }

        public string Name { get; }

        public string FilePath { get; }

        /// <summary>The store of the given name (one per name and data folder).</summary>
        public static SharedPreferencesFile Get(string name)
        {
            name = string.IsNullOrEmpty(name) ? "default" : name;
            var dir = Path.Combine(Android.App.Application.DataDirectory, "shared_prefs");
            var path = Path.Combine(dir, name + ".json");
            lock (Instances)
            {
                if (!Instances.TryGetValue(path, out var prefs))
                {
                    prefs = new SharedPreferencesFile(name, path);
                    Instances[path] = prefs;
                }

                return prefs;
            }
        }

        /// <summary>Forgets the loaded stores (the host calls it when it changes the data folder or restarts the app).</summary>
        public static void ResetAll()
        {
            lock (Instances)
            {
                Instances.Clear();
            }
        }

        public IDictionary<string, object> All
        {
            get { lock (gate) { return new Dictionary<string, object>(values); } }
        }

        public bool Contains(string key)
        {
            lock (gate) { return values.ContainsKey(key); }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public float GetFloat(string key, float defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            lock (gate)
            {
                // A new list copy is returned in this stub, whereas Android returns the stored set
                // itself.
                return values.TryGetValue(key, out var v) && v is ICollection<string> set ? new List<string>(set) : defValues;
            }
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                if (listener != null && !listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                listeners.Remove(listener);
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (gate)
            {
                if (key != null && values.TryGetValue(key, out var v))
                {
                    if (v is T typed)
                    {
                        return typed;
                    }

                    throw new InvalidCastException("The value of " + key + " is a " + v?.GetType().Name + ", not a " + typeof(T).Name);
                }

                return defValue;
            }
        }

        private void Load()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            var root = JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject;
            if (root == null)
            {
                return;
            }

            foreach (var entry in root)
            {
                var node = entry.Value as JsonObject;
                if (node == null)
                {
                    continue;
                }

                var type = (string)node["type"];
                var value = node["value"];
                switch (type)
                {
                    case "string":
                        values[entry.Key] = (string)value;
                        break;
                    case "int":
                        values[entry.Key] = (int)value;
                        break;
                    case "long":
                        values[entry.Key] = (long)value;
                        break;
                    case "float":
                        values[entry.Key] = (float)value;
                        break;
                    case "boolean":
                        values[entry.Key] = (bool)value;
                        break;
                    case "set":
                        values[entry.Key] = ((JsonArray)value).Select(n => (string)n).ToList();
                        break;
                }
            }
        }

        private void Save()
        {
            var root = new JsonObject();
            foreach (var pair in values)
            {
                JsonNode value;
                string type;
                switch (pair.Value)
                {
                    case string s:
                        type = "string";
                        value = JsonValue.Create(s);
                        break;
                    case int i:
                        type = "int";
                        value = JsonValue.Create(i);
                        break;
                    case long l:
                        type = "long";
                        value = JsonValue.Create(l);
                        break;
                    case float f:
                        type = "float";
                        value = JsonValue.Create(f);
                        break;
                    case bool b:
                        type = "boolean";
                        value = JsonValue.Create(b);
                        break;
                    case ICollection<string> set:
                        type = "set";
                        value = new JsonArray(set.Select(x => (JsonNode)JsonValue.Create(x)).ToArray());
                        break;
                    default:
                        continue;
                }

                root[pair.Key] = new JsonObject { ["type"] = type, ["value"] = value };
            }

            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            File.WriteAllText(temp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, FilePath, true);
        }

        private void Apply(Dictionary<string, object> changes, HashSet<string> removed, bool clear)
        {
            List<string> changedKeys;
            ISharedPreferencesOnSharedPreferenceChangeListener[] toNotify;
            lock (gate)
            {
                changedKeys = new List<string>();
                if (clear)
                {
                    changedKeys.AddRange(values.Keys);
                    values.Clear();
                }

                foreach (var key in removed)
                {
                    if (values.Remove(key))
                    {
                        changedKeys.Add(key);
                    }
                }

                foreach (var pair in changes)
                {
                    values[pair.Key] = pair.Value;
                    // Every put key is stored and reported as changed even when its value equals
                    // the old one; Android skips unchanged values and does not notify for them.
                    changedKeys.Add(pair.Key);
                }

                Save();
                toNotify = listeners.ToArray();
            }

            foreach (var key in changedKeys.Distinct())
            {
                foreach (var listener in toNotify)
                {
                    listener.OnSharedPreferenceChanged(this, key);
                }
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private readonly HashSet<string> removed = new HashSet<string>();
            private bool clear;

            public Editor(SharedPreferencesFile owner)
            {
                this.owner = owner;
            }

            public void Apply()
            {
                // The file is written synchronously through Commit, unlike Android, which updates
                // memory at once and writes to disk in the background.
                Commit();
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                owner.Apply(new Dictionary<string, object>(changes), new HashSet<string>(removed), clear);
                changes.Clear();
                removed.Clear();
                clear = false;
                // This stub always returns true, because a failed write throws instead; Android
                // returns false when the write fails.
                return true;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => values == null ? Remove(key) : Put(key, new List<string>(values));

            public ISharedPreferencesEditor Remove(string key)
            {
                changes.Remove(key);
                removed.Add(key);
                return this;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                removed.Remove(key);
                changes[key] = value;
                return this;
            }
        }
    }
}
