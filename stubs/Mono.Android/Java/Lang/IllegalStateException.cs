// Stand-in for the Android host (Mono.Android): Java.Lang.IllegalStateException.
using System;
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/IllegalStateException", DoNotGenerateAcw = true)]
    public partial class IllegalStateException : Java.Lang.Exception
    {
        /// <summary>
        /// Derives from Exception directly; Java's IllegalStateException extends RuntimeException.
        /// </summary>
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message)
            : base(message)
        {
        }

        public IllegalStateException(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }
    }
}
