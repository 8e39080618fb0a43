/*
 * Declares the presenter for adding items and subitems. Each step comes in an item form taking
 * IAddItemView and a subitem form taking IAddSubitemView: create, validate and save, where saves
 * return a ListViewSheetItemActionResult. GetItemDisplayNameMaxLength returns a nullable int, so
 * callers must handle a missing limit.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAddItemPresenter
    {
        void OnCreate(IAddItemView view);

        void OnCreate(IAddSubitemView view);

        string GetSubitemDisplayNamePrefix(string parentDisplayName);

        int? GetItemDisplayNameMaxLength();

        ValidateItemResult ValidateSubitem(IAddSubitemView view);
        ValidateItemResult ValidateItem(IAddItemView view);
        string GetSubitemDisplayName(Item parentItem, Item item);
        ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveItem(IAddItemView view);
        ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveSubitem(IAddSubitemView view);
        string GetItemDisplayName(Item item);
    }
}
