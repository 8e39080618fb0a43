// Stand-in for the Android host (AndroidX.Core): AndroidX.Core.View.ViewCompat (view helpers).
namespace AndroidX.Core.View
{
    public partial class ViewCompat : Java.Lang.Object
    {
        private static int nextId = 0x00FF0000;

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextId);

        public static void SetElevation(Android.Views.View view, float elevation)
        {
            view.Elevation = elevation;
        }

        public static float GetElevation(Android.Views.View view) => view.Elevation;

        public static bool IsAttachedToWindow(Android.Views.View view) => view.WindowToken != null;

        /// <summary>
        /// Does nothing in this stub; AndroidX turns the view's nested scrolling on or off.
        /// </summary>
        public static void SetNestedScrollingEnabled(Android.Views.View view, bool enabled)
        {
        }
    }
}
