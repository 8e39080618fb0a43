// Stand-in for the Android host (Mono.Android): Android.Widget.Filter: InvokeFilter runs PerformFiltering and then
// PublishResults, posted to the main thread (View.PostHandler) as on a device.
using System;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class Filter : Java.Lang.Object
    {
        protected Filter()
        {
        }

        protected Filter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public virtual Java.Lang.ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue)
        {
            return resultValue == null ? new Java.Lang.String(string.Empty) : new Java.Lang.String(resultValue.ToString());
        }

        public void InvokeFilter(string constraint)
        {
            InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
        }

        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            InvokeFilter(constraint, null);
        }

        public void InvokeFilter(Java.Lang.ICharSequence constraint, IFilterListener listener)
        {
            // Filtering and publishing both run in one callback posted to the main thread here,
            // and no call is dropped; Android filters on a worker thread and drops pending
            // requests.
            View.PostHandler(() =>
            {
                FilterResults results = PerformFiltering(constraint);
                PublishResults(constraint, results);
                listener?.OnFilterComplete(results?.Count ?? -1);
            }, 0);
        }

        public interface IFilterListener
        {
            void OnFilterComplete(int count);
        }

        public partial class FilterResults : Java.Lang.Object
        {
            public FilterResults()
            {
            }

            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }

            /// <summary>Managed values (used by the stand-in's own filters).</summary>
            internal object ManagedValues { get; set; }
        }
    }
}
