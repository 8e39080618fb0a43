// Stand-in for the Android host (Mono.Android): Android.Content.Intent, the members the UI library (002) uses:
// the component (activity/service type) it names, data URI, clip data, type, flags, all extra types, and the
// chooser/action constants.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public partial class Intent : IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly HashSet<string> categories = new HashSet<string>();

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            if (type != null)
            {
                // With a null context this stub names the component with
                // Context.StandInPackageName, while Android's ComponentName constructor throws on
                // a null context.
                Component = new ComponentName(packageContext?.PackageName ?? Context.StandInPackageName, type.FullName);
            }
        }

        public Intent(string action, Android.Net.Uri uri)
            : this(action)
        {
            Data = uri;
        }

        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type)
            : this(packageContext, type)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// Unlike Android's copy constructor, which also keeps the package, this stub does not copy
        /// Package to the new intent.
        /// </summary>
        public Intent(Intent other)
        {
            if (other != null)
            {
                Action = other.Action;
                Data = other.Data;
                Type = other.Type;
                ClipData = other.ClipData;
                Flags = other.Flags;
                Component = other.Component;
                ComponentType = other.ComponentType;
                foreach (var pair in other._extras)
                {
                    _extras[pair.Key] = pair.Value;
                }

                foreach (var c in other.categories)
                {
                    categories.Add(c);
                }
            }
        }

        /// <summary>The managed type of the activity/service the intent names (explicit intents), or null.</summary>
        public Type ComponentType { get; set; }

        public ComponentName Component { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public string Type { get; set; }

        public ClipData ClipData { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => categories;

        /// <summary>The extras as a Bundle (a copy; null when there are none).</summary>
        public Bundle Extras
        {
            get
            {
                if (_extras.Count == 0)
                {
                    return null;
                }

                var bundle = new Bundle();
                foreach (var pair in _extras)
                {
                    bundle.PutRaw(pair.Key, pair.Value);
                }

                return bundle;
            }
        }

        /// <summary>The names of the extras (for the host).</summary>
        public ICollection<string> ExtraKeys => new List<string>(_extras.Keys);

        /// <summary>The raw value of an extra (for the host), or null.</summary>
        public object GetExtra(string name) => name != null && _extras.TryGetValue(name, out var v) ? v : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
            {
                chooser.PutExtra(ExtraTitle, title);
            }

            return chooser;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public bool HasCategory(string category) => categories.Contains(category);

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            // A null type clears Component in this stub, whereas Android's SetClass throws on a
            // null class.
            Component = type == null ? null : new ComponentName(packageContext?.PackageName ?? Context.StandInPackageName, type.FullName);
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public string Package { get; set; }

        public bool HasExtra(string name) => name != null && _extras.ContainsKey(name);

        public void RemoveExtra(string name)
        {
            if (name != null)
            {
                _extras.Remove(name);
            }
        }

        public Intent PutExtra(string name, long value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, float value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Java.IO.ISerializable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
            {
                foreach (var key in extras.KeySet())
                {
                    _extras[key] = extras.Get(key);
                }
            }

            return this;
        }

        public Intent PutExtras(Intent src)
        {
            if (src != null)
            {
                foreach (var pair in src._extras)
                {
                    _extras[pair.Key] = pair.Value;
                }
            }

            return this;
        }

        public Intent PutStringArrayListExtra(string name, IList<string> value)
        {
            _extras[name] = value;
            return this;
        }

        public long GetLongExtra(string name, long defaultValue) => GetExtra(name) is long v ? v : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => GetExtra(name) is double v ? v : defaultValue;

        public float GetFloatExtra(string name, float defaultValue) => GetExtra(name) is float v ? v : defaultValue;

        public string[] GetStringArrayExtra(string name) => GetExtra(name) as string[];

        public int[] GetIntArrayExtra(string name) => GetExtra(name) as int[];

        public IList<string> GetStringArrayListExtra(string name) => GetExtra(name) as IList<string>;

        public Bundle GetBundleExtra(string name) => GetExtra(name) as Bundle;

        public Java.Lang.Object GetParcelableExtra(string name) => GetExtra(name) as Java.Lang.Object;

        public Java.IO.ISerializable GetSerializableExtra(string name) => GetExtra(name) as Java.IO.ISerializable;

        public override string ToString()
        {
            // Only the action, data, component and an extras marker are printed; Android's text
            // also lists categories, type, flags and package.
            return "Intent { " + (Action != null ? "act=" + Action + " " : string.Empty)
                + (Data != null ? "dat=" + Data + " " : string.Empty)
                + (ComponentType != null ? "cmp=" + ComponentType.FullName + " " : string.Empty)
                + (_extras.Count > 0 ? "(has extras) " : string.Empty) + "}";
        }
    }
}
