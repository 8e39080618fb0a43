/*
 * Exercises DbContext against a real SQLite database filled by the synchronization code from the
 * canned download in Download. xUnit builds a new instance for each test, so each test gets its
 * own App, folder and started database, and Dispose removes them. Tests first synchronize. They
 * then either read through the queries the screens use, or change rows locally, run the id-mapping
 * and delete paths, and synchronize again to see what the next download keeps, replaces or
 * removes. The collection attribute keeps them from running alongside other tests that register
 * the default context.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Xunit;

namespace ObservationApi.Tests.Database
{
    /// <summary>
    /// The schema script (Scripts/ddl-script.sql) under the download, the screens' queries, and
    /// the upload and delete paths of DbContext.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Short aliases for the download's user, trial and sheet ids, used throughout the
        /// assertions.
        /// </summary>
        private const string U = Download.User, T = Download.Trial, S = Download.Sheet;
        private readonly App _app = new App();

        public DatabaseTests()
        {
            // Starting in the constructor creates the database before any test synchronizes.
            _app.Start();
        }

        public void Dispose() => _app.Dispose();

        [Fact]
        public void FreshDatabaseTakesADownloadAsTheSheetOverviewAndObservationScreensReadIt()
        {
            _app.Synchronize(Download.Create());

            using (var db = _app.Db())
            {
                var sheet = Assert.Single(db.GetSheetsForUser(U, T));
                Assert.Equal(("R1", "Field A", "Farm Y"), (sheet.DisplayName, Assert.Single(db.GetLocationsForUser(U)).DisplayName, Assert.Single(db.GetLocationOwners("O1")).DisplayName));
                var trial = Assert.Single(db.GetTrialViewModelsForUser(U));
                Assert.Equal(("Beans", new DateTime(2030, 1, 1)), (trial.DisplayName, trial.ExpirationDateTime));
                Assert.False(db.IsSheetWithLocalChanges(S));
                Assert.False(db.IsLocationWithLocalChanges(Download.Location, U));

                // Properties come back in the item set's sequence order, so index 0 is P-INT and
                // index 7 is P-SVP, the last item property. P-SUB belongs to the subitem set and
                // comes after them.
                var properties = db.GetPropertiesForSheet(S).ToArray();
                Assert.Equal(new[] { "P-INT", "P-STR", "P-DEC", "P-BLN", "P-DTM", "P-GPS", "P-CTV", "P-SVP", "P-SUB" }, properties.Select(p => p.PropertyId));
                Assert.True(properties[7].IsLastItemProperty);
                Assert.Equal(10, ((IntegerConstraints)properties[0].Constraints).MaxValue);
                Assert.Equal("CT", ((CodeTableValueConstraints)properties[6].Constraints).CodeTableId);

                // Subitems are listed right after their parent, so Plot 1.1 sits between Plot 1
                // and Plot 2. Only Plot 1.1 is marked as a subitem.
                Assert.Equal(new[] { "Plot 1", "Plot 1.1", "Plot 2" }, db.GetItemsForSheet(S).Select(i => i.DisplayName));
                Assert.Equal(new[] { false, true, false }, db.GetSheetItemsForSheet(S).Select(si => si.IsSubitem));
                var v = db.GetInitialItemPropertyValues(S, Download.Plot1).ToDictionary(x => x.PropertyId);
                // The downloaded single-value string had no group, so it is stored under the
                // single-value container id. The GPS value is split into latitude and longitude.
                Assert.Equal(
                    new object[] { 7, "tall", 12.5m, true, Download.ObservedAt, 52.1, 4.3, "green", "sandy", DbContext.SingleValuePropertyContainerId },
                    new object[] { v["P-INT"].Integer, v["P-STR"].String, v["P-DEC"].Decimal, v["P-BLN"].Boolean, v["P-DTM"].Datetime, v["P-GPS"].Latitude, v["P-GPS"].Longitude, v["P-CTV"].CodeTableValueId, v["P-SVP"].String, v["P-SVP"].PropertyValueGroupId });
                Assert.Equal(3, Assert.Single(db.GetInitialItemPropertyValues(S, Download.Plot1Sub)).Integer);
                Assert.Equal("Row", Assert.Single(db.GetItemExtraInfo(Download.Plot1).Values).Key);
            }
        }

        [Fact]
        public void NextDownloadUpdatesRowsKeepsUnsyncedValuesAndDropsValuesTheServerNoLongerSends()
        {
            _app.Synchronize(Download.Create());
            using (var db = _app.Db())
            {
                // Adds a local value for Plot 2 that has not been uploaded, and flags it as a
                // local change on the sheet.
                db.InsertItemPropertyValue(new ItemPropertyValue { ItemPropertyValueId = "new", ItemId = Download.Plot2, PropertyId = "P-SVP", PropertyValueGroupId = DbContext.SingleValuePropertyContainerId, UserId = U, ObservationDateTime = DateTime.UtcNow, String = "loamy" });
                db.UpdateHasLocalChangesFlags(S, Download.Plot2);
            }

            var next = Download.Create();
            next.Trials[0].DisplayName = "Beans 2";
            // Items[0] is Plot 1. Dropping its P-STR value from the next download checks that
            // removals on the server reach the local table.
            next.Items[0].Values = next.Items[0].Values.Where(x => x.PropertyId != "P-STR").ToList();
            _app.Synchronize(next);

            using (var db = _app.Db())
            {
                Assert.Equal("Beans 2", Assert.Single(db.GetTrialsForUser(U)).DisplayName);
                Assert.DoesNotContain(db.GetInitialItemPropertyValues(S, Download.Plot1), x => x.PropertyId == "P-STR");
                Assert.Equal("loamy", Assert.Single(db.GetInitialItemPropertyValues(S, Download.Plot2)).String);
                // Sheet items are Plot 1, Plot 1.1 and Plot 2 in that order. Only the third, which
                // holds the unsynced "loamy" value, keeps the local-change flag.
                Assert.Equal(new[] { false, false, true }, db.GetSheetItemsForSheet(S).Select(si => si.HasLocalChanges));
                Assert.True(db.IsSheetWithLocalChanges(S));
            }
        }

        [Fact]
        public void ServerIdsOfAnUploadedSheetAndItemReplaceTheirLocalIdsEverywhere()
        {
            _app.Synchronize(Download.Create());
            using (var db = _app.Db())
            {
                // Every row here is created locally with a temporary id and IsNew set, the way new
                // data exists before its first upload.
                db.InsertLocationOwner(new LocationOwner { LocationOwnerId = "tmp-O", DisplayName = "Farm Z", IsNew = true }, T);
                db.InsertLocation(new Location { LocationId = "tmp-L", LocationOwnerId = "tmp-O", DisplayName = "Field B", IsNew = true }, T);
                db.InsertPropertyValueGroup(new PropertyValueGroup { PropertyValueGroupId = "tmp-G", TrialId = T, LocationId = "tmp-L", UserId = U, StartDateTime = DateTime.UtcNow, IsNew = true });
                db.InsertSheet(new Sheet { SheetId = "tmp-S", TrialId = T, UserId = U, LocationId = "tmp-L", PropertyValueGroupId = "tmp-G", IsNew = true });
                db.InsertItem(new Item { ItemId = "tmp-I", DisplayName = "Plot 3", IsNew = true });
                // A sequence of int.MaxValue sorts the new item after Plot 1 and Plot 2 in the
                // sheet's item list.
                db.InsertTrialItem(new TrialItem { TrialId = T, ItemId = "tmp-I", Sequence = int.MaxValue });
                db.InsertSubitem(new Item { ItemId = "tmp-I-1", DisplayName = "Plot 3.1", ParentItemId = "tmp-I", IsNew = true });
                db.InsertItemPropertyValue(new ItemPropertyValue { ItemPropertyValueId = "tmp-V", ItemId = "tmp-I", PropertyId = "P-INT", PropertyValueGroupId = "tmp-G", UserId = U, Integer = 5 });
                db.Insert(new ItemError { ItemErrorId = "tmp-E", ItemId = "tmp-I", Message = "rejected before" });

                // The id mappings of an upload, in SynchronizationService.Synchronize's order.
                db.UpdateLocationOwnerFromIdMapping("tmp-O", "O2");
                db.UpdateLocationFromIdMapping("tmp-L", "L2");
                db.UpdatePropertyValueGroupFromIdMapping("tmp-G", "G2");
                db.UpdateSheetFromIdMapping("tmp-S", "S2");
                db.UpdateItemFromIdMapping("tmp-I", "I3");
                // The count of 1 shows that the item error followed the item to its server id I3
                // and was cleared there.
                Assert.Equal(1, db.ClearItemErrors("I3"));
                db.UpdateSubitemFromIdMapping("tmp-I-1", "I3-1");

                var sheet = Assert.Single(db.GetSheetsForUser(U, T), s => s.SheetId == "S2");
                Assert.Equal(("L2", "G2"), (sheet.LocationId, sheet.PropertyValueGroupId));
                Assert.Equal("O2", db.GetLocationsForTrial(T).Single(l => l.LocationId == "L2").LocationOwnerId);
                Assert.Contains(db.GetLocationOwnersForTrial(T), o => o.LocationOwnerId == "O2");
                // I3 follows I2 because of its maximum sequence, and its subitem I3-1 follows I3.
                Assert.Equal(new[] { "I1", "I1-1", "I2", "I3", "I3-1" }, db.GetSheetItemsForSheet("S2").Select(si => si.ItemId));
                Assert.Equal(5, Assert.Single(db.GetInitialItemPropertyValues("S2", "I3")).Integer);
            }
        }

        [Fact]
        public void AGroupMappedToOneAlreadyHereKeepsOneOfTwoValuesObservedAtTheSameTime()
        {
            _app.Synchronize(Download.Create());
            using (var db = _app.Db())
            {
                // Creates a new group starting a day after the downloaded group. It holds a value
                // for the same item, property and observation time as the downloaded value 7.
                db.InsertPropertyValueGroup(new PropertyValueGroup { PropertyValueGroupId = "tmp-G", TrialId = T, LocationId = Download.Location, UserId = U, StartDateTime = Download.ObservedAt.AddDays(1), IsNew = true });
                db.InsertItemPropertyValue(new ItemPropertyValue { ItemPropertyValueId = "tmp-V", ItemId = Download.Plot1, PropertyId = "P-INT", PropertyValueGroupId = "tmp-G", UserId = U, ObservationDateTime = Download.ObservedAt, Integer = 8, IsNew = false });

                // Mapping the temporary group onto G1, which already exists, leaves two values for
                // the same item, property and time under one group.
                db.UpdatePropertyValueGroupFromIdMapping("tmp-G", Download.Group);

                // Only one value is left, and it is the downloaded 7 rather than the local 8. The
                // temporary group row is gone as well.
                Assert.Equal(7, Assert.Single(db.GetItems<ItemPropertyValue>(v => v.ItemId == Download.Plot1 && v.PropertyId == "P-INT")).Integer);
                Assert.Empty(db.GetItems<PropertyValueGroup>(g => g.PropertyValueGroupId == "tmp-G"));
            }
        }

        [Fact]
        public void DeletedItemsAndTrialsTakeTheirDependentRowsAlong()
        {
            _app.Synchronize(Download.Create());
            using (var db = _app.Db())
            {
                db.InsertItem(new Item { ItemId = "tmp-I", DisplayName = "Plot 3", IsNew = true });
                db.InsertTrialItem(new TrialItem { TrialId = T, ItemId = "tmp-I", Sequence = int.MaxValue });
                db.Insert(new ItemError { ItemErrorId = "tmp-E", ItemId = "tmp-I", Message = "rejected" });
                // Deleting the item also removes its error row, which leaves the error table
                // empty.
                db.DeleteItem("tmp-I");
                Assert.Empty(db.GetItems<ItemError>());

                db.DeleteSheets(new[] { S });
            }

            // The sheet was deleted locally and the server now sends nothing. The sync then
            // removes the trial, its locations and the property set links.
            _app.Synchronize(Download.Nothing());

            using (var db = _app.Db())
            {
                Assert.Empty(db.GetTrialsForUser(U));
                Assert.Empty(db.GetItems<Location>());
                Assert.Empty(db.GetItems<PropertySetProperty>());
            }
        }
    }
}
