// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.PreferenceScreen, the root of a
// preference hierarchy that a PreferenceFragmentCompat shows.
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public sealed partial class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
