using System;
using System.Linq;
using AndroidHost;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// Adding, editing and deleting items and subitems, and taking and managing property photos, on the
    /// observation screen of anna's sheet "Field B, final count" of trial "Wheat 2024".
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class ItemsAndPhotosTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private Screen Screen => _app.Screen;

        /// <summary>Signs in, synchronises and opens the sheet: its items are loaded in the background.</summary>
        private void OpenSheet()
        {
            _app.OpenWheatSheets();
            Screen.Click("Field B, final count");
            Screen.WaitFor(() => Rows("rvItems").Contains("Plot 104 | P104") && _app.DialogMessage == null);
        }

        /// <summary>Back to the sheets and Synchronize; with local changes the app first asks which sheets
        /// (all are ticked), and the second Synchronize is the one of that selection bar.</summary>
        private void SynchroniseFromSheets()
        {
            _app.Device.Back();
            Screen.Menu("Synchronize");
            Screen.Menu("Synchronize");
            Screen.WaitFor(() => !Screen.Render().Contains("to sync"));
        }

        /// <summary>The texts of each row of a list built by a RecyclerView.</summary>
        private string[] Rows(string idName)
        {
            var list = Screen.Find<AndroidX.RecyclerView.Widget.RecyclerView>(idName);
            return _app.Device.Main.Invoke(() => list == null ? new string[0] : list.ViewHolders
                .Select(h => string.Join(" | ", Screen.All(h.ItemView).OfType<Android.Widget.TextView>()
                    .Where(t => t.Visibility == Android.Views.ViewStates.Visible && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text)))
                .ToArray());
        }

        [Fact]
        public void AddedItemsAndSubitemsShowInTheSheetAndReachTheServerOnSynchronize()
        {
            OpenSheet();

            Screen.Menu("Add item");
            Screen.Type("etxtItemDisplayName", "Plot 105");
            Screen.Type("etxtItemBarcode", "P105");
            Screen.Menu("Save");
            Assert.Contains("Plot 105 * | P105", Rows("rvItems"));

            Screen.Menu("Edit item");
            Screen.Type("etxtItemDescription", "Border row");
            Screen.Menu("Save");
            Assert.Contains("Plot 105 * | Border row | P105", Rows("rvItems"));

            Screen.Menu("Add subitem");
            Assert.Equal("001", Screen.Text("etxtSubitemDisplayName"));
            Screen.Menu("Save");
            Assert.Contains("Plot 105.001 *", Rows("rvItems"));

            Screen.Menu("Add item");
            Screen.Type("etxtItemDisplayName", "Plot 106");
            Screen.Menu("Save");
            Screen.Menu("Delete item");
            Assert.Equal("Are you sure you want to delete 'Plot 106' and all of its associated property values and photos?", _app.DialogMessage);
            Screen.Button("Yes");
            Assert.DoesNotContain(Rows("rvItems"), r => r.StartsWith("Plot 106"));

            SynchroniseFromSheets();

            var items = _app.ServerState.Items;
            var plot105 = Assert.Single(items, i => i.DisplayName == "Plot 105");
            Assert.Equal(("Border row", "P105"), (plot105.Description, plot105.Barcode));
            Assert.Contains(_app.ServerState.Trials.Single(t => t.TrialId == "trl-wheat").TrialItems, ti => ti.ItemId == plot105.ItemId);
            Assert.Equal(plot105.ItemId, Assert.Single(items, i => i.DisplayName == "Plot 105.001").ParentItemId);
            Assert.DoesNotContain(items, i => i.DisplayName == "Plot 106");

            Screen.Click("Field B, final count");
            Screen.WaitFor(() => Rows("rvItems").Contains("Plot 105 | Border row | P105") && Rows("rvItems").Contains("Plot 105.001"));
        }

        [Fact]
        public void APhotoTakenForAPropertyShowsAsThumbnailCanBeDeletedFullscreenAndReachesTheServerOnSynchronize()
        {
            OpenSheet();

            // The property's title opens its photo area.
            Screen.Click("Plant height (cm)");
            // The picture is stored in the background; then the day's heading and the photo show.
            Screen.Click("btnTakePicture");
            Screen.WaitFor(() => Rows("rvThumbnails").Length == 2);

            Screen.Row("rvThumbnails", 1);
            Assert.Equal("FullscreenPhotoActivity", _app.Device.Top.GetType().Name);
            Screen.Menu("Delete");
            Assert.Equal("ObservationActivity", _app.Device.Top.GetType().Name);
            Assert.Empty(Rows("rvThumbnails"));

            Screen.Click("btnTakePicture");
            Screen.WaitFor(() => Rows("rvThumbnails").Length == 2);
            SynchroniseFromSheets();

            var photo = Assert.Single(_app.ServerState.Items.Single(i => i.ItemId == "itm-101").PropertyPhotos);
            Assert.Equal(("prp-height", "pvg-anna-b"), (photo.PropertyId, photo.PropertyValueGroupId));
            Assert.NotEmpty(_app.ServerState.PhotoFiles[photo.PhotoId]);
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
