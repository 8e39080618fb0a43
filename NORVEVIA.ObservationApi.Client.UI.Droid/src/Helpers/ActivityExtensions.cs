using Android.App;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class ActivityExtensions
    {
        /// <summary>
        /// Dialog-themed screens are too cramped on a phone, so there they take the full-screen
        /// app theme. Must be called before base.OnCreate, while the theme can still change.
        /// </summary>
        public static void DialogToFullScreenOnPhone(this Activity activity)
        {
            if (activity.Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                activity.SetTheme(Resource.Style.ObsApi);
            }
        }

        public static void HideNotificationBar(this Activity activity)
        {
            activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }
    }
}
