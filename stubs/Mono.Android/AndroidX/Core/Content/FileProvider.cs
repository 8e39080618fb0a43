// Stand-in for the Android host (AndroidX): AndroidX.Core.Content.FileProvider. GetUriForFile gives a content URI
// content://<authority>/files/<name> that keeps the file's local path (Android.Net.Uri.LocalPath), so the stand-in
// camera/ContentResolver write and read the real file.
using Android.Content;
using Android.Runtime;

namespace AndroidX.Core.Content
{
    [Register("androidx/core/content/FileProvider", DoNotGenerateAcw = true)]
    public partial class FileProvider : Java.Lang.Object
    {
        public FileProvider()
        {
        }

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (file == null)
            {
                throw new Java.Lang.IllegalArgumentException("file");
            }

            var path = file.AbsolutePath;
            var name = System.IO.Path.GetFileName(path);
            var text = "content://" + authority + "/files/" + System.Uri.EscapeDataString(name ?? string.Empty);
            return Android.Net.Uri.WithLocalPath(text, path);
        }
    }
}
