// Stand-in for the Android host (Mono.Android): Android.Widget.ProgressBar: keeps Progress, Max and Indeterminate.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class ProgressBar : View
    {
        private int progress;
        private int max = 100;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual int Max
        {
            get => max;
            set
            {
                // Floored at 0 in this stub; Android floors Max at Min.
                max = Math.Max(0, value);
                if (progress > max)
                {
                    progress = max;
                }
            }
        }

        public virtual int Min { get; set; }

        public virtual int Progress
        {
            get => progress;
            // Applied even while Indeterminate in this stub; Android ignores progress changes on
            // an indeterminate bar.
            set => progress = Math.Max(Min, Math.Min(value, Max));
        }

        public virtual int SecondaryProgress { get; set; }

        public virtual bool Indeterminate { get; set; }

        public virtual void SetProgress(int value, bool animate)
        {
            Progress = value;
        }

        public virtual void IncrementProgressBy(int diff)
        {
            Progress += diff;
        }
    }
}
