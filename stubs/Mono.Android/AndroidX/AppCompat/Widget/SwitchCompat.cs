// Stand-in for the Android host (AndroidX.AppCompat): AndroidX.AppCompat.Widget.SwitchCompat, a CompoundButton switch.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public partial class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// TextOn, TextOff and ShowText are only stored here; AndroidX draws the on and off text on
        /// the thumb when ShowText is set.
        /// </summary>
        public virtual string TextOn { get; set; }

        public virtual string TextOff { get; set; }

        public virtual bool ShowText { get; set; }
    }
}
