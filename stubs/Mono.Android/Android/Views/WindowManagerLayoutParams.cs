// Stand-in for the Android host (Mono.Android): Android.Views.WindowManagerLayoutParams, a window's attributes.
namespace Android.Views
{
    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerLayoutParams(int w, int h) : base(w, h)
        {
        }

        public virtual WindowManagerFlags Flags { get; set; }

        public virtual SoftInput SoftInputMode { get; set; }

        public virtual GravityFlags Gravity { get; set; }

        /// <summary>
        /// Defaults to 0 here; Android's default dim amount is 1.
        /// </summary>
        public virtual float DimAmount { get; set; }

        public virtual float ScreenBrightness { get; set; } = -1f;

        public virtual int X { get; set; }

        public virtual int Y { get; set; }
    }
}
