using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// For views with an item context menu, which also update their list after changes.
    /// </summary>
    public interface IHasItemContextMenuView : IDynamicListViewSheetItemView
    {
        /// <summary>
        /// Open the wizard for adding a new item or editing the properties of an existing
        /// item. Since all work involed with adding a new item is encapsulated by
        /// AddItemWizardView, this method simply opens the AddItemWizardView dialog.
        /// </summary>
        void OpenAddItemDialog(Trial trial, Item item = null);

        /// <summary>
        /// The delete only happens after the user confirms with the positive button.
        /// </summary>
        void ShowConfirmDeleteItemDialog(string title, string message, string positiveButtonText,
            string negativeButtonText);
    }
}
