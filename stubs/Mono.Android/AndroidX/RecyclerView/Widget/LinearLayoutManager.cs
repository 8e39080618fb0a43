// Stand-in for the Android host (AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.LinearLayoutManager. There is no real
// screen: every row is laid out; the "visible" window starts at the position last scrolled to
// and spans VisibleItemCount rows (all rows when null; the host may set DefaultVisibleItemCount).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.RecyclerView.Widget
{
    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int InvalidOffset = int.MinValue;

        /// <summary>How many rows a list shows at once on the stand-in screen (null: all).</summary>
        public static int? DefaultVisibleItemCount = null;

        private int firstPosition;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Context = context;
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected LinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public virtual int Orientation { get; set; }

        public virtual bool ReverseLayout { get; set; }

        public virtual bool StackFromEnd { get; set; }

        public virtual int? VisibleItemCount { get; set; } = DefaultVisibleItemCount;

        /// <summary>The offset given with the last ScrollToPositionWithOffset.</summary>
        public virtual int ScrollOffset { get; private set; }

        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        public override bool CanScrollVertically() => Orientation == Vertical;

        public override void ScrollToPosition(int position)
        {
            ScrollToPositionWithOffset(position, InvalidOffset);
        }

        public virtual void ScrollToPositionWithOffset(int position, int offset)
        {
            firstPosition = Math.Max(0, position);
            ScrollOffset = offset;
        }

        private int Count => ItemCount;

        public virtual int FindFirstVisibleItemPosition()
        {
            int count = Count;
            if (count == 0)
            {
                return RecyclerView.NoPosition;
            }

            int window = VisibleItemCount ?? count;
            return Math.Max(0, Math.Min(firstPosition, count - Math.Min(window, count)));
        }

        public virtual int FindLastVisibleItemPosition()
        {
            int count = Count;
            if (count == 0)
            {
                return RecyclerView.NoPosition;
            }

            int window = VisibleItemCount ?? count;
            return Math.Min(count - 1, FindFirstVisibleItemPosition() + window - 1);
        }

        public virtual int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();

        public virtual int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
    }
}
