// Stand-in for the Android host (AndroidX.Core): AndroidX.Core.Widget.NestedScrollView.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Widget
{
    public partial class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context)
        {
        }

        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NestedScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool FillViewport { get; set; }

        public virtual void SmoothScrollTo(int x, int y)
        {
            // Jumps at once here; AndroidX animates the scroll.
            ScrollTo(x, y);
        }

        public virtual bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(ScrollX, direction == FocusSearchDirection.Up ? 0 : System.Math.Max(0, (GetChildAt(0)?.Height ?? 0) - Height));
            return true;
        }
    }
}
