// Stand-in for the Android host (Material Components): Google.Android.Material.FloatingActionButton.FloatingActionButton,
// a round image button.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.FloatingActionButton
{
    public partial class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Show and Hide change visibility at once; the library animates them once the button is
        /// laid out.
        /// </summary>
        public virtual void Show()
        {
            Visibility = ViewStates.Visible;
        }

        public virtual void Hide()
        {
            Visibility = ViewStates.Gone;
        }

        public virtual bool IsOrWillBeShown => Visibility == ViewStates.Visible;
    }
}
