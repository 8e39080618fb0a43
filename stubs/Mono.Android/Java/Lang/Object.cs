// Stand-in for the Android host (Mono.Android): Java.Lang.Object, the managed peer of a Java object.
using System;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public partial class Object : IJavaObject, IDisposable
    {
        private IntPtr _handle;

        /// <summary>
        /// A managed subclass gets its Java object at once, as Android's callable wrapper makes one.
        /// </summary>
        public Object()
        {
            SetHandle(JNIEnv.StartCreateInstance(GetType(), "()V"), JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance(Handle, "()V");
        }

        /// <summary>
        /// Wraps an existing Java object; IntPtr.Zero leaves the creation to the caller.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle => _handle;

        protected virtual IntPtr ThresholdClass => JNIEnv.FindClass("java/lang/Object");

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            _handle = value;
            JNIEnv.SetPeer(value, this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unbinds the peer; a later GetObject for the Java object makes a new wrapper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            JNIEnv.SetPeer(_handle, null);
            _handle = IntPtr.Zero;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer)
            where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        /// <summary>
        /// The bound peer if there is one; otherwise a new wrapper of the managed type registered
        /// for the object's Java class (when it fits T), of T's invoker for an interface, or of T.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer)
            where T : class, IJavaObject
        {
            if (handle == IntPtr.Zero)
                return null;
            var peer = JNIEnv.PeerOf(handle);
            if (peer != null)
                return (T)peer;

            var type = typeof(T);
            var javaClass = JNIEnv.ClassNameOf(handle);
            var mapped = javaClass == null ? null : TypeManager.GetJavaToManagedType(javaClass);
            if (mapped != null && type.IsAssignableFrom(mapped))
                type = mapped;
            else if (type.IsInterface)
                type = type.Assembly.GetType(type.GetCustomAttribute<RegisterAttribute>(false).Connector, true);
            return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { handle, transfer }, null);
        }
    }
}
