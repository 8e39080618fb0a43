// Stand-in for the Android host (Mono.Android): Android.Graphics.Point, an integer x/y pair.
namespace Android.Graphics
{
    public partial class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public void Set(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => "Point(" + X + ", " + Y + ")";
    }
}
