// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.ListPreference, a choice among entries
// (texts shown) with their entry values (kept). Its dialog lists the entries; picking one offers its value to the
// change listener.
using System;
using Android.App;
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public partial class ListPreference : DialogPreference
    {
        private string _value;
        private string[] _entries = Array.Empty<string>();
        private string[] _entryValues = Array.Empty<string>();

        public ListPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                PersistString(value);
                NotifyChanged();
            }
        }

        /// <summary>The entry shown for the value, or null.</summary>
        public string Entry
        {
            get
            {
                var index = Array.IndexOf(_entryValues, _value);
                return index >= 0 && index < _entries.Length ? _entries[index] : null;
            }
        }

        public void SetEntries(string[] entries)
        {
            _entries = entries;
            NotifyChanged();
        }

        public void SetEntryValues(string[] entryValues)
        {
            _entryValues = entryValues;
            NotifyChanged();
        }

        protected override void OnPrepareDialogBuilder(AlertDialog.Builder builder)
        {
            builder.SetItems(_entries, (sender, e) =>
                {
                    var value = _entryValues[e.Which];
                    if (CallChangeListener(value))
                    {
                        Value = value;
                    }
                })
                .SetNegativeButton("Cancel", null);
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
            Value = GetPersistedString((string)defaultValue);
        }

        /// <summary>app:useSimpleSummaryProvider: the entry chosen, or "Not set" while there is none.</summary>
        public sealed class SimpleSummaryProvider : Java.Lang.Object, ISummaryProvider
        {
            private static SimpleSummaryProvider _instance;

            private SimpleSummaryProvider()
            {
            }

            public static SimpleSummaryProvider Instance => _instance ?? (_instance = new SimpleSummaryProvider());

            public string ProvideSummary(Preference preference)
            {
                var entry = ((ListPreference)preference).Entry;
                return string.IsNullOrEmpty(entry) ? "Not set" : entry;
            }
        }
    }
}
