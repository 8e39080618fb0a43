/*
 * Supplies the extra-info screen for one item. It records an analytics view, finds the item among
 * the loader's list rows, and returns the item's display name with any extra info values the
 * loader holds for it. An unknown id is logged and gets a placeholder name with no values, so the
 * call does not fail.
 */
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ItemInfoPresenter : PresenterBase, IItemInfoPresenter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public ItemInfoPresenter(string contextId)
            : base(contextId)
        {
        }

        protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

        public ItemExtraInfoDisplayData GetItemExtraInfoDisplayData(string itemId)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.ExtraItemInfo);
            List<ItemExtraInfoValue> extraInfoValues = new List<ItemExtraInfoValue>();
            // SingleOrDefault returns null when no row matches and throws if two rows share the
            // id.
            ListViewSheetItem sheetItem = SheetItemLoader.ListViewSheetItems.SingleOrDefault(x => x.Item.ItemId == itemId);
            if (sheetItem == null)
            {
                Log.Error(m => m($"GetItemExtraInfoDisplayData - item not found '{itemId}'"));
                return new ItemExtraInfoDisplayData { DisplayName = "Item not found", ExtraInfoValues = extraInfoValues.ToArray() };
            }
            ItemExtraInfo itemExtraInfo = SheetItemLoader.GetItemExtraInfo(itemId);
            // A null extra info result leaves the returned array empty but not null.
            if (itemExtraInfo != null) { extraInfoValues.AddRange(itemExtraInfo.Values); }
            return new ItemExtraInfoDisplayData { DisplayName = sheetItem?.Item?.DisplayName ?? string.Empty, ExtraInfoValues = extraInfoValues.ToArray() };
        }

        public string GetNoItemInfoText()
        {
            return $"No extra info available for this {Translator.Translate(TranslatorConstants.Item)}";
        }
    }
}
