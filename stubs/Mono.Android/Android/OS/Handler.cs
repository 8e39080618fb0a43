// Stand-in for the Android host (Mono.Android): Android.OS.Handler, queues work on the main thread's looper.
using System;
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

        /// <summary>Queues the action on the main thread (the one looper there is), after the work queued before it.</summary>
        public bool Post(Action action)
        {
            return PostDelayed(action, 0);
        }

        /// <summary>Queues the action on the main thread once the delay has passed.</summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            Android.App.Application.PostToMainThread(action, Math.Max(0, delayMillis));
            return true;
        }
    }
}
