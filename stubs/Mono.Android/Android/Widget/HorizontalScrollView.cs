// Stand-in for the Android host (Mono.Android): Android.Widget.HorizontalScrollView, a FrameLayout scrolling one child
// horizontally (ScrollX kept; touch events go through the view's touch listener).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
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
            ScrollTo(direction == FocusSearchDirection.Left ? 0 : Math.Max(0, (GetChildAt(0)?.Width ?? 0) - Width), ScrollY);
            return true;
        }

        /// <summary>
        /// Does nothing in this stub; Android starts a fling with this velocity.
        /// </summary>
        public virtual void Fling(int velocityX)
        {
        }
    }
}
