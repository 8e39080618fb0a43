// Stand-in for the Android host (Mono.Android): Android.OS.AsyncTask and AsyncTask<,,>, work on a background thread.
using System;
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
        /// OnPreExecute runs on the caller's thread, RunInBackground on a pool thread, then
        /// OnPostExecute on that same thread (the host's main thread comes later). An exception in
        /// the background work is logged and ends the task without OnPostExecute.
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            _status = Status.Running;
            OnPreExecute();
            Task.Run(() =>
            {
                try
                {
                    OnPostExecute(RunInBackground(@params));
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("AsyncTask", Java.Lang.Throwable.FromException(e), "Exception in background work");
                }
                _status = Status.Finished;
            });
            return this;
        }
    }
}
