// Stand-in for the Android host (Mono.Android): Android.Graphics.PorterDuff (blend modes for colour filters).
namespace Android.Graphics
{
    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear = 0,
            Src = 1,
            Dst = 2,
            SrcOver = 3,
            DstOver = 4,
            SrcIn = 5,
            DstIn = 6,
            SrcOut = 7,
            DstOut = 8,
            SrcAtop = 9,
            DstAtop = 10,
            Xor = 11,
            Darken = 16,
            Lighten = 17,
            Multiply = 13,
            Screen = 14,
            Add = 12,
            Overlay = 15,
        }
    }
}
