// Stand-in for the Android host (AndroidX.AppCompat): AndroidX.AppCompat.Widget.AppCompatAutoCompleteTextView, the AppCompat EditText.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public partial class AppCompatAutoCompleteTextView : EditText
    {
        /// <summary>
        /// Derives from EditText here, unlike AndroidX's AutoCompleteTextView base, so no
        /// suggestion list exists.
        /// </summary>
        public AppCompatAutoCompleteTextView(Context context) : base(context)
        {
        }

        public AppCompatAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatAutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppCompatAutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
