// Stand-in for the Android host (Mono.Android): Android.OS.Binder, base of a local service's binder.
using System;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Binder", DoNotGenerateAcw = true)]
    public partial class Binder : Java.Lang.Object, IBinder
    {
        public Binder()
        {
        }

        protected Binder(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
