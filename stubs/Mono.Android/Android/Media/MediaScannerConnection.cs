// Stand-in for the Android host (Mono.Android): Android.Media.MediaScannerConnection, keeps the gallery's media index current.
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/MediaScannerConnection", DoNotGenerateAcw = true)]
    public partial class MediaScannerConnection : Java.Lang.Object
    {
        [Register("android/media/MediaScannerConnection$OnScanCompletedListener")]
        public partial interface IOnScanCompletedListener : IJavaObject
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>
        /// The stand-in host has no media index to update; each path is reported done, without a
        /// content URI.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
                callback?.OnScanCompleted(path, null);
        }
    }
}
