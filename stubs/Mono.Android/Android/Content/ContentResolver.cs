// Stand-in for the Android host (Mono.Android): Android.Content.ContentResolver.
// Resolves a URI to the local file behind it (Android.Net.Uri.LocalPath) and reads it.
using System;
using System.IO;

namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        public ContentResolver(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The MIME type of the content behind the URI, from the file extension; null if unknown.</summary>
        public string GetType(Android.Net.Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            var path = uri.LocalPath ?? uri.Path ?? uri.ToString();
            // The type is guessed from the extension here, while Android asks the content provider
            // and gives null for a URI that is not a content URI.
            switch (Path.GetExtension(path)?.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".webp":
                    return "image/webp";
                case ".txt":
                    return "text/plain";
                case ".json":
                    return "application/json";
                case ".pdf":
                    return "application/pdf";
                default:
                    return null;
            }
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = uri?.LocalPath;
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }

            return File.OpenRead(path);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = uri?.LocalPath;
            if (path == null)
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }

            // Missing parent folders are created here, while on Android opening a file in a
            // missing folder fails.
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return File.Create(path);
        }
    }
}
