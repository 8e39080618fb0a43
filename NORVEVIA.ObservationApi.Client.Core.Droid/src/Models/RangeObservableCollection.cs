/*
 * Lets many items be added to an ObservableCollection with per-item change events held back and
 * replaced by one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        bool _suppressNotification;

        public void BeginBulkUpdate()
        {
            _suppressNotification = true;
        }

        public void EndBulkUpdate()
        {
            _suppressNotification = false;
            // The flag is cleared first, or the override below would swallow this Reset too.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            // Null input returns before suppression starts, so no Reset is raised.
            if (list == null)
                return;

            BeginBulkUpdate();

            foreach (var item in list)
            {
                Add(item);
            }

            EndBulkUpdate();
        }
    }
}
