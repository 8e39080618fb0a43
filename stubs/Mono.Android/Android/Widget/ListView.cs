// Stand-in for the Android host (Mono.Android): Android.Widget.ListView: one row per adapter item, built from the adapter.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public partial class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Drawable Divider { get; set; }

        public virtual int DividerHeight { get; set; }

        public virtual bool ItemsCanFocus { get; set; }

        /// <summary>
        /// Fixed at 0 here, as is FooterViewsCount; Android counts the header and footer views
        /// added to the list.
        /// </summary>
        public virtual int HeaderViewsCount => 0;

        public virtual int FooterViewsCount => 0;
    }
}
