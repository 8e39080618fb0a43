// Stand-in for the Android host (Mono.Android): Android.OS.AsyncTask and AsyncTask<,,>, work on a background thread
// whose result comes back on the main thread.
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/AsyncTask", DoNotGenerateAcw = true)]
    public abstract partial class AsyncTask : Java.Lang.Object
    {
        /// <summary>
        /// Bound from a Java enum, so its values are objects compared by reference.
        /// </summary>
        public sealed partial class Status : Java.Lang.Object
        {
            public static readonly Status Pending = new Status();
            public static readonly Status Running = new Status();
            public static readonly Status Finished = new Status();
        }

        internal Status _status = Status.Pending;

        public bool IsCancelled { get; internal set; }

        public Status GetStatus()
        {
            return _status;
        }

        protected virtual void OnPreExecute()
        {
        }
    }

    public abstract partial class AsyncTask<TParams, TProgress, TResult> : AsyncTask
    {
        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result)
        {
        }

        /// <summary>
        /// OnPreExecute runs on the caller's (main) thread, RunInBackground on a pool thread, then
        /// OnPostExecute on the main thread, or OnCancelled when the task was cancelled meanwhile; the
        /// status is Finished there. An exception in the background work crashes the app, as on a device
        /// (it is rethrown on the main thread).
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (_status != Status.Pending)
            {
                throw new Java.Lang.IllegalStateException(_status == Status.Running
                    ? "Cannot execute task: the task is already running."
                    : "Cannot execute task: the task has already been executed (a task can be executed only once)");
            }

            _status = Status.Running;
            OnPreExecute();
            // The main thread of the app that started the task: a task still running when that app has
            // gone (the next start of the app in a test) ends there, not in the new app.
            var host = Android.App.Application.Host;
            Task.Run(() =>
            {
                var result = default(TResult);
                try
                {
                    if (!IsCancelled)
                    {
                        result = RunInBackground(@params);
                    }
                }
                catch (Exception e)
                {
                    host.RunOnUiThread(() =>
                    {
                        _status = Status.Finished;
                        ExceptionDispatchInfo.Capture(e).Throw();
                    });
                    return;
                }

                host.RunOnUiThread(() =>
                {
                    _status = Status.Finished;
                    if (IsCancelled)
                    {
                        OnCancelled();
                    }
                    else
                    {
                        OnPostExecute(result);
                    }
                });
            });
            return this;
        }
    }
}
