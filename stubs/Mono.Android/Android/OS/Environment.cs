// Stand-in for the Android host (Mono.Android): Android.OS.Environment, the device's storage folders.
// The stand-in device's shared storage is a folder under the host's data folder (Application.DataDirectory).
using System.IO;

namespace Android.OS
{
    public partial class Environment : Java.Lang.Object
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(Android.App.Application.DataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type ?? string.Empty);
        }
    }
}
