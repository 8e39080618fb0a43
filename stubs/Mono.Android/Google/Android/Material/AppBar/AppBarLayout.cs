// Stand-in for the Android host (Material Components): Google.Android.Material.AppBar.AppBarLayout, a vertical
// LinearLayout holding the toolbar.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    public partial class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Does nothing here; the library expands or collapses the app bar.
        /// </summary>
        public virtual void SetExpanded(bool expanded)
        {
        }
    }
}
