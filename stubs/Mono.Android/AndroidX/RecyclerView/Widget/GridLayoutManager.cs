// Stand-in for the Android host (AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.GridLayoutManager (rows of SpanCount cells).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.RecyclerView.Widget
{
    public partial class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            // Fixed at 1 here; the real class reads spanCount from the XML attributes.
            SpanCount = 1;
        }

        protected GridLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Unchecked here; the real setter throws for counts below 1.
        /// </summary>
        public virtual int SpanCount { get; set; }

        public virtual SpanSizeLookup GetSpanSizeLookup() => spanSizeLookup;

        public virtual void SetSpanSizeLookup(SpanSizeLookup lookup)
        {
            spanSizeLookup = lookup ?? new DefaultSpanSizeLookup();
        }

        private SpanSizeLookup spanSizeLookup = new DefaultSpanSizeLookup();

        public abstract partial class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }

        public sealed partial class DefaultSpanSizeLookup : SpanSizeLookup
        {
            public override int GetSpanSize(int position) => 1;
        }
    }
}
