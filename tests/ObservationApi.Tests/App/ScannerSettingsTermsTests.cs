/*
 * Two device-level tests, each with its own AppSession. In the first, a paired Bluetooth scanner
 * is chosen from the observation screen's menu; each line it sends moves to the item with that
 * barcode, and on another sheet the same scanner connects again without being picked. The second
 * checks the wording the trial's terms give to buttons, counts and menus. Waits go through
 * Device.Main.WaitFor, since the connection and the jump to an item are seen only later.
 */
using System;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// On the device: a paired Bluetooth barcode scanner connected from the
    /// observation screen, and the trial's terms on the screens.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class ScannerSettingsTermsTests : IDisposable
    {
        private const string ScannerAddress = "00:11:22:33:44:55";

        private readonly AppSession _app = new AppSession();

        [Fact]
        public void AScannerPickedOnTheObservationScreenJumpsToTheScannedItemAndReconnectsOnTheNextSheet()
        {
            // The scanner is paired before any screen opens and is listed under the name "Scanner
            // X".
            _app.Device.AddBluetoothDevice("Scanner X", ScannerAddress);
            _app.OpenWheatSheets();
            _app.Screen.Click("Field B, final count");
            _app.Device.Main.WaitFor(() => _app.Screen.Find("txtItemTitle") != null && _app.Screen.Text("txtItemTitle") == "Plot 101 (P101)");

            _app.Screen.Menu("Select bluetooth device");
            _app.Screen.Click("Scanner X");
            _app.Device.Main.WaitFor(() => _app.Screen.Render().Contains("Connected with 'Scanner X'"));
            // A line from the scanner is read as a barcode, so P103 moves the screen to Plot 103.
            _app.Device.BluetoothLine("P103");
            _app.Device.Main.WaitFor(() => _app.Screen.Text("txtItemTitle") == "Plot 103 (P103)");

            // The next sheet connects the scanner of last time by itself.
            _app.Device.Back();
            // Row 1 of the trials list is the trial that holds the Greenhouse sheet.
            _app.Screen.Row("lvTrials", 1);
            _app.Device.Main.WaitFor(() => _app.Screen.Render().Contains("Greenhouse"));
            _app.Screen.Click("Greenhouse");
            // The wait needs both the first pot and the connection message, because the scanner
            // reconnects with no menu step.
            _app.Device.Main.WaitFor(() => _app.Screen.Text("txtItemTitle") == "Pot 1 (G201)" && _app.Screen.Render().Contains("Connected with 'Scanner X'"));
            _app.Device.BluetoothLine("G202");
            _app.Device.Main.WaitFor(() => _app.Screen.Text("txtItemTitle") == "Pot 2 (G202)");
        }

        [Fact]
        public void TheTrialsTermsNameTheSheetsAndItemsOnTheScreens()
        {
            _app.OpenWheatSheets();
            Assert.Contains("Add | SHEET", _app.Screen.Render());

            _app.Screen.Click("Field B, final count");
            _app.Device.Main.WaitFor(() => _app.Screen.Find("tvNumberOfItems") != null && _app.Screen.Text("tvNumberOfItems") != "");
            // The count includes subitems: Plot 101 with Plant 1 and Plant 2, and Plots 102 to
            // 104, make six.
            Assert.Equal("6 items & subitems", _app.Screen.Text("tvNumberOfItems"));
            Assert.Contains("Add item | Add subitem | Sheet details", _app.Screen.Render());
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
