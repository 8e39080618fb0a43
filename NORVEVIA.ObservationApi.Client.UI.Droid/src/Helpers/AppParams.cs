using Android.Content;
using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class AppParams
    {
        /// <summary>
        /// The signed-in user as the app's settings keep it; the context is not needed for that.
        /// </summary>
        public static string GetUserId(Context context)
        {
            return ObservationApiContextManager.Instance.GetDefaultContext().Settings.CurrentUserId;
        }
    }
}
