// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.SwitchPreferenceCompat, a two-state entry
// shown with a switch.
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public partial class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
