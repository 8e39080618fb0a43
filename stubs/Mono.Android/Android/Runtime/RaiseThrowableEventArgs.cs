// Stand-in for the Android host (Mono.Android): RaiseThrowableEventArgs, an exception no managed code caught.
using System;

namespace Android.Runtime
{
    public partial class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }
}
