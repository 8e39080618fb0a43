// Stand-in for the Android host (Mono.Android): Android.Net.Uri. Besides the text of the URI it keeps LocalPath,
// the file on this machine behind it (for file: URIs and FileProvider content: URIs), which ContentResolver
// and the stand-in camera use.
using System;
using Android.OS;

namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object, IParcelable
    {
        protected Uri()
        {
        }

        /// <summary>The local file behind the URI, or null.</summary>
        public virtual string LocalPath { get; protected set; }

        public abstract string Scheme { get; }

        public abstract string Path { get; }

        public abstract string Host { get; }

        public abstract string Query { get; }

        public abstract string GetQueryParameter(string key);

        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString, null);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            var path = file.AbsolutePath;
            return new StringUri("file://" + path, path);
        }

        /// <summary>A URI with a known local file behind it (e.g. a FileProvider content URI).</summary>
        public static Uri WithLocalPath(string uriString, string localPath)
        {
            return new StringUri(uriString, localPath);
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly System.Uri parsed;

            public StringUri(string text, string localPath)
            {
                // A null string becomes an empty URI in this stub, whereas Android's Uri.parse
                // throws NullPointerException for null.
                this.text = text ?? string.Empty;
                System.Uri.TryCreate(this.text, UriKind.Absolute, out parsed);
                if (localPath == null && parsed != null && parsed.IsFile)
                {
                    localPath = parsed.LocalPath;
                }

                LocalPath = localPath;
            }

            public override string Scheme => parsed?.Scheme;

            public override string Path => parsed != null ? System.Uri.UnescapeDataString(parsed.AbsolutePath) : text;

            public override string Host => parsed?.Host;

            /// <summary>
            /// Gives the query text after '?' still percent-escaped, whereas Android's getQuery
            /// returns it decoded.
            /// </summary>
            public override string Query => parsed == null || parsed.Query.Length == 0 ? null : parsed.Query.Substring(1);

            public override string GetQueryParameter(string key)
            {
                var query = Query;
                if (query == null)
                {
                    return null;
                }

                foreach (var part in query.Split('&'))
                {
                    var eq = part.IndexOf('=');
                    var name = System.Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                    if (name == key)
                    {
                        return eq < 0 ? string.Empty : System.Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                    }
                }

                return null;
            }

            public override string ToString() => text;
        }
    }
}
