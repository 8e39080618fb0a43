// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.PreferenceCategory, a titled group of
// entries on a screen; itself not selectable.
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public partial class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Selectable = false;
        }
    }
}
