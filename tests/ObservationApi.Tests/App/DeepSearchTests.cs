using System;
using System.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The deep search of the sheets screen finds an item of any trial of the seeded user (Plot 103 is
    /// in "Wheat 2024" and "Barley 2024"), lists the sheets holding it and opens one on it.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class DeepSearchTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own server and data folder.
        /// </summary>
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        /// <summary>
        /// Signed in and synchronised, the trial "Wheat 2024" opened, and the deep search switch turned on in Settings.
        /// </summary>
        private void SwitchDeepSearchOnAndOpenWheatSheets()
        {
            _app.OpenWheatSheets();
            _app.OpenSettings();
            // The click toggles the switch, so it ends up on only if it started off; Back then
            // leaves Settings.
            Screen.Click("configuration_show_deep_search_button");
            _app.Device.Back();
        }

        /// <summary>The rows of a list as shown: the texts of each row, joined by " | ".</summary>
        private string[] Rows(string listIdName)
        {
            var list = Screen.Find<RecyclerView>(listIdName);
            // View holders are read on the main thread. Empty texts are skipped, so a row with a
            // name and a barcode reads as "Plot 103 | P103".
            return _app.Device.Main.Invoke(() => list.ViewHolders
                .Select(h => string.Join(" | ", AndroidHost.Screen.All(h.ItemView).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))))
                .ToArray());
        }

        private void WaitForItemTitle(string title)
        {
            // Find is checked first, so Text is never read before the title view exists.
            Screen.WaitFor(() => Screen.Find("txtItemTitle") != null && Screen.Text("txtItemTitle") == title);
        }

        [Fact]
        public void AnItemFoundByPartOfItsNameOrItsScannedBarcodeListsItsSheetsInBothTrialsAndOpensOneOnIt()
        {
            SwitchDeepSearchOnAndOpenWheatSheets();
            Screen.Click("btnDeepSearch");

            // "t 103" is only part of "Plot 103", so a match on part of the name is enough.
            Screen.Type("etxtSearch", "t 103");
            Assert.Equal(new[] { "Plot 103 | P103" }, Rows("rvItems"));
            Screen.Row("rvItems", 0);
            // A search with no match empties the item list and also the sheet list that the
            // selected row had filled.
            Screen.Type("etxtSearch", "zzz");
            Assert.Empty(Rows("rvItems"));
            Assert.Empty(Rows("rvSheets"));

            // The code is queued before the menu opens the scanner, which takes the next queued
            // code.
            _app.Device.Scan("P103");
            Screen.Menu("Scan barcode");
            Screen.WaitFor(() => Screen.Text("etxtSearch") == "P103");
            Assert.Equal(new[] { "Plot 103 | P103" }, Rows("rvItems"));

            Screen.Row("rvItems", 0);
            // The sheets holding Plot 103 come from both trials.
            Assert.Equal(new[] { "Field A, June | Heights and colour", "Field B, final count", "Greenhouse" }, Rows("rvSheets"));
            Screen.Click("Greenhouse");
            WaitForItemTitle("Plot 103 (P103)");
            Assert.Equal("Greenhouse", Screen.Text("toolbar"));
        }

        [Fact]
        public void AnItemOutsideTheSheetsFilterIsAddedToItAfterAskingAndTheSheetOpensOnIt()
        {
            SwitchDeepSearchOnAndOpenWheatSheets();
            Screen.Click("Field B, final count");
            WaitForItemTitle("Plot 101 (P101)");
            Screen.Click("btnFilter");
            // Picking the first row narrows the sheet's filter to Plot 101, which leaves Plot 103
            // outside it.
            Screen.Row("rvItems", 0);
            Screen.Menu("Done");
            _app.Device.Back();

            Screen.Click("btnDeepSearch");
            Screen.Type("etxtSearch", "Plot 103");
            Screen.Row("rvItems", 0);
            Screen.Click("Field B, final count");
            Assert.Equal("This is an item that is currently not in your filter and cannot be opened from here", _app.DialogMessage);
            Screen.Button("Add to filter and continue");

            WaitForItemTitle("Plot 103 (P103)");
            // Plot 103 is listed after Plot 101 and its plants once it has been added to the
            // filter.
            Assert.Equal(new[] { "Plot 101 | Variety Bjarne | P101", "Plant 1", "Plant 2", "Plot 103 | P103" }, Rows("rvItems"));
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
