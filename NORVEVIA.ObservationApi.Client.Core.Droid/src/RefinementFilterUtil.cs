/*
 * Precomputes, for a fixed list of item ids, whether each item passes a sheet's refinement filter,
 * then answers membership lookups from that table. With no filter operator every item passes.
 * Otherwise the constructor finds the filter property among the loader's refinable item or subitem
 * properties and loads that property's values from the database. It then asks SortValueUtils for
 * each item's value, and HasValue or NoValue test it for null. Subitem lookups can be redirected
 * to their parent's entry, and unknown ids count as filtered out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class RefinementFilterUtil : IDisposable
    {
        private SheetRefinementSettings _settings;
        /// <summary>
        /// Maps each item id given to the constructor to its filter result; ToDictionary throws on
        /// duplicate ids.
        /// </summary>
        private Dictionary<string, bool> _isInFilterDictionary;

        private RefinementFilterOptions FilterOptions => _settings.FilterOptions;

        public RefinementFilterUtil(ObservationSheetItemsLoader sheetItemsLoader, ObservationApiContext context, SheetRefinementSettings settings, List<string> itemIdsToFilter)
        {
            _settings = settings;

            if (FilterOptions == null 
                || FilterOptions.FilterOperator == RefineFilterOperator.None)
            { 
                _isInFilterDictionary = itemIdsToFilter.Select(itemId => new { ItemId = itemId, IsInFilter = true }).ToDictionary(d => d.ItemId, d => d.IsInFilter);
                return;
            }

            var filterPropertyId = settings.FilterOptions.FilterPropertyId;
            SheetPropertyView sheetProperty;
            if (settings.ItemRefinement == ItemRefinement.Subitems)
            {
                // Subitem refinement looks the property up among subitem properties; every other
                // refinement mode uses item properties.
                sheetProperty = sheetItemsLoader.RefinableSubitemProperties.FirstOrDefault(p => p.PropertyId == filterPropertyId);
            }
            else
            {
                sheetProperty = sheetItemsLoader.RefinableItemProperties.FirstOrDefault(p => p.PropertyId == filterPropertyId);
            }
            if (sheetProperty == null)
            {
                // Construction fails outright when the filter property is not refinable for the
                // chosen mode.
                throw new ApplicationException($"RefinementFilterHelper - Property with id '{filterPropertyId}' not found");
            }
            // Single-value properties keep their values under a shared container id instead of the
            // sheet's property value group, so the query uses that id.
            var propertyValueGroupId = sheetProperty.IsSingleValueProperty ? Database.DbContext.SingleValuePropertyContainerId : sheetItemsLoader.Sheet.PropertyValueGroupId;

            List<ItemPropertyValue> itemPropertyValues;
            using(var db = context.DbContextFactory.Create())
            {
                // ToList materializes the values before the database context is disposed.
                itemPropertyValues = db.GetItemPropertyValues(pv => pv.PropertyValueGroupId == propertyValueGroupId && pv.PropertyId == filterPropertyId).ToList();
            }

            using (var sortUtils = new SortValueUtils(sheetProperty, itemPropertyValues))
            {
                // SortValueUtils consumes each value it matches, so every item id is looked up
                // exactly once, in list order, while the table is built.
                _isInFilterDictionary = itemIdsToFilter.Select(itemId => new { ItemId = itemId, IsInFilter = DetermineIsItemInFilter(sortUtils, itemId) }).ToDictionary(d => d.ItemId, d => d.IsInFilter);
            }
        }

        /// <summary>
        /// Keeps the same item ids but marks every one as passing, without going back to the
        /// database.
        /// </summary>
        internal void OnFilterOptionsSetToNone(SheetRefinementSettings sheetRefinementSettings)
        {
            _settings = sheetRefinementSettings;

            var itemIdsToFilter = _isInFilterDictionary.Keys.ToList();
            _isInFilterDictionary = itemIdsToFilter.Select(itemId => new { ItemId = itemId, IsInFilter = true }).ToDictionary(d => d.ItemId, d => d.IsInFilter);
        }

        public bool IsFilterValid()
        {
            // True when at least one item passes; an empty item list gives false.
            return _isInFilterDictionary.Any(kvp => kvp.Value);
        }

        public bool IsItemInFilter(Item item)
        {
            var itemId = item.ItemId;
            // With Both refinement a subitem is judged by its parent's entry, e.g. subitem S of
            // parent P returns the result stored for P.
            if (_settings.ItemRefinement == ItemRefinement.Both && item.IsSubitem)
            {
                itemId = item.ParentItemId;
            }

            if (_isInFilterDictionary.TryGetValue(itemId, out var isInFilter))
            {
                return isInFilter;
            }
            // Ids missing from the table count as not in the filter.
            return false;
        }

        private bool DetermineIsItemInFilter(SortValueUtils sortValueUtils, string itemId)
        {
            if (FilterOptions == null 
                || FilterOptions.FilterOperator == RefineFilterOperator.None)
                return true;

            var propertyValue = sortValueUtils.GetSortValueForItemFiltering(itemId);

            switch (FilterOptions.FilterOperator)
            {
                case RefineFilterOperator.HasValue:
                    // A missing record, a record of another type or a null payload all yield null
                    // from SortValueUtils, so each counts as having no value.
                    return propertyValue != null;
                case RefineFilterOperator.NoValue:
                    return propertyValue == null;
                default:
                    // Any other operator throws, which aborts construction.
                    throw new ApplicationException();
            }
        }

        public void Dispose()
        {
            // Drops the table; a later IsFilterValid or IsItemInFilter throws a
            // NullReferenceException.
            _isInFilterDictionary = null;
        }
    }
}
