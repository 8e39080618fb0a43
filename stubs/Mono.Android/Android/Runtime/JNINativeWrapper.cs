// Stand-in for the Android host (Mono.Android): JNINativeWrapper, wraps a managed callback registered for Java.
using System;

namespace Android.Runtime
{
    public static partial class JNINativeWrapper
    {
        /// <summary>
        /// There is no native boundary to guard here, so the delegate is handed back as it is.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            if (dlg == null)
                throw new ArgumentNullException(nameof(dlg));
            return dlg;
        }
    }
}
