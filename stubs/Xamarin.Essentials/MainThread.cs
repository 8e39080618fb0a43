// Stand-in for the Xamarin.Essentials package: MainThread, runs work on the UI thread (for now on the caller's thread).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static partial class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        /// <summary>
        /// An exception of the action comes back in the task, as Essentials does.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
