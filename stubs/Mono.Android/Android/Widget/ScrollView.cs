// Stand-in for the Android host (Mono.Android): Android.Widget.ScrollView, a FrameLayout scrolling one child vertically.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool FillViewport { get; set; }

        public virtual bool SmoothScrollingEnabled { get; set; } = true;

        public virtual void SmoothScrollTo(int x, int y)
        {
            // Jumps at once in this stub; Android animates the scroll when smooth scrolling is
            // enabled.
            ScrollTo(x, y);
        }

        public virtual void SmoothScrollBy(int dx, int dy)
        {
            ScrollBy(dx, dy);
        }

        public virtual bool FullScroll(FocusSearchDirection direction)
        {
            ScrollTo(ScrollX, direction == FocusSearchDirection.Up ? 0 : Math.Max(0, (GetChildAt(0)?.Height ?? 0) - Height));
            return true;
        }
    }
}
