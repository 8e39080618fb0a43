/*
 * Drives the app through an AppSession on the sheet "Field B, final count". Each test opens the
 * sheet with OpenSheetAtFieldB, works the screen by view ids, and checks either the rendered
 * screen or the server's state after a synchronisation. The first test enters a value of each
 * property type, sees an out-of-range integer refused, and reads the uploaded values back. The
 * second selects items with the search box, with the camera scanner, and with the built-in
 * scanner's broadcast, whose names must be set in the settings before the sheet opens. Each test
 * owns its session and disposes it in Dispose.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// On the seeded sheet "Field B, final count" of "Wheat 2024": values of every property type entered
    /// for Plot 101 and synchronised to the server, and an item found by the search box and by a barcode
    /// scanned with the camera or the phone's built-in scanner.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class ObservationValuesAndFindItemTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so each test gets its own session and no
        /// device or sign-in state carries over.
        /// </summary>
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        /// <summary>Signed in and synchronised, the steps given taken on the trials screen, the sheet at Field B opened:
        /// Plot 101 is shown.</summary>
        private void OpenSheetAtFieldB(Action onTrialsScreen = null)
        {
            _app.OpenWheatSheets();
            // Runs after the trials screen is shown and before the sheet is opened, so settings
            // changed here are in effect when the observation screen starts; passing null skips
            // it.
            onTrialsScreen?.Invoke();
            Screen.Click("Field B, final count");
            // Find is checked first because txtItemTitle exists only once the observation screen
            // is up; the title text then confirms that the first item, Plot 101, has loaded.
            Screen.WaitFor(() => Screen.Find("txtItemTitle") != null && Screen.Text("txtItemTitle") == "Plot 101 (P101)");
        }

        [Fact]
        public void ValuesOfEveryTypeAreSavedMarkedForUploadAndSentByTheNextSynchronisation()
        {
            OpenSheetAtFieldB();

            Screen.Type("propertyInteger", "311");
            Screen.Click("btnNextItem");
            // 311 is refused as a value error for Plant height, so Next item stays on Plot 101 and
            // a dialog lists the property; OK closes it before the next input.
            Assert.Equal("Properties with value errors: \n\t ● Plant height (cm) ", _app.DialogMessage);
            Screen.Button("OK");

            Screen.Type("propertyInteger", "85");
            // With a valid 85, Next moves to the subitem Plant 1, and the row of Plot 101 now
            // carries the asterisk of a locally changed item.
            Screen.Click("btnNextItem");
            Assert.Equal("Plant 1", Screen.Text("txtItemTitle"));
            Assert.Contains("[0] Plot 101 * | Variety Bjarne | P101", Screen.Render());

            // Back on Plot 101, a property row is tapped by index before its editor is used: row 2
            // takes a decimal, rows 3 and 4 pick entries from itemList, row 5 a date, row 6 a GPS
            // position and row 7 free text.
            Screen.Click("btnPreviousItem");
            Screen.Row("rvProperties", 2);
            Screen.Type("propertyDecimal", "12.5");
            Screen.Row("rvProperties", 3);
            Screen.Row("itemList", 1);
            Screen.Row("rvProperties", 4);
            Screen.Row("itemList", 0);
            Screen.Row("rvProperties", 5);
            Screen.Click("datetimeValue");
            Screen.Button("OK");
            Screen.Row("rvProperties", 6);
            Screen.Click("btnGpsUpdate");
            // The GPS update waits for a location; once the device reports one, the button text
            // becomes Update and the label shows latitude and longitude.
            _app.Device.SetLocation(59.91, 10.75);
            Screen.WaitFor(() => Screen.Text("btnGpsUpdate") == "Update");
            Assert.Equal("59.91 10.75", Screen.Text("tvGpsLabel"));
            Screen.Row("rvProperties", 7);
            Screen.Type("propertyString", "Tall and even");
            Screen.Click("btnNextItem");

            // The sheet now shows "to sync". The first Synchronize opens the selection, the second
            // sends it, and the wait ends when the marker is gone.
            _app.Device.Back();
            Assert.Contains("Field B, final count | to sync", Screen.Render());
            Screen.Menu("Synchronize");
            Screen.Menu("Synchronize");
            Screen.WaitFor(() => !Screen.Render().Contains("to sync"));

            // The server state is read while holding its Lock, so no other holder of the lock
            // changes it during the checks.
            lock (_app.ServerState.Lock)
            {
                // Values are keyed by property id and limited to this sheet's property value
                // group; ToDictionary would throw if the group held two values for one property.
                var values = _app.ServerState.Items.Single(i => i.ItemId == "itm-101").Values
                    .Where(v => v.PropertyValueGroupId == "pvg-anna-b").ToDictionary(v => v.PropertyId, v => v.Value);
                Assert.Equal(85, ((IntegerValue)values["prp-height"]).Integer);
                Assert.Equal(12.5m, ((DecimalValue)values["prp-weight"]).Decimal);
                Assert.Equal("ctv-yellow", ((CodeTableValueValue)values["prp-colour"]).CodeTableValueId);
                Assert.True(((BooleanValue)values["prp-lodging"]).Boolean);
                // The date picker was confirmed unchanged and gives today; only the date part is
                // compared because the time is not fixed.
                Assert.Equal(DateTime.Today, ((DatetimeValue)values["prp-heading"]).Datetime.Date);
                Assert.Equal(59.91, ((GpsValue)values["prp-position"]).Latitude);
                Assert.Equal("Tall and even", ((StringValue)values["prp-notes"]).String);
            }
        }

        [Fact]
        public void TheSearchBoxAndAScannedBarcodeSelectTheItem()
        {
            // The settings name the broadcast of the phone's built-in scanner.
            OpenSheetAtFieldB(() =>
            {
                // Names the action and barcode extra of the built-in scanner's broadcast, so that
                // Device.BuiltInScan later reaches the app; Back leaves the settings before the
                // sheet opens.
                _app.OpenSettings();
                Screen.Type(PreferenceKeyNames.ScanIntentAction, AndroidHost.Device.BuiltInScannerAction);
                Screen.Type(PreferenceKeyNames.ScanIntentExtraBarcode, AndroidHost.Device.BuiltInScannerExtra);
                _app.Device.Back();
            });

            Screen.Menu("home");
            // The lowercase "plot 103" still finds Plot 103, so this search does not depend on
            // case.
            Screen.Type("etxtSearch", "plot 103");
            Screen.Click("FIND");
            Assert.Equal("Plot 103 (P103)", Screen.Text("txtItemTitle"));

            Screen.Type("etxtSearch", "zzz");
            // The keyboard action of the field runs the same search as FIND; a text that matches
            // nothing shows a dialog and leaves the item unchanged.
            Screen.EditorAction("etxtSearch");
            Assert.Equal("No item found matching 'zzz'", _app.DialogMessage);
            Screen.Button("OK");

            // The code to read is given to the device before Scan barcode is chosen; the result
            // arrives later, hence the wait.
            _app.Device.Scan("P102");
            Screen.Menu("Scan barcode");
            Screen.WaitFor(() => Screen.Text("txtItemTitle") == "Plot 102 (P102)");

            // The built-in scanner needs no menu step: its broadcast alone moves the screen to the
            // item.
            _app.Device.BuiltInScan("P103");
            Screen.WaitFor(() => Screen.Text("txtItemTitle") == "Plot 103 (P103)");

            _app.Device.Scan("Z9");
            Screen.Menu("Scan barcode");
            Screen.WaitFor(() => _app.DialogMessage == "No items found with barcode 'Z9'");
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
