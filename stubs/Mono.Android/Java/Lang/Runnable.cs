// Stand-in for the Android host (Mono.Android): Java.Lang.Runnable, an IRunnable that runs a .NET delegate.
using System;

namespace Java.Lang
{
    public sealed partial class Runnable : Object, IRunnable
    {
        private readonly Action _handler;

        public Runnable(Action handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void Run()
        {
            _handler();
        }
    }
}
