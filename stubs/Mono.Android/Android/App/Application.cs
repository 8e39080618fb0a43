// Stand-in for the Android host (Mono.Android): Android.App.Application, the app's process-wide context.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public partial class Application : ContextWrapper
    {
        private static Context _context;

        public Application()
        {
            _context = this;
        }

        /// <summary>
        /// The [Application] subclass is made by the host through this constructor.
        /// </summary>
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            _context = this;
        }

        /// <summary>
        /// The application last created; null before the host has created one.
        /// </summary>
        public static Context Context => _context;

        public virtual void OnCreate()
        {
        }
    }
}
