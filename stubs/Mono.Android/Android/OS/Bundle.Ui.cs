// Stand-in for the Android host (Mono.Android): Android.OS.Bundle, the members the UI library (002) uses: a typed
// key/value map (arguments, saved state, intent extras).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed partial class Bundle : IParcelable
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                PutAll(other);
            }
        }

        /// <summary>
        /// KeySet gives a copy of the keys, so changing it leaves the bundle alone, unlike Android,
        /// whose keySet is a view backed by the bundle.
        /// </summary>
        public ICollection<string> KeySet() => new List<string>(map.Keys);

        public int Size() => map.Count;

        public bool IsEmpty => map.Count == 0;

        public bool ContainsKey(string key) => key != null && map.ContainsKey(key);

        public void Remove(string key)
        {
            if (key != null)
            {
                map.Remove(key);
            }
        }

        public void Clear() => map.Clear();

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.map)
            {
                map[pair.Key] = pair.Value;
            }
        }

        /// <summary>The raw value of a key (any type), or null.</summary>
        public object Get(string key) => key != null && map.TryGetValue(key, out var v) ? v : null;

        /// <summary>Stores a value of any type (used by Intent.Extras).</summary>
        internal void PutRaw(string key, object value) => map[key] = value;

        /// <summary>
        /// A null key makes every Put method throw here, unlike Android's Bundle, which accepts a
        /// null key.
        /// </summary>
        public void PutString(string key, string value) => map[key] = value;

        public void PutInt(string key, int value) => map[key] = value;

        public void PutLong(string key, long value) => map[key] = value;

        public void PutDouble(string key, double value) => map[key] = value;

        public void PutFloat(string key, float value) => map[key] = value;

        public void PutBoolean(string key, bool value) => map[key] = value;

        public void PutStringArray(string key, string[] value) => map[key] = value;

        public void PutIntArray(string key, int[] value) => map[key] = value;

        public void PutStringArrayList(string key, IList<string> value) => map[key] = value;

        public void PutBundle(string key, Bundle value) => map[key] = value;

        public void PutParcelable(string key, IParcelable value) => map[key] = value;

        public void PutSerializable(string key, Java.IO.ISerializable value) => map[key] = value;

        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key) is int v ? v : defaultValue;

        public long GetLong(string key) => GetLong(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key) is long v ? v : defaultValue;

        public double GetDouble(string key) => GetDouble(key, 0d);

        public double GetDouble(string key, double defaultValue) => Get(key) is double v ? v : defaultValue;

        public float GetFloat(string key) => GetFloat(key, 0f);

        public float GetFloat(string key, float defaultValue) => Get(key) is float v ? v : defaultValue;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool v ? v : defaultValue;

        public string[] GetStringArray(string key) => Get(key) as string[];

        public int[] GetIntArray(string key) => Get(key) as int[];

        public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;

        public Bundle GetBundle(string key) => Get(key) as Bundle;

        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;

        public T GetParcelable<T>(string key) where T : class => Get(key) as T;

        public Java.IO.ISerializable GetSerializable(string key) => Get(key) as Java.IO.ISerializable;

        /// <summary>
        /// Only the keys are listed here, unlike Android, whose text shows each key with its value.
        /// </summary>
        public override string ToString() => "Bundle[" + string.Join(", ", map.Keys) + "]";
    }
}
