// Stand-in for the Android host (Mono.Android): Android.Text.TextUtils (string helpers and the TruncateAt ellipsis kinds).
namespace Android.Text
{
    public partial class TextUtils : Java.Lang.Object
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public static string Join(string delimiter, System.Collections.IEnumerable tokens)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (var t in tokens)
            {
                parts.Add(t?.ToString());
            }

            return string.Join(delimiter, parts);
        }

        /// <summary>Where a too-long text is cut (a Java enum, bound as a class).</summary>
        public sealed partial class TruncateAt : Java.Lang.Object
        {
            private TruncateAt(string name)
            {
                Name = name;
            }

            public static TruncateAt Start { get; } = new TruncateAt("START");
            public static TruncateAt Middle { get; } = new TruncateAt("MIDDLE");
            public static TruncateAt End { get; } = new TruncateAt("END");
            public static TruncateAt Marquee { get; } = new TruncateAt("MARQUEE");

            public string Name { get; }

            public override string ToString() => Name;
        }
    }
}
