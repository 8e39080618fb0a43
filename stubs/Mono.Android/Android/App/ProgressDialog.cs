// Stand-in for the Android host (Mono.Android): Android.App.ProgressDialog, an alert dialog with a progress indicator.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public partial class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
            : base(context)
        {
        }

        public ProgressDialog(Context context, int theme)
            : base(context, theme)
        {
        }

        protected ProgressDialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public ProgressDialogStyle ProgressStyle { get; private set; } = ProgressDialogStyle.Spinner;

        public virtual bool Indeterminate { get; set; }

        public virtual int Max { get; set; } = 100;

        public virtual int Progress { get; set; }

        public virtual void SetProgressStyle(ProgressDialogStyle style)
        {
            ProgressStyle = style;
        }

        public virtual void IncrementProgressBy(int diff)
        {
            // Progress is not clamped here, while Android keeps a progress bar's value between 0
            // and Max.
            Progress += diff;
        }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Indeterminate = indeterminate;
            dialog.Show();
            return dialog;
        }
    }
}
