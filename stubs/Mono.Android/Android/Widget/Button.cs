// Stand-in for the Android host (Mono.Android): Android.Widget.Button, a clickable TextView.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Init();
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            Clickable = true;
            Focusable = true;
        }
    }
}
