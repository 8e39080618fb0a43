/*
 * Checks the loader's sort and filter rules on a synchronised download. Load gives download item 2
 * the value 3 on P-INT, starts the app, synchronises and prepares the loader for the sheet. Refine
 * reruns UpdateRefinedSheetItems and returns the refined display names. Between Refine calls, the
 * tests change the loader's sort and filter options and compare the resulting order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Core
{
    using Dto = NORVEVIA.ObservationApiV3.DataTransferObjects;

    /// <summary>
    /// The sort and filter rules ItemRefineUtil applies when the sheet item loader refines the
    /// downloaded sheet (Plot 1 = 7 with subitem Plot 1.1, Plot 2 = 3 on P-INT; only Plot 1 has
    /// P-STR).
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public class ItemRefineUtilTests : IDisposable
    {
        private readonly App _app = new App();
        private ObservationSheetItemsLoader _loader;

        public void Dispose() => _app.Dispose();

        private void Load()
        {
            var download = Download.Create();
            // The value 3 on P-INT for download item 2 sorts it ahead of the 7 of Plot 1 in
            // ascending order.
            download.Items[2].Values = new List<Dto.ItemPropertyValue>
            {
                new Dto.ItemPropertyValue { ItemPropertyValueId = "v-int2", PropertyId = "P-INT", PropertyValueGroupId = Download.Group, UserId = Download.User, ObservationDateTime = Download.ObservedAt, Value = new Dto.IntegerValue { Integer = 3 } },
            };
            _app.Start();
            _app.Synchronize(download);
            _loader = new ObservationSheetItemsLoader(_app.Context.ContextId);
            // The loader is prepared for the user and the sheet before that sheet's items are
            // loaded into it.
            _loader.InitializeForSheetId(Download.User, Download.Sheet);
            _loader.InitializeItemsForSheet(Download.Sheet);
        }

        private string[] Refine()
        {
            _loader.UpdateRefinedSheetItems(out _);
            return _loader.RefinedListViewSheetItems.Select(x => x.Item.DisplayName).ToArray();
        }

        [Fact]
        public void SortsByPropertyValueButSubitemSortOrderComesFirst()
        {
            Load();
            _loader.ItemSortOptions.SortPropertyId = "P-INT";
            _loader.ItemSortOptions.SortOrder = SortOrder.Asc;
            // Ascending on P-INT puts 3 before 7, and the subitem Plot 1.1 follows its parent.
            Assert.Equal(new[] { "Plot 2", "Plot 1", "Plot 1.1" }, Refine());

            _loader.ItemSortOptions.SubitemSortOrder = SubitemSortOrder.SortSubitems;
            // With SortSubitems, the subitem order comes first, so Plot 1 and its subitem lead
            // whatever the values.
            Assert.Equal(new[] { "Plot 1", "Plot 1.1", "Plot 2" }, Refine());

            _loader.ItemSortOptions.SortPropertyId = null;
            _loader.ItemSortOptions.SortOrder = SortOrder.None;
            _loader.ItemSortOptions.SubitemSortOrder = SubitemSortOrder.NoSubitems;
            // With no sort property and NoSubitems, the order here is the same as the ascending
            // sort.
            Assert.Equal(new[] { "Plot 2", "Plot 1", "Plot 1.1" }, Refine());
        }

        [Fact]
        public void FilterKeepsParentsByTheirValueAndSubitemsFollowTheirParent()
        {
            Load();
            _loader.RefinementFilterOptions = new RefinementFilterOptions { FilterOperator = RefineFilterOperator.Contains, FilterPropertyId = "P-STR" };
            // Contains on P-STR keeps Plot 1, which has a P-STR value, and its subitem follows it.
            Assert.Equal(new[] { "Plot 1", "Plot 1.1" }, Refine());

            _loader.RefinementFilterOptions.FilterOperator = RefineFilterOperator.NoValue;
            // NoValue keeps Plot 2, the only parent without P-STR; Plot 1.1 is dropped along with
            // its parent.
            Assert.Equal(new[] { "Plot 2" }, Refine());
        }
    }
}
