// Stand-in for the Android host (Mono.Android): Android.Content.Context, what app components reach the system through.
using System;
using Android.Content.PM;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract partial class Context : Java.Lang.Object
    {
        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The running application, or this context while none has been created.
        /// </summary>
        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;

        /// <summary>
        /// The stand-in host grants every permission.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }
    }
}
