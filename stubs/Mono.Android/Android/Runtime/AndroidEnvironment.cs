// Stand-in for the Android host (Mono.Android): AndroidEnvironment. The host calls RaiseUnhandledException for an
// exception that escapes work it ran on the main thread; the handlers the app registered see it first.
using System;

namespace Android.Runtime
{
    public static partial class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// Hands an uncaught exception to the registered handlers; true when one of them set Handled.
        /// </summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            var handler = UnhandledExceptionRaiser;
            if (handler == null)
            {
                return false;
            }

            var args = new RaiseThrowableEventArgs(exception);
            handler(null, args);
            return args.Handled;
        }
    }
}
