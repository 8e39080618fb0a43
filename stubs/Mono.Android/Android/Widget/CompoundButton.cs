// Stand-in for the Android host (Mono.Android): Android.Widget.CompoundButton: a two-state button that keeps Checked,
// toggles on click and raises CheckedChange / its listener when the state changes.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class CompoundButton : Button, ICheckable
    {
        private bool isChecked;
        private bool broadcasting;
        private IOnCheckedChangeListener onCheckedChangeListener;

        public CompoundButton(Context context) : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }

                isChecked = value;
                if (broadcasting)
                {
                    return;
                }

                broadcasting = true;
                try
                {
                    onCheckedChangeListener?.OnCheckedChanged(this, value);
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
                finally
                {
                    broadcasting = false;
                }
            }
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public virtual void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            onCheckedChangeListener = listener;
        }

        /// <summary>A click toggles the state, then runs the click handlers (as Android does).</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public partial interface ICheckable
    {
        bool Checked { get; set; }

        void Toggle();
    }
}
