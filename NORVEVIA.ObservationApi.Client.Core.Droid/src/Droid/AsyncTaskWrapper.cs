/*
 * Runs an Action on an Android AsyncTask worker thread, with optional actions before and after it
 * on the UI thread. RunInBackground is the shorthand that starts a task with only the background
 * action.
 */
using System;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AsyncTaskWrapper : AsyncTask<object, object, object>
    {
        private readonly Action _backgroundTask;
        private readonly Action _preExecute;
        private readonly Action _postExecute;

        /// <example>
        /// AsyncTaskWrapper.RunInBackground(() =>
        ///         {
        ///            // Do work in background task
        ///         });
        /// </example>
        public static void RunInBackground(Action action)
        {
            // Each call creates a new task instance, because an AsyncTask can be executed only
            // once.
            new AsyncTaskWrapper(action).Execute();
        }

        public AsyncTaskWrapper(Action backgroundTask, Action preExecute = null, Action postExecute = null)
        {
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

        protected override void OnPostExecute(object result)
        {
            if (_postExecute != null)
            {
                _postExecute();
            }
        }

        protected override object RunInBackground(params object[] @params)
        {
            _backgroundTask();
            // No result is produced, so OnPostExecute receives null and ignores it.
            return null;
        }
    }
}
