// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.PreferenceFragmentCompat, a fragment that
// shows a preference hierarchy as a list. OnCreate lets the subclass build its hierarchy (OnCreatePreferences); the
// view is one entry per preference (title, summary, a switch for two-state entries; a category as a header line
// before its entries) that follows every change of its preference, and a tap on an entry clicks that preference.
// Each entry carries its preference as its Tag, so the device's screen can name it by its key.
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace AndroidX.Preference
{
    public abstract partial class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment, PreferenceManager.IOnPreferenceTreeClickListener
    {
        private PreferenceScreen _preferenceScreen;
        private LinearLayout _list;

        public PreferenceManager PreferenceManager { get; private set; }

        public PreferenceScreen PreferenceScreen
        {
            get => _preferenceScreen;
            set
            {
                _preferenceScreen = value;
                if (_list != null)
                {
                    BindList();
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(Context) { OnPreferenceTreeClickListener = this };
            OnCreatePreferences(savedInstanceState, null);
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        /// <summary>Inflates the XML resource and shows it, or the screen in it with the root key.</summary>
        public void SetPreferencesFromResource(int preferencesResId, string rootKey)
        {
            var screen = PreferenceManager.InflateFromResource(preferencesResId);
            PreferenceScreen = rootKey == null ? screen : (PreferenceScreen)screen.FindPreference(rootKey);
        }

        public Preference FindPreference(string key)
        {
            return PreferenceScreen?.FindPreference(key);
        }

        public virtual bool OnPreferenceTreeClick(Preference preference)
        {
            return false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _list = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            BindList();
            return _list;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _list = null;
        }

        private void BindList()
        {
            _list.RemoveAllViews();
            if (PreferenceScreen != null)
            {
                AddEntries(PreferenceScreen);
            }
        }

        private void AddEntries(PreferenceGroup group)
        {
            for (var i = 0; i < group.PreferenceCount; i++)
            {
                var preference = group.GetPreference(i);
                if (preference is PreferenceCategory category)
                {
                    var header = new TextView(Context);
                    category.Changed = () => header.Text = category.Title;
                    category.Changed();
                    _list.AddView(header);
                    AddEntries(category);
                    continue;
                }

                _list.AddView(CreateEntry(preference));
            }
        }

        private View CreateEntry(Preference preference)
        {
            var entry = new LinearLayout(Context) { Orientation = Orientation.Vertical, Tag = preference };
            var title = new TextView(Context);
            var summary = new TextView(Context);
            entry.AddView(title);
            entry.AddView(summary);
            var widget = preference is TwoStatePreference ? new SwitchCompat(Context) { Clickable = false, Focusable = false } : null;
            if (widget != null)
            {
                entry.AddView(widget);
            }

            if (preference.Selectable)
            {
                entry.Click += (sender, e) => preference.PerformClick();
            }

            preference.Changed = () =>
            {
                title.Text = preference.Title;
                summary.Text = preference.Summary;
                summary.Visibility = string.IsNullOrEmpty(preference.Summary) ? ViewStates.Gone : ViewStates.Visible;
                entry.Enabled = title.Enabled = summary.Enabled = preference.Enabled;
                if (widget != null)
                {
                    widget.Checked = ((TwoStatePreference)preference).Checked;
                    widget.Enabled = preference.Enabled;
                }
            };
            preference.Changed();
            return entry;
        }
    }
}
