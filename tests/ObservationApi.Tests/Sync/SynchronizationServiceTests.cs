/*
 * Tests Core's synchronization service end to end against a fresh in-process server. Each test
 * builds its own SyncClient, signs in the seeded user anna and usually downloads first. It then
 * changes data through the same loaders and factories the app uses, synchronizes, and checks both
 * the server's in-memory lists and the local SQLite database. Sheets reach an upload only after
 * MarkForSync sets their state. The xunit collection attribute keeps these tests from running in
 * parallel with other tests in DefaultContextCollection, because every client registers the same
 * default context id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Sheets;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Sync
{
    /// <summary>
    /// Core's SynchronizationService against the stand-in Observation API server: sign-in,
    /// download, upload and marking sheets as final, as the app runs them.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public class SynchronizationServiceTests
    {
        /// <summary>
        /// Seeded user id; the matching sign-in is "anna" with "anna-pass".
        /// </summary>
        private const string Anna = "u-anna";

        [Fact]
        public async Task SignInWithTheSeededUserStoresTheUser()
        {
            using var client = new SyncClient();

            var user = await client.SignIn("anna", "anna-pass");

            Assert.Equal(Anna, user.UserId);
            using var db = client.Db();
            // Sign-in alone must store the user locally, readable by id.
            Assert.Equal("anna", db.GetUser(Anna).Username);
        }

        [Fact]
        public async Task SignInWithAWrongPasswordIsRefusedOnline()
        {
            using var client = new SyncClient();

            var result = await client.Service.Signin("anna", "not-her-password");

            Assert.Null(result.User);
            Assert.True(result.FailedOnline);
            // The server refused the password, so no user is returned and the failure is marked
            // online, with this exact message.
            Assert.Equal("Invalid username/password", result.ErrorMessage);
        }

        [Fact]
        public async Task DownloadFillsAFreshDatabaseWithEveryEntity()
        {
            using var client = new SyncClient();
            await client.SignIn("anna", "anna-pass");

            // Download only: no upload runs and no result is returned.
            await client.Synchronize(Anna, upload: false);

            // What the server hands this user, used as the expected side of each comparison.
            var expected = client.Server.Download(client.ServerUser(Anna));
            using var db = client.Db();
            // Fails if the seed list is empty, so an empty-to-empty comparison cannot pass. Both
            // sides are sorted, so order is ignored but duplicates count: {b, a} matches {a, b},
            // while {a, a} does not match {a}.
            void Same(IEnumerable<string> want, IEnumerable<string> have, string what)
            {
                Assert.True(want.Any(), "the seed has no " + what);
                Assert.Equal(want.OrderBy(x => x), have.OrderBy(x => x));
            }
            Same(expected.PropertyTypes.Select(x => x.PropertyTypeId), db.GetItems<PropertyType>().Select(x => x.PropertyTypeId), "property types");
            Same(expected.Properties.Select(x => x.PropertyId), db.GetItems<Property>().Select(x => x.PropertyId), "properties");
            // Property set properties are compared as "setId/propertyId" pairs, built the same way
            // on both sides.
            Same(expected.PropertySets.SelectMany(s => s.PropertySetProperties.Select(p => s.PropertySetId + "/" + p.PropertyId)),
                db.GetItems<PropertySetProperty>().Select(x => x.PropertySetId + "/" + x.PropertyId), "property set properties");
            Same(expected.Codetables.SelectMany(t => t.Values.Select(v => v.CodeTableValueId)), db.GetItems<CodeTableValue>().Select(x => x.CodeTableValueId), "code table values");
            // One fixed group id is removed from the local side before comparing.
            Same(expected.PropertyValueGroups.Select(x => x.PropertyValueGroupId),
                db.GetItems<PropertyValueGroup>().Select(x => x.PropertyValueGroupId).Where(id => id != "d7b5e0f6-c858-414b-bf24-cb24029f45b1"), "property value groups");
            Same(expected.LocationOwners.Select(x => x.LocationOwnerId), db.GetItems<LocationOwner>().Select(x => x.LocationOwnerId), "location owners");
            Same(expected.Locations.Select(x => x.LocationId), db.GetItems<Location>().Select(x => x.LocationId), "locations");
            Same(expected.Locations.SelectMany(l => l.Values.Select(v => v.LocationPropertyValueId)), db.GetItems<LocationPropertyValue>().Select(x => x.LocationPropertyValueId), "location values");
            Same(expected.ContextInformationHeaders.Select(x => x.HeaderId), db.GetItems<Header>().Select(x => x.HeaderId), "context headers");
            Same(expected.ContextInformations.SelectMany(c => c.Items.SelectMany(i => i.Values.Select(v => v.Id))), db.GetItems<ContextInformationValue>().Select(x => x.Id), "context values");
            // Only local trial items with IsSubitem false are compared with the server's trial
            // items.
            Same(expected.Trials.SelectMany(t => t.TrialItems.Select(i => t.TrialId + "/" + i.ItemId)), db.GetItems<TrialItem>().Where(x => !x.IsSubitem).Select(x => x.TrialId + "/" + x.ItemId), "trial items");
            Same(expected.Sheets.Select(x => x.SheetId), db.GetItems<Sheet>().Select(x => x.SheetId), "sheets");
            Same(expected.Items.Select(x => x.ItemId), db.GetItems<Item>().Select(x => x.ItemId), "items");
            Same(expected.Items.SelectMany(i => i.Values.Select(v => v.ItemPropertyValueId)), db.GetItems<ItemPropertyValue>().Select(x => x.ItemPropertyValueId), "item values");
            // the typed values came through their $type
            Assert.Equal(59.9101, db.GetItemPropertyValue("ipv-102-position").Latitude);
            // Each typed value must land in its own field: a position in Latitude, a code in
            // CodeTableValueId, an integer in Integer.
            Assert.Equal("ctv-green", db.GetItemPropertyValue("ipv-101-colour").CodeTableValueId);
            Assert.Equal(72, db.GetItemPropertyValue("ipv-101-height").Integer);
        }

        [Fact]
        public async Task UploadSendsAChangedValueANewItemAndANewLocation()
        {
            using var client = new SyncClient();
            await client.SignIn("anna", "anna-pass");
            await client.Synchronize(Anna, upload: false);

            // on sheet "Field A, June": change a value and add an item
            MarkForSync(client, "sht-anna-a", SheetSynchronisationState.Synchronize);
            var loader = new ObservationSheetItemsLoader(ObservationApiContextManager.DefaultContextId);
            // The loader must be set up in this order: sheet, its items, the selected item, then
            // its values, before TryGetPropertyValue can find "prp-height".
            loader.InitializeForSheetId(Anna, "sht-anna-a");
            loader.InitializeItemsForSheet("sht-anna-a");
            loader.SetSelectedListViewSheetItem("itm-101");
            loader.LoadItemPropertyValuesForCurrentItem(Anna);
            Assert.True(loader.TryGetPropertyValue("itm-101", "prp-height", out var height));
            height.UpdateCurrentValue(new ValueContainer { Integer = 88 });
            // Writes the changed value to the local database so the upload can see it.
            loader.PersistPropertyValues("itm-101");
            // The local id is kept to check later that the server issued a different one.
            var newItemId = loader.CreateItem("trl-wheat", "Plot 105", null, "P105").ItemId;

            // a new location with a new sheet on it
            var location = new LocationFactory(ObservationApiContextManager.DefaultContextId).CreateMutableLocation();
            location.TrialId = "trl-wheat";
            location.LocationOwnerId = "loo-north";
            location.DisplayName = "Field D";
            // The factory's error text is the assert message if saving fails.
            Assert.True(new LocationFactory(ObservationApiContextManager.DefaultContextId).SaveMutableLocation(location, Anna, out var locationError), locationError);
            var sheetFactory = new SheetFactory(ObservationApiContextManager.DefaultContextId);
            var sheet = sheetFactory.CreateMutableSheet(null);
            sheet.TrialId = "trl-wheat";
            sheet.LocationId = location.LocationId;
            sheet.DisplayName = "Field D, first visit";
            Assert.True(sheetFactory.SaveMutableSheet(sheet, Anna, out var sheetError).Success, sheetError);
            // A new sheet also needs this state to be uploaded.
            MarkForSync(client, sheet.SheetId, SheetSynchronisationState.Synchronize);

            var result = await client.Synchronize(Anna);

            Assert.Null(result.ShowToUserErrorMessage);
            var serverItem = Assert.Single(client.Server.Items, i => i.DisplayName == "Plot 105");
            var serverLocation = Assert.Single(client.Server.Locations, l => l.DisplayName == "Field D");
            var serverValue = client.Server.Items.Single(i => i.ItemId == "itm-101").Values.Single(v => v.ItemPropertyValueId == "ipv-101-height");
            Assert.Equal(88, Assert.IsType<NORVEVIA.ObservationApiV3.DataTransferObjects.IntegerValue>(serverValue.Value).Integer);
            // The server assigns its own ids to new items and locations.
            Assert.NotEqual(newItemId, serverItem.ItemId);
            Assert.NotEqual(location.LocationId, serverLocation.LocationId);
            // The uploaded sheet must point at the server's id for the new location, not the local
            // one.
            Assert.Contains(client.Server.Sheets, s => s.LocationId == serverLocation.LocationId && s.UserId == Anna);

            using var db = client.Db();
            // Locally, the new rows now carry the server's ids and are no longer marked new.
            Assert.False(Assert.Single(db.GetItems<Item>(), i => i.DisplayName == "Plot 105" && i.ItemId == serverItem.ItemId).IsNew);
            Assert.False(Assert.Single(db.GetItems<Location>(), l => l.DisplayName == "Field D" && l.LocationId == serverLocation.LocationId).IsNew);
            Assert.False(Assert.Single(db.GetItems<Sheet>(), s => s.LocationId == serverLocation.LocationId).IsNew);
            var localValue = db.GetItemPropertyValue("ipv-101-height");
            Assert.Equal(88, localValue.Integer);
            // After upload the value has no pending flags, and its ETag matches the server's.
            Assert.False(localValue.IsNew || localValue.IsChanged || localValue.IsDeleted);
            Assert.Equal(serverValue.ETag, localValue.ETag);
        }

        [Fact]
        public async Task AValueForAnItemTheServerNoLongerKnowsIsReportedToTheUser()
        {
            using var client = new SyncClient();
            await client.SignIn("anna", "anna-pass");
            await client.Synchronize(Anna, upload: false);
            MarkForSync(client, "sht-anna-a", SheetSynchronisationState.Synchronize);
            var loader = new ObservationSheetItemsLoader(ObservationApiContextManager.DefaultContextId);
            loader.InitializeForSheetId(Anna, "sht-anna-a");
            loader.InitializeItemsForSheet("sht-anna-a");
            loader.SetSelectedListViewSheetItem("itm-103");
            loader.LoadItemPropertyValuesForCurrentItem(Anna);
            Assert.True(loader.TryGetPropertyValue("itm-103", "prp-height", out var height));
            height.UpdateCurrentValue(new ValueContainer { Integer = 95 });
            loader.PersistPropertyValues("itm-103");
            // meanwhile the item was removed from the trial on the server
            client.Server.Items.RemoveAll(i => i.ItemId == "itm-103");

            var result = await client.Synchronize(Anna);

            // The server's refusal reaches the user message, and the value 95 is not stored
            // anywhere on the server.
            Assert.Contains("Unknown item 'itm-103'", result.ShowToUserErrorMessage);
            Assert.DoesNotContain(client.Server.Items.SelectMany(i => i.Values), v => v.PropertyId == "prp-height" && v.Value is NORVEVIA.ObservationApiV3.DataTransferObjects.IntegerValue iv && iv.Integer == 95);
        }

        [Fact]
        public async Task AFinalSheetIsDeletedOnTheServerAndLocally()
        {
            using var client = new SyncClient();
            await client.SignIn("anna", "anna-pass");
            await client.Synchronize(Anna, upload: false);
            // Final rather than Synchronize, so the sheet leaves the active lists.
            MarkForSync(client, "sht-anna-b", SheetSynchronisationState.Final);

            await client.Synchronize(Anna);

            // The sheet leaves the server's sheets and enters FinalSheets; locally only it is
            // removed, and sht-anna-a stays.
            Assert.DoesNotContain(client.Server.Sheets, s => s.SheetId == "sht-anna-b");
            Assert.Contains(client.Server.FinalSheets, s => s.SheetId == "sht-anna-b");
            using var db = client.Db();
            Assert.DoesNotContain(db.GetItems<Sheet>(), s => s.SheetId == "sht-anna-b");
            Assert.Contains(db.GetItems<Sheet>(), s => s.SheetId == "sht-anna-a");
        }

        /// <summary>What the sheet list's "sync" action mode does (SheetOverviewPresenter).</summary>
        private static void MarkForSync(SyncClient client, string sheetId, SheetSynchronisationState state)
        {
            using var db = client.Db();
            // Exactly one row must change; an unknown sheet id updates 0 rows and fails the test.
            Assert.Equal(1, db.UpdateSheetSynchronisationState(sheetId, state));
        }
    }
}
