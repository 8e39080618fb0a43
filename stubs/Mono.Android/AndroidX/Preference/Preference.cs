// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.Preference, one entry of a preference
// screen. As on Android it keeps its value in the default SharedPreferences under its key when it is persistent
// (and the change listener accepted the value), takes its initial value from there or from its default value when
// it joins a screen, and a click runs its own action (toggle, dialog), then the screen's OnPreferenceTreeClick.
using System;
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public partial class Preference : Java.Lang.Object
    {
        private string _title;
        private string _summary;
        private bool _enabled = true;
        private ISummaryProvider _summaryProvider;
        private Java.Lang.Object _defaultValue;

        public Preference(Context context)
        {
            Context = context;
        }

        public Preference(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public Context Context { get; }

        public string Key { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyChanged();
            }
        }

        /// <summary>The summary provider's text when there is one, as on Android.</summary>
        public virtual string Summary
        {
            get => _summaryProvider != null ? _summaryProvider.ProvideSummary(this) : _summary;
            set
            {
                _summary = value;
                NotifyChanged();
            }
        }

        public ISummaryProvider SummaryProvider
        {
            get => _summaryProvider;
            set
            {
                _summaryProvider = value;
                NotifyChanged();
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                NotifyChanged();
            }
        }

        public bool Selectable { get; set; } = true;

        public bool Persistent { get; set; } = true;

        public IOnPreferenceChangeListener OnPreferenceChangeListener { get; set; }

        public PreferenceManager PreferenceManager { get; private set; }

        public ISharedPreferences SharedPreferences => PreferenceManager?.SharedPreferences;

        public void SetDefaultValue(Java.Lang.Object defaultValue)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>Set by the screen's list (not an Android member): updates the entry shown when the preference changed.</summary>
        internal Action Changed { get; set; }

        protected void NotifyChanged()
        {
            Changed?.Invoke();
        }

        /// <summary>Asks the change listener; the value is taken (and persisted) only when it answers true.</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            return OnPreferenceChangeListener == null || OnPreferenceChangeListener.OnPreferenceChange(this, newValue);
        }

        protected bool ShouldPersist()
        {
            return PreferenceManager != null && Persistent && !string.IsNullOrEmpty(Key);
        }

        protected bool PersistString(string value)
        {
            if (!ShouldPersist())
            {
                return false;
            }

            SharedPreferences.Edit().PutString(Key, value).Apply();
            return true;
        }

        protected string GetPersistedString(string defaultReturnValue)
        {
            return ShouldPersist() ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;
        }

        protected bool PersistBoolean(bool value)
        {
            if (!ShouldPersist())
            {
                return false;
            }

            SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            return true;
        }

        protected bool GetPersistedBoolean(bool defaultReturnValue)
        {
            return ShouldPersist() ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;
        }

        /// <summary>Joining a screen: a persisted value wins over the default value, as on Android.</summary>
        internal virtual void OnAttachedToHierarchy(PreferenceManager preferenceManager)
        {
            PreferenceManager = preferenceManager;
            if (ShouldPersist() && SharedPreferences.Contains(Key))
            {
                OnSetInitialValue(null);
            }
            else if (_defaultValue != null)
            {
                OnSetInitialValue(_defaultValue);
            }
        }

        protected virtual void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
        }

        /// <summary>A tap on the entry (not an Android member here: Android's performClick is the library's own).</summary>
        internal void PerformClick()
        {
            if (!Enabled || !Selectable)
            {
                return;
            }

            OnClick();
            PreferenceManager?.OnPreferenceTreeClickListener?.OnPreferenceTreeClick(this);
        }

        protected virtual void OnClick()
        {
        }

        public interface IOnPreferenceChangeListener
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public interface ISummaryProvider
        {
            string ProvideSummary(Preference preference);
        }
    }
}
