// Stand-in for the Android host (Mono.Android): Android.Widget.Toast, a short message; shown ones are recorded.
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Widget
{
    [Register("android/widget/Toast", DoNotGenerateAcw = true)]
    public partial class Toast : Java.Lang.Object
    {
        /// <summary>
        /// The texts of the toasts shown, oldest first, so a test or the console can read them.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        private readonly string _text;

        private Toast(string text, ToastLength duration)
        {
            _text = text;
            Duration = duration;
        }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public virtual void Show()
        {
            lock (Shown)
                Shown.Add(_text);
        }
    }
}
