using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasSubitemContextMenuView : IDynamicListViewSheetItemView
    {
        /// <summary>
        /// Opens the AddSubitemWizardView dialog for adding or editing a subitem.
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="item"></param>
        void OpenAddSubitemDialog(Item parentItem, Item item = null);

        /// <summary>
        /// The delete only happens after the user confirms with the positive button.
        /// </summary>
        void ShowConfirmDeleteSubitemDialog(string title, string message, string positiveButtonText,
            string negativeButtonText);
    }
}
