// Stand-in for the Android host (Mono.Android): Android.OS.AsyncTask, the members the UI library (002) uses.
namespace Android.OS
{
    public abstract partial class AsyncTask
    {
        /// <summary>Marks the task cancelled (the background work checks IsCancelled); OnCancelled follows.</summary>
        public bool Cancel(bool mayInterruptIfRunning)
        {
            if (IsCancelled || _status == Status.Finished)
            {
                return false;
            }

            IsCancelled = true;
            return true;
        }

        protected virtual void OnCancelled()
        {
        }
    }
}
