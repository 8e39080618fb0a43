using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// An observation items view, can be created from a list of items or from a save search result.
    /// </summary>
    public interface IObservationItemsView
    {
        /// <summary>
        /// Item list for one sheet, with sort, filter and property buttons.
        /// </summary>
        string UserId { get; }
        string SheetId { get; }

        void SetItems(List<ListViewSheetItem> items);
        void SetSelectedItem(ListViewSheetItem item);
        void NotifyListViewDataSetChanged();
        void SetNumberOfItemsText(string text);

        void ShowItemNotFoundDialog(string title, string message, string buttonText);

        void SetRefineButtonActive(bool isActive);
        void SetFilterButtonActive(bool isActive);
        void SetPropertyRefinementButtonActive(bool isActive);

        /// <summary>
        /// Either action may be null when the button only needs to close the dialog.
        /// </summary>
        void ShowMessageDialog(string title, string message, string positiveButtonText, string negativeButtonText, System.Action positiveButtonAction, System.Action negativeButtonAction);
    }
}
