// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.PreferenceGroup, a preference holding
// others in order; the entries it holds join a screen with it.
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public abstract partial class PreferenceGroup : Preference
    {
        private readonly List<Preference> _preferences = new List<Preference>();

        protected PreferenceGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int PreferenceCount => _preferences.Count;

        public Preference GetPreference(int index)
        {
            return _preferences[index];
        }

        public bool AddPreference(Preference preference)
        {
            _preferences.Add(preference);
            if (PreferenceManager != null)
            {
                preference.OnAttachedToHierarchy(PreferenceManager);
            }

            return true;
        }

        /// <summary>The preference with the key, searched through the nested groups; null when none has it.</summary>
        public Preference FindPreference(string key)
        {
            if (key == Key)
            {
                return this;
            }

            foreach (var preference in _preferences)
            {
                var found = preference is PreferenceGroup group ? group.FindPreference(key) : preference.Key == key ? preference : null;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal override void OnAttachedToHierarchy(PreferenceManager preferenceManager)
        {
            base.OnAttachedToHierarchy(preferenceManager);
            foreach (var preference in _preferences)
            {
                preference.OnAttachedToHierarchy(preferenceManager);
            }
        }
    }
}
