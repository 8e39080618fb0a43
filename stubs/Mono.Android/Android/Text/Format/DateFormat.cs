// Stand-in for the Android host (Mono.Android): Android.Text.Format.DateFormat, the device's date formats.
using Android.Content;

namespace Android.Text.Format
{
    public partial class DateFormat : Java.Lang.Object
    {
        /// <summary>
        /// The short date format of the current culture, as Android takes the user's locale.
        /// </summary>
        public static Java.Text.DateFormat GetDateFormat(Context context)
        {
            return new Java.Text.DateFormat("d");
        }
    }
}
