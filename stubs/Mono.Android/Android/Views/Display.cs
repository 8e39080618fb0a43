// Stand-in for the Android host (Mono.Android): Android.Views.Display, the screen: its size in pixels (the host may set it).
using Android.Graphics;

namespace Android.Views
{
    public partial class Display : Java.Lang.Object
    {
        /// <summary>Size of the stand-in screen, in pixels; the host may change it.</summary>
        public static int DefaultWidthPixels = 1080;
        public static int DefaultHeightPixels = 1920;

        public Display() : this(DefaultWidthPixels, DefaultHeightPixels)
        {
        }

        public Display(int widthPixels, int heightPixels)
        {
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
        }

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }

        public virtual int DisplayId => 0;

        public virtual SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;

        public virtual int Width => WidthPixels;
        public virtual int Height => HeightPixels;

        public virtual void GetSize(Point outSize)
        {
            if (outSize != null)
            {
                outSize.X = WidthPixels;
                outSize.Y = HeightPixels;
            }
        }

        public virtual void GetRealSize(Point outSize)
        {
            GetSize(outSize);
        }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }
}
