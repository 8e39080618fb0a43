/*
 * Declares a presenter that returns extra display data for an item id, plus the text for when
 * there is no item info.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IItemInfoPresenter
    {
        ItemExtraInfoDisplayData GetItemExtraInfoDisplayData(string itemId);
        string GetNoItemInfoText();
    }
}
