// Stand-in for the Android host (AndroidX): AndroidX.Core.Content.ContextCompat, the members the UI library (002)
// uses: colours and drawables of the app's resources.
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public partial class ContextCompat
    {
        /// <summary>The colour resource as ARGB.</summary>
        public static int GetColor(Context context, int id)
        {
            return (context?.Resources ?? Android.Content.Res.Resources.System).GetColor(id).ToArgb();
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            return (context?.Resources ?? Android.Content.Res.Resources.System).GetDrawable(id);
        }

        public static void StartActivity(Context context, Intent intent, Android.OS.Bundle options)
        {
            context.StartActivity(intent, options);
        }

        public static Java.IO.File[] GetExternalFilesDirs(Context context, string type)
        {
            return new[] { context.GetExternalFilesDir(type) };
        }
    }
}
