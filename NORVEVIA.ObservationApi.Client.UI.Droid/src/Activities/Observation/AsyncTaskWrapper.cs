/*
 * Adapts three delegates to Android's AsyncTask: the optional pre-step runs on the UI thread, the
 * required background function runs on a worker thread, and its result is passed to the optional
 * post-step back on the UI thread.
 */
using Android.OS;
using System;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class AsyncTaskWrapper<TResult> : AsyncTask<object, object, TResult>
    {
        private readonly Func<TResult> _backgroundTask;
        private readonly Action _preExecute;
        private readonly Action<TResult> _postExecute;

        /// <summary>
        /// Creates and starts a task in one call; because AsyncTask must be executed from the UI
        /// thread, call this from the UI thread.
        /// </summary>
        public static void RunInBackground(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            var asyncTask = new AsyncTaskWrapper<TResult>(
                    backgroundTask: backgroundTask,
                    preExecute: preExecute,
                    postExecute: postExecute);
            asyncTask.Execute();
        }

        public AsyncTaskWrapper(Func<TResult> backgroundTask, Action preExecute = null, Action<TResult> postExecute = null)
        {
            // Only the background function is required, so a missing one fails here at
            // construction rather than later on the worker thread.
            _backgroundTask = backgroundTask ?? throw new ArgumentNullException("backgroundTask");
            _preExecute = preExecute;
            _postExecute = postExecute;
        }

        protected override void OnPreExecute()
        {
            if (_preExecute != null)
            {
                _preExecute();
            }
        }

        protected override void OnPostExecute(TResult result)
        {
            if (_postExecute != null)
            {
                _postExecute(result);
            }
        }

        /// <summary>
        /// Any params given to Execute are ignored; all input must come from what the delegate
        /// captured.
        /// </summary>
        protected override TResult RunInBackground(params object[] @params)
        {
            return _backgroundTask();
        }
    }
}
