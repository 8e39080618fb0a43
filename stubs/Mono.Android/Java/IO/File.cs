// Stand-in for the Android host (Mono.Android): Java.IO.File, a path on the local file system.
using Android.Runtime;

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public partial class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string pathname)
        {
            _path = pathname;
        }

        public File(string parent, string child)
        {
            _path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child)
            : this(parent.Path, child)
        {
        }

        public string Path => _path;

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public bool Exists()
        {
            return System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);
        }

        /// <summary>
        /// As in Java: false when the directory already exists or cannot be made.
        /// </summary>
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            try
            {
                System.IO.Directory.CreateDirectory(_path);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
