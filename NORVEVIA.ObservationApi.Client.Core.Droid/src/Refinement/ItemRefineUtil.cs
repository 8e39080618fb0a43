using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Refinement
{
    /// <summary>
    /// Filters and sorts a sheet's items for the list view. All state is read from and written back
    /// to the sheet item loader.
    /// </summary>
    public class ItemRefineUtil
    {
        private readonly ObservationSheetItemsLoader _sheetItemLoader;

        // Wanted to use a delegate, but it works better with a Func<>, soo..
        private Func<SheetRefinementSettings> _getSheetRefinementSettingsFunc;

        /// <summary>
        /// Fetched again on every access rather than cached in a field.
        /// </summary>
        private ObservationApiContext Context => ObservationApiContextManager.Instance.GetDefaultContext();

        /// <summary>
        /// Read through the func on each access, so changes made by the caller after construction
        /// are seen here.
        /// </summary>
        private SheetRefinementSettings SheetRefinementSettings => _getSheetRefinementSettingsFunc();

        /// <summary>
        /// Creates a "Filter and Sort Items" util class
        /// </summary>
        /// <param name="sheetItemLoader">Sheet Item Loader</param>
        /// <param name="getSheetRefinementSettingsFunc">Function that if called, returns the SheetRefinementSettings</param>
        public ItemRefineUtil(ObservationSheetItemsLoader sheetItemLoader, Func<SheetRefinementSettings> getSheetRefinementSettingsFunc)
        {
            _sheetItemLoader = sheetItemLoader;
            _getSheetRefinementSettingsFunc = getSheetRefinementSettingsFunc;
        }

        /// <summary>
        /// Filters and sorts items
        /// </summary>
        /// <param name="warningMessage">The filter result should not be empty. The property value 
        /// filter is almost always the cause.
        /// Off-line item identifiarition codes cannot be properly validated at onces.
        /// If the resullt is empty, the property value filter will be reset and
        /// appropriate message will be returned via warningMessage parameter.</param>
        /// <param name="autoSort">True to use a sort setting from SortOption, otherwise default item sort</param>
        /// <returns>List of ListViewSheetItems prepared for item display by the GUI</returns>
        public List<ListViewSheetItem> FilterAndSortItems(out string warningMessage, bool autoSort)
        {
            warningMessage = null;

            // A failed check only sets the warning. Items are still returned, sorted with the
            // settings as they now stand after any reset.
            if (!ValidateRefinementSettings(out var validationMessage))
            {
                warningMessage = validationMessage;
            }

            return autoSort ? SortListViewSheetItems() : SortItemsByDefault();
        }

        private bool ValidateRefinementSettings(out string warningMessage)
        {
            warningMessage = null;

            // If the sheet has zero items, ItemRefinement is set to 'Both' to prevent bugs from invalid viewing settings 
            if (_sheetItemLoader.GetSheetItemCountWithRefinement(_sheetItemLoader.ItemRefinement) == 0)
            {
                _sheetItemLoader.ItemRefinement = ItemRefinement.Both;

                // Prevent invalid filter from confusing the program.
                if (_sheetItemLoader.RefinementFilterOptions.FilterPropertyId != null &&
                    !_sheetItemLoader.RefinedItemProperties.Any(p =>
                        p.PropertyId == _sheetItemLoader.RefinementFilterOptions.FilterPropertyId))
                {
                    _sheetItemLoader.RefinementFilterOptions = new RefinementFilterOptions
                    {
                        FilterOperator = RefineFilterOperator.None
                    };
                }

                // Saved so the reset still holds when the sheet is opened again.
                _sheetItemLoader.SaveSheetRefinementSettings();

                return false;
            }

            // The item ids come from SheetRefinementSettings.ItemRefinement, while
            // ApplySortRefinement uses the loader's ItemRefinement; the two sources are read
            // separately.
            using (var filter = new RefinementFilterUtil(
                _sheetItemLoader,
                Context,
                SheetRefinementSettings,
                _sheetItemLoader.GetItemIdsForRefinementOption(SheetRefinementSettings.ItemRefinement)
            ))
            {
                // Check if filter is valid
                if (!filter.IsFilterValid())
                {
                    // Remove filter, because we do not want to show an empty list of items
                    _sheetItemLoader.RefinementFilterOptions = new RefinementFilterOptions
                    {
                        FilterOperator = RefineFilterOperator.None
                    };
                    _sheetItemLoader.SaveSheetRefinementSettings();

                    // Give user a warning
                    warningMessage =
                        $"Selected {Context.Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Default)} property value filter gave no results. Filter has been reset.";

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Helper function to ensure that only valid items are added to sheetItems for 
        /// each SheetRefinementSetting.ItemRefinement.Both:      valid items that are either parents/subitems (no restrictions)
        /// each SheetRefinementSetting.ItemRefinement.Items:     valid items that are only parents
        /// each SheetRefinementSetting.ItemRefinement.Subitems:  valid items that are only subitems 
        /// </summary>
        private bool IsAllowedToAddItemWithRefinementOption(Item item, ItemRefinement refinementOption)
        {
            bool parentItemIsInFilteredItems;

            // Get 'validity' of an added item if it is parent or subitem
            if (item.IsParentItem)
            {
                parentItemIsInFilteredItems = _sheetItemLoader.IsItemInFilteredItems(item.ItemId);
            }
            else
            {
                parentItemIsInFilteredItems = _sheetItemLoader.IsItemInFilteredItems(item.ParentItemId);
            }

            switch (refinementOption)
            {
                // All items are valid
                case ItemRefinement.Both:
                    return parentItemIsInFilteredItems;

                // Valid item must be a parent
                case ItemRefinement.Items:
                    if (item.IsParentItem)
                        return parentItemIsInFilteredItems;
                    break;

                // Valid item must be a subitem
                case ItemRefinement.Subitems:
                    if (!item.IsParentItem)
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Sorts the ListViewSheetItems by given sort options. If no sort is wanted, the default sort is used.
        /// </summary>
        private List<ListViewSheetItem> SortListViewSheetItems()
        {
            // Any order other than Default, Ascending or Descending is handled as a photo sort,
            // which includes NoPhoto.
            if (_sheetItemLoader.SortOptions.SortOrder == SortOrder.Default)
            {
                return SortItemsByDefault();
            } 
            else if (_sheetItemLoader.SortOptions.SortOrder == SortOrder.Ascending 
                || _sheetItemLoader.SortOptions.SortOrder == SortOrder.Descending)
            {
                // Sort property is a value, so we have to strip all item property values, and sort them before continuing
                return SortItemsByProperty();
            }
            else
            {
                return SortItemsByPropertyPhoto();
            }
        }

        /// <summary>
        /// Sorts the ListViewSheetItems by the default item order
        /// </summary>
        private List<ListViewSheetItem> SortItemsByDefault()
        {
            // Only parent items that are in the filtered set. SortValue is cleared so an earlier
            // sort cannot affect this one. The items are changed in place, not copied.
            var listViewSheetItemsToSort = _sheetItemLoader.ListViewSheetItems.Where(x => x.Item.IsParentItem && _sheetItemLoader.IsItemInFilteredItems(x.Item.ItemId))
                .Select(listViewSheetItem =>
                {
                    listViewSheetItem.SortValue = null;
                    return listViewSheetItem;
                }).ToList();
            return ApplySortRefinement(listViewSheetItemsToSort, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Orders sheetItems by the given sort property. For code table values it orders by
        /// the value description instead (so alphabetically with A being first instead of 
        /// the id)
        /// </summary>
        private List<ListViewSheetItem> SortItemsByProperty()
        {
            var sortPropertyId = _sheetItemLoader.SortOptions.SortPropertyId;
            SheetPropertyView property;

            // The property list is picked from the loader's refinement. If the sort property is
            // missing from it, an exception is thrown rather than falling back to a default order.
            if (_sheetItemLoader.ItemRefinement == ItemRefinement.Subitems)
            {
                property = _sheetItemLoader.RefinableSubitemProperties.FirstOrDefault(p => p.PropertyId == sortPropertyId);
            }
            else
            {
                property = _sheetItemLoader.RefinableItemProperties.FirstOrDefault(p => p.PropertyId == sortPropertyId);
            }

            if (property == null)
            {
                throw new ApplicationException($"SortViewByProperty - Property with id '{sortPropertyId}' not found");
            }

            // Single-value properties are read from one fixed value group, and all others from the
            // sheet's own group.
            var propertyValueGroupId = property.IsSingleValueProperty ?
                DbContext.SingleValuePropertyContainerId :
                _sheetItemLoader.Sheet.PropertyValueGroupId;

            List<ItemPropertyValue> itemPropertyValues;

            // The context is disposed before sorting, so the values are read into a list right
            // away.
            using (var db = Context.DbContextFactory.Create())
            {
                itemPropertyValues = db.GetItemPropertyValues(pv => pv.PropertyValueGroupId == propertyValueGroupId && pv.PropertyId == sortPropertyId).ToList();
            }

            var codeTableValues = GetCodeTableValuesForProperty(property);

            // List of ListViewSheetItems with their sort values set
            List<ListViewSheetItem> listViewSheetItemsToSort;

            using (var sortValueUtils = new SortValueUtils(property, itemPropertyValues, codeTableValues))
            {
                listViewSheetItemsToSort = GetListViewSheetItemsToSort(sortValueUtils.GetSortValueForItem);
            }

            return ApplySortRefinement(listViewSheetItemsToSort, _sheetItemLoader.SortOptions.SortOrder == SortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
        }

        private IEnumerable<CodeTableValue> GetCodeTableValuesForProperty(SheetPropertyView property)
        {
            var codeTableValues = Enumerable.Empty<CodeTableValue>();

            // Only code table properties get lookup values; for any other type the list is empty.
            // A code table property with no CodeTableValueConstraints throws.
            if (property.PropertyTypeId == "codetablevalue")
            {
                var constraints = property.Constraints as CodeTableValueConstraints;
                if (constraints == null) throw new ApplicationException("Codetablevalue property without constaint");

                codeTableValues = _sheetItemLoader.GetCodeTableValues(constraints.CodeTableId);
            }

            return codeTableValues;
        }

        /// <summary>
        /// Orders sheetItems by property value photos
        /// </summary>
        private List<ListViewSheetItem> SortItemsByPropertyPhoto()
        {
            List<ItemPropertyPhoto> itemPropertyPhotos;

            using (var db = Context.DbContextFactory.Create())
            {
                itemPropertyPhotos = db.GetItemPropertyPhotosForProperty(_sheetItemLoader.SortOptions.SortPropertyId, _sheetItemLoader.Sheet.PropertyValueGroupId);
            }

            List<ListViewSheetItem> listViewSheetItemsToSort;

            using (var sortValueUtils = new SortValueUtils(itemPropertyPhotos))
            {
                listViewSheetItemsToSort = GetListViewSheetItemsToSort(sortValueUtils.GetSortValueHasPhotoForItem);
            }

            // NoPhoto sorts ascending and any other photo order sorts descending, so the has-photo
            // value alone decides which items come first.
            return ApplySortRefinement(listViewSheetItemsToSort, _sheetItemLoader.SortOptions.SortOrder == SortOrder.NoPhoto ? ListSortDirection.Ascending : ListSortDirection.Descending);
        }

        // This function applies additional ordering to the given listViewSheetItems and filters them depending on the provided
        // item refinement level from the apps Filter and Sort options. It is used by two methods as the sorting logic is the same
        // between each sort option (apart from the sort itself).
        private List<ListViewSheetItem> ApplySortRefinement(List<ListViewSheetItem> sortedListViewSheetItems, ListSortDirection listSortDirection)
        {
            // Each valid item is inserted right after the previously inserted one
            int itemInsertIndex = -1;

            // Group results by subitems
            var dictionary = _sheetItemLoader.ListViewSheetItems
                // Get subitems
                .Where(x => x.Item.IsSubitem)
                // Group by parent, so we can later return the appointed subitems with their parent
                .GroupBy(x => x.Item.ParentItemId, x => x)
                // Convert IGrouping<string,ListViewSheetItem> to ListViewSheetItem[]
                .ToDictionary(x => x.Key, x => x.ToArray());

            var result = new List<ListViewSheetItem>();

            // Create util class to determine if a specific item is present in the specific refinement
            using (var util = new RefinementFilterUtil(_sheetItemLoader, Context, SheetRefinementSettings, _sheetItemLoader.GetItemIdsForRefinementOption(_sheetItemLoader.ItemRefinement)))
            {
                foreach (var sheetItem in ApplySheetItemOrdering(sortedListViewSheetItems, listSortDirection))
                {
                    var isValidItem = util.IsItemInFilter(sheetItem.Item);

                    if (_sheetItemLoader.ItemRefinement == ItemRefinement.Subitems && _sheetItemLoader.SubitemSortOptions.SortOrder != SortOrder.Default && isValidItem)
                    {
                        // The user wants to view subitems and sort the individual subitems
                        result.Insert(++itemInsertIndex, sheetItem);
                    }
                    else
                    {
                        // Insert a valid parent item (when parent item refinement is wanted)
                        if (_sheetItemLoader.ItemRefinement != ItemRefinement.Subitems && isValidItem)
                        {
                            result.Insert(++itemInsertIndex, sheetItem);
                        }

                        // Append subitems to parent after sheetItem has been inserted into the list
                        if (dictionary.TryGetValue(sheetItem.Item.ItemId, out var subitemArray))
                        {
                            // Don't sort subitems
                            foreach (var subitemItem in subitemArray)
                            {
                                if (util.IsItemInFilter(subitemItem.Item))
                                {
                                    result.Insert(++itemInsertIndex, subitemItem);
                                }
                            }

                            // Remove group of subitems, because they have been added to 
                            // the output list
                            dictionary.Remove(sheetItem.Item.ItemId);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The order is: subitem presence, then the chosen sort value, then Sequence, then parents
        /// before subitems, then display name without regard to case.
        /// </summary>
        public List<ListViewSheetItem> ApplySheetItemOrdering(List<ListViewSheetItem> sheetItems, ListSortDirection? listSortDirection = null)
        {
            var orderedSortedSheetItems = sheetItems
                // Order by same value so the last ThenBy will still sort the items as expected
                .OrderBy(x => 1);

            // Order by subitems (must be applied first).
            // SortSubitems = Items with subitems appear first
            // NoSubitems = Items with no subitems appear first
            if (_sheetItemLoader.SortOptions.SubitemSortOrder == SubitemSortOrder.SortSubitems)
            {
                orderedSortedSheetItems = orderedSortedSheetItems.ThenByDescending(x => x.Item.HasSubitems);
            }
            else if (_sheetItemLoader.SortOptions.SubitemSortOrder == SubitemSortOrder.NoSubitems)
            {
                orderedSortedSheetItems = orderedSortedSheetItems.ThenBy(x => x.Item.HasSubitems);
            }

            // Add user selected sort options... 
            if (listSortDirection != null)
                switch (listSortDirection.Value)
                {
                    // Asc
                    case ListSortDirection.Ascending:
                        orderedSortedSheetItems = orderedSortedSheetItems
                            .ThenBy(x => x.SortValue == null)
                            .ThenBy(x => x.SortValue);
                        break;

                    // Desc
                    case ListSortDirection.Descending:
                        orderedSortedSheetItems = orderedSortedSheetItems
                            .ThenByDescending(x => x.SortValue == null)
                            .ThenByDescending(x => x.SortValue);
                        break;

                    default:
                        // Only reached if the ListSortDirection value is not defined.
                        throw new ArgumentOutOfRangeException(nameof(listSortDirection), listSortDirection, null);
                }

            // Finalize sorting
            return orderedSortedSheetItems
                .ThenBy(x => x.SheetItem.Sequence)
                .ThenBy(x => x.Item.IsSubitem)
                .ThenBy(x => x.Item.DisplayName.ToLowerInvariant())
                .ToList();
        }

        private List<ListViewSheetItem> GetListViewSheetItemsToSort(Func<string, SortValue> GetSortValueFunc)
        {
            // Include all parent items when viewing items refinement (all items)
            // Include only valid subitems when viewing subitems refinement
            bool sortParentItems = _sheetItemLoader.ItemRefinement != ItemRefinement.Subitems;

            return _sheetItemLoader.ListViewSheetItems.Where(x => x.Item.IsParentItem == sortParentItems && (sortParentItems == false || _sheetItemLoader.IsItemInFilteredItems(x.Item.ItemId))).Select(listViewSheetItem =>
            {
                // Sets SortValue on the shared ListViewSheetItem objects, so the value stays on
                // them after this call.
                listViewSheetItem.SortValue = GetSortValueFunc(listViewSheetItem.Item.ItemId);
                return listViewSheetItem;
            }).ToList();
        }
    }
}
