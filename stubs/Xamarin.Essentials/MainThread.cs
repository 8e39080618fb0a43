// Stand-in for the Xamarin.Essentials package: MainThread, runs work on the app's main thread (through the host).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static partial class MainThread
    {
        /// <summary>At once when called on the main thread, else queued there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            global::Android.App.Application.RunOnMainThread(action);
        }

        /// <summary>
        /// Runs the action on the main thread; the task completes when it has run, with its exception
        /// if it threw, as Essentials does.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            global::Android.App.Application.RunOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
