/*
 * Drives the add and edit screens for items and subitems: it records an analytics view on create,
 * checks the view's fields against the database and service settings, and sends saves to the
 * shared sheet item loader. Each validate call looks up the original item by the view's id in the
 * loader's list and passes it to overridable checks that append messages to one list. Any messages
 * are folded into a single invalid result headed by add or edit. Save picks create or update by
 * whether the view's item id is null or empty, and every database read opens and disposes its own
 * context from the factory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;



namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class AddItemPresenter : PresenterBase, IAddItemPresenter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public AddItemPresenter(string contextId)
            : base(contextId)
        {
        }

        public void OnCreate(IAddItemView view)
        {
            // Only records the analytics view; the view instance is not kept.
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddItem);
        }

        public void OnCreate(IAddSubitemView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddSubitem);
        }

        /// <summary>
        /// Every lookup, create and update in this presenter goes through this loader taken from
        /// the shared context.
        /// </summary>
        protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;


        /// <summary>
        /// Delegates to the loader, which builds the prefix from the parent's display name.
        /// </summary>
        public string GetSubitemDisplayNamePrefix(string parentDisplayName)
        {
            return SheetItemLoader.GetSubitemDisplayNamePrefix(parentDisplayName);
        }

        /// <summary>
        /// Returns the item.displayname.maxlength setting as an int, or null when its value does
        /// not parse: "40" gives 40, "abc" gives null.
        /// </summary>
        public int? GetItemDisplayNameMaxLength()
        {
            ServiceInformation serviceInformation;
            // The context is disposed before parsing; only the fetched service information is used
            // after the block.
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }
            if (int.TryParse(serviceInformation.GetAppSettingValue("item.displayname.maxlength"), out int itemBarcodeMaxLength))
            {
                return itemBarcodeMaxLength;
            }

            return null;
        }

        public ValidateItemResult ValidateSubitem(IAddSubitemView view)
        {
            List<string> validationErrors = new List<string>();
            // A null id means a new subitem with no original; SingleOrDefault returns null when no
            // loaded item matches and throws if more than one does.
            Item originalItem = view.ItemId == null ? null : SheetItemLoader.Items.SingleOrDefault(x => x.ItemId == view.ItemId);            
            // The checks only append to the list, so an empty list afterwards means success.
            ValidateSubitemImpl(view, originalItem, validationErrors);
            
            if (!validationErrors.Any())
            {
                return ValidateItemResult.Success;
            }

            StringBuilder invalidMessageBuilder = new StringBuilder();
            string addOrEdit = string.IsNullOrEmpty(view.ItemId) ? "add" : "edit";
            // Example: editing with two errors yields "Unable to edit <translated subitem>:"
            // followed by two lines that each start with "- ".
            invalidMessageBuilder.AppendLine($"Unable to {addOrEdit} {Translator.Translate(TranslatorConstants.Subitem)}:");
            foreach (string validationError in validationErrors)
            {
                invalidMessageBuilder.AppendLine($"- {validationError}");
            }
            return ValidateItemResult.Invalid(invalidMessageBuilder.ToString());
        }

        public string GetSubitemDisplayName(Item parentItem, Item item)
        {
            return SheetItemLoader.GetSubitemDisplayName(parentItem, item);
        }

        public ValidateItemResult ValidateItem(IAddItemView view)
        {
            List<string> validationErrors = new List<string>();
            Item originalItem = view.ItemId == null ? null : SheetItemLoader.Items.SingleOrDefault(x => x.ItemId == view.ItemId);
            // Subclasses may override ValidateItemImpl to add checks; the base runs the display
            // name check, then the barcode check.
            ValidateItemImpl(view, originalItem, validationErrors);

            if (!validationErrors.Any())
            {
                return ValidateItemResult.Success;
            }

            StringBuilder invalidMessageBuilder = new StringBuilder();
            string addOrEdit = string.IsNullOrEmpty(view.ItemId) ? "add" : "edit";
            invalidMessageBuilder.AppendLine($"Unable to {addOrEdit} {Translator.Translate(TranslatorConstants.Item)}:");
            foreach (string validationError in validationErrors)
            {
                invalidMessageBuilder.AppendLine($"- {validationError}");
            }
            return ValidateItemResult.Invalid(invalidMessageBuilder.ToString());
        }


        public ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveItem(IAddItemView view)
        {
            // A null or empty item id means the view is creating a new item; otherwise the id
            // names an existing item to update.
            if (string.IsNullOrEmpty(view.ItemId))
            {
                return AddItem(view);
            }
            return UpdateItem(view);
        }

        public ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveSubitem(IAddSubitemView view)
        {
            if (string.IsNullOrEmpty(view.ItemId))
            {
                return AddSubitem(view);
            }
            return UpdateSubitem(view);
        }

        private ObservationSheetItemsLoader.ListViewSheetItemActionResult UpdateItem(IAddItemView view)
        {
            // Items are saved with the typed DisplayName, whereas subitem saves below use the
            // view's CalculatedDisplayName.
            return SheetItemLoader.UpdateItem(view.ItemId, view.DisplayName, view.ItemDescription, view.Barcode);
        }

        private ObservationSheetItemsLoader.ListViewSheetItemActionResult UpdateSubitem(IAddSubitemView view)
        {
            return SheetItemLoader.UpdateSubitem(view.ItemId, view.CalculatedDisplayName, view.SubitemDescription, view.Barcode);
        }

        private ObservationSheetItemsLoader.ListViewSheetItemActionResult AddItem(IAddItemView view)
        {
            // New items are attached to the view's trial id; new subitems are attached to the
            // parent item id instead.
            return SheetItemLoader.CreateItem(view.TrialId, view.DisplayName, view.ItemDescription, view.Barcode);
        }

        private ObservationSheetItemsLoader.ListViewSheetItemActionResult AddSubitem(IAddSubitemView view)
        {
            return SheetItemLoader.CreateSubitem(view.ParentItemId, view.CalculatedDisplayName, view.SubitemDescription, view.Barcode);
        }

        /// <summary>
        /// Both checks run unconditionally, so all problems are reported together; the barcode
        /// check is shared with subitems.
        /// </summary>
        protected virtual void ValidateItemImpl(IAddItemView view, Item originalItem, List<string> validationErrors)
        {
            ValidateItemDisplayName(view, originalItem, validationErrors);
            ValidateItemBarcode(view.ItemId, view.Barcode, originalItem, validationErrors);
        }

        protected virtual void ValidateSubitemImpl(IAddSubitemView view, Item originalItem, List<string> validationErrors)
        {
            ValidateSubitemDisplayName(view, originalItem, validationErrors);
            ValidateItemBarcode(view.ItemId, view.Barcode, originalItem, validationErrors);
        }

        protected virtual void ValidateItemDisplayName(IAddItemView view, Item originalItem, List<string> validationErrors)
        {
            // When an existing item keeps its name, the uniqueness and length checks are skipped,
            // so an edit that leaves the name alone is not rejected by name rules.
            if (originalItem != null && originalItem.DisplayName == view.DisplayName)
            {
                return;
            }
            if (string.IsNullOrEmpty(view.DisplayName))
            {
                validationErrors.Add($"{Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Capitalized)} id is required");
                // Returning here avoids the uniqueness query and the length check on an empty
                // name.
                return;
            }

            bool isUnique;
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                // The database check receives the trial id, the view's item id and the typed name.
                isUnique = dbContext.IsItemDisplayNameUnique(view.TrialId, view.ItemId, view.DisplayName);
            }
            if(!isUnique)
            {
                validationErrors.Add($"{Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Capitalized)} id already exists");
            }

            ServiceInformation serviceInformation;
            // A second context is opened for the service information; the uniqueness result is
            // already captured.
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }
            
            if (int.TryParse(serviceInformation.GetAppSettingValue("item.displayname.maxlength"), out int itemDisplayNameMaxLength))
            {
                // Example: with the setting "10", an 11-character name adds a length error and a
                // 10-character name passes; if the setting does not parse, no limit applies.
                if (view.DisplayName.Length > itemDisplayNameMaxLength) { validationErrors.Add($"{Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Capitalized)} id length must be less than or equal to {itemDisplayNameMaxLength} characters"); }
            }
        }
        protected virtual void ValidateSubitemDisplayName(IAddSubitemView view, Item originalItem, List<string> validationErrors)
        {
            // Subitem names are compared in calculated form, so an existing subitem whose
            // calculated name is unchanged skips these checks.
            if (originalItem != null && originalItem.DisplayName == view.CalculatedDisplayName)
            {
                return;
            }

            if (string.IsNullOrEmpty(view.DisplayName))
            {
                validationErrors.Add($"{Translator.Translate(TranslatorConstants.Subitem, TranslationOutputStyle.Capitalized)} id is required");
            }

            bool isUnique;
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                // The check receives the parent item id, the subitem's own id and the calculated
                // name.
                isUnique = dbContext.IsSubitemDisplayNameUnique(view.ParentItemId, view.ItemId, view.CalculatedDisplayName);
            }
            if (!isUnique)
            {
                validationErrors.Add($"{Translator.Translate(TranslatorConstants.Subitem, TranslationOutputStyle.Capitalized)} id already exists");
            }
            ServiceInformation serviceInformation;
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }

            if (int.TryParse(serviceInformation.GetAppSettingValue("item.displayname.maxlength"), out int itemDisplayNameMaxLength))
            {
                // The limit comes from the same item setting and is measured on the full
                // calculated name.
                if (view.CalculatedDisplayName.Length > itemDisplayNameMaxLength) { validationErrors.Add($"{Translator.Translate(TranslatorConstants.Subitem, TranslationOutputStyle.Capitalized)} id length must be less than or equal to {itemDisplayNameMaxLength} characters"); }
            }

        }

        protected virtual void ValidateItemBarcode(string itemId, string barcode, Item originalItem, List<string> validationErrors)
        {
            // An existing item that keeps its barcode skips the query; a new item or a changed
            // barcode is always checked, even when it is empty or null.
            if (originalItem != null && originalItem.Barcode == barcode)
            {
                return;
            }

            bool isUnique;
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                isUnique = dbContext.IsItemBarcodeUnique(itemId, barcode);
            }
            if (!isUnique)
            {
                // Unlike the name messages, this text is fixed rather than translated.
                validationErrors.Add("Label id already exists");
            }
        }

        public string GetItemDisplayName(Item item)
        {
            // A null item or a null name yields an empty string, so callers can bind the result
            // directly.
            return item?.DisplayName ?? string.Empty;
        }
    }
}
