// Stand-in for the Android host (Mono.Android): Android.Preferences.PreferenceManager, the app's default preferences.
using Android.Content;

namespace Android.Preferences
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        private PreferenceManager()
        {
        }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferencesFile.Get((context?.PackageName ?? Context.StandInPackageName) + "_preferences");
        }
    }
}
