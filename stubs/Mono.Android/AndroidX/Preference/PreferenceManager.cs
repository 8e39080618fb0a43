// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.PreferenceManager of a preference
// fragment: the SharedPreferences its entries keep their values in (the app's default ones, as on Android), the
// inflation of a preferences XML resource (done by a hook the host fills, as for layouts) and the listener of clicks.
using System;
using Android.Content;

namespace AndroidX.Preference
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        /// <summary>
        /// Builds the hierarchy of a preferences XML resource: (context, xml resource id) -> its root. The host
        /// replaces it.
        /// </summary>
        public static Func<Context, int, PreferenceScreen> InflateHandler = (context, resId) =>
            throw new InvalidOperationException("Resources$NotFoundException: no preferences inflater for resource " + resId);

        internal PreferenceManager(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ISharedPreferences SharedPreferences => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Context);

        public IOnPreferenceTreeClickListener OnPreferenceTreeClickListener { get; set; }

        /// <summary>Inflates the resource and lets its entries take their initial values.</summary>
        internal PreferenceScreen InflateFromResource(int resId)
        {
            var screen = InflateHandler(Context, resId);
            screen.OnAttachedToHierarchy(this);
            return screen;
        }

        public interface IOnPreferenceTreeClickListener
        {
            bool OnPreferenceTreeClick(Preference preference);
        }
    }
}
