using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    // A dynamic sheet item view is a view where the item values can be sorted, refined, ....
    public interface IDynamicListViewSheetItemView
    {
        /// <summary>
        /// Tells the list how to update in place after a refinement, insert, change or removal,
        /// instead of reloading everything.
        /// </summary>
        void NotifyItemRefinementChanged();
        /// <summary>
        /// The callback runs once the view has shown the inserted item.
        /// </summary>
        void NotifyItemInserted(List<ListViewSheetItem> items, int index, System.Action onAfterInsertedAction);
        /// <summary>
        /// changedItemCount is null when only the item at index changed.
        /// </summary>
        void NotifyItemsChanged(int index, int? changedItemCount);
        /// <summary>
        /// The callback runs once the view has removed the item.
        /// </summary>
        void NotifyItemRemoved(List<ListViewSheetItem> items, int index, System.Action onAfterRemovedAction);
    }
}
