// Stand-in for the Android host (Mono.Android): Android.OS.Handler, runs work later.
using System;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Handler", DoNotGenerateAcw = true)]
    public partial class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        protected Handler(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Runs the action after the delay on a pool thread (the host's main thread comes later).
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(t => action());
            return true;
        }
    }
}
