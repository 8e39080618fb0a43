/*
 * Declares the presenter contract for a screen that picks items from a filtered list. The view is
 * handed over on creation and again on save, cancel or filter reset.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models.View;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// The communication interface to the <see cref="ISelectFilteredItemsView"/>'s presenter.
    /// </summary>
    public interface ISelectFilteredItemsPresenter
    {
        // Lifecycle methods
        void OnCreate(ISelectFilteredItemsView view);
        void Save(ISelectFilteredItemsView view);
        void Cancel(ISelectFilteredItemsView view);
        void ResetFilter(ISelectFilteredItemsView view);
        List<SelectableListViewSheetItem> SelectableListViewSheetItems { get; }
        string Title { get; }
        string Subtitle { get; }

        string SearchPlaceholderText { get; }

        /// <summary>
        /// Selection changes arrive one item per call, with separate calls for selecting and
        /// deselecting.
        /// </summary>
        void DeselectItem(SelectableListViewSheetItem item);
        void SelectItem(SelectableListViewSheetItem item);
    }
}
