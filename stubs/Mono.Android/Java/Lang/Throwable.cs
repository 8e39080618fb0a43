// Stand-in for the Android host (Mono.Android): Java.Lang.Throwable, a Java exception that is also a .NET one.
using System;
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/Throwable", DoNotGenerateAcw = true)]
    public partial class Throwable : System.Exception, IJavaObject
    {
        private IntPtr _handle;

        public Throwable()
        {
            SetHandle(JNIEnv.StartCreateInstance(GetType(), "()V"), JniHandleOwnership.TransferLocalRef);
        }

        public Throwable(string message)
            : base(message)
        {
            SetHandle(JNIEnv.StartCreateInstance(GetType(), "(Ljava/lang/String;)V"), JniHandleOwnership.TransferLocalRef);
        }

        public Throwable(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        private Throwable(string message, System.Exception cause)
            : base(message, cause)
        {
            SetHandle(JNIEnv.StartCreateInstance(GetType(), "(Ljava/lang/String;)V"), JniHandleOwnership.TransferLocalRef);
        }

        public IntPtr Handle => _handle;

        protected virtual IntPtr ThresholdClass => JNIEnv.FindClass("java/lang/Throwable");

        protected virtual Type ThresholdType => typeof(Throwable);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            _handle = value;
            JNIEnv.SetPeer(value, this);
        }

        /// <summary>
        /// A Java throwable is passed on as it is; any other exception is wrapped with its type and
        /// message, and keeps it as the cause so its stack trace is logged too.
        /// </summary>
        public static Throwable FromException(System.Exception e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            return e as Throwable ?? new Throwable(e.GetType().FullName + ": " + e.Message, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            JNIEnv.SetPeer(_handle, null);
            _handle = IntPtr.Zero;
        }
    }
}
