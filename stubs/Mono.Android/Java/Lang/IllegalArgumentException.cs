// Stand-in for the Android host (Mono.Android): Java.Lang.IllegalArgumentException (its RuntimeException base left out).
using System;
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/IllegalArgumentException", DoNotGenerateAcw = true)]
    public partial class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message)
            : base(message)
        {
        }

        public IllegalArgumentException(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }
    }
}
