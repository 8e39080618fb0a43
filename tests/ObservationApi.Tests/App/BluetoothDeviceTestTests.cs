using System;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The Bluetooth scanner's test screen: the paired scanner connected there, its lines listed, and
    /// disconnected with the same button.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class BluetoothDeviceTestTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        [Fact]
        public void TheTestScreenConnectsTheChosenScannerShowsItsLinesAndDisconnects()
        {
            // The scanner is added to the device before the app is used, so the selection menu can
            // list it by its name.
            _app.Device.AddBluetoothDevice("Scanner T", "00:11:22:33:44:66");
            _app.SignInAndSynchronise();
            OpenTestScreen();

            // With no scanner chosen, Connect only shows a snackbar and keeps its caption.
            Screen.Click("btnConnect");
            Assert.Contains("snackbar: Please select a bluetooth device first", Screen.Render());
            Assert.Equal("Connect", Screen.Text("btnConnect"));

            Screen.Menu("Select bluetooth device");
            Screen.Click("Scanner T");
            Screen.WaitFor(() => Screen.Render().Contains("menu: Connected with 'Scanner T'"));
            Assert.Equal("Connected with 'Scanner T'", Screen.Text("txtConnectionStatus"));

            // Each line the scanner sends is added to the scanned values, so the two show as 4711
            // and 0815 separated by a newline.
            _app.Device.BluetoothLine("4711");
            _app.Device.BluetoothLine("0815");
            Screen.WaitFor(() => Screen.Text("txtScannedValues") == "4711\n0815");

            Screen.Click("btnConnect");
            // The same button now disconnects; the menu goes back to offering the selection and a
            // connect to Scanner T.
            Screen.WaitFor(() => Screen.Render().Contains("menu: Select bluetooth device | Connect 'Scanner T'"));
            Assert.Equal("Not connected", Screen.Text("txtConnectionStatus"));
            Assert.Equal("Connect", Screen.Text("btnConnect"));
        }

        private void OpenTestScreen()
        {
            _app.OpenSettings();
            Screen.Click(PreferenceKeyNames.TestBluetoothDevice);
            Screen.WaitFor(() => _app.Device.Top is BluetoothDeviceTestActivity);
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
