/*
 * Drives AndroidBluetoothDeviceConnector against a simulated device from BluetoothComponent
 * through one connection's life: connect, receive a line, lose the link, then fail to reconnect.
 * Each connector event completes its own TaskCompletionSource. The test awaits each one with a
 * five-second limit, so a missing event fails with a TimeoutException instead of hanging the run.
 */
using System;
using System.Threading.Tasks;
using AndroidHost;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Host
{
    /// <summary>
    /// Core's connector over 004's binding, through JNI to the Java component's stand-in and the stand-in scanner.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public class BluetoothTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        [Fact]
        public async Task AScannerConnectsSendsACodeAndIsLost()
        {
            const string Address = "00:11:22:33:44:77";
            // Installs the component and adds one named device at the address before the connector
            // is created.
            BluetoothComponent.Install();
            BluetoothComponent.AddDevice("Scanner 7", Address);
            var connector = new AndroidBluetoothDeviceConnector();
            // RunContinuationsAsynchronously keeps the test's continuation off the thread that
            // raises the event. TrySetResult ignores any repeat of the same event.
            var connected = new TaskCompletionSource<ObservationBluetoothDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            var line = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var lost = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var failed = new TaskCompletionSource<BluetoothException>(TaskCreationOptions.RunContinuationsAsynchronously);
            connector.Connected += d => connected.TrySetResult(d);
            connector.LineReceived += (d, l) => line.TrySetResult(d.MacAddress + " " + l);
            connector.Disconnected += (d, reason, e) => lost.TrySetResult(reason);
            connector.ConnectFailed += (d, e) => failed.TrySetResult(e);

            connector.ConnectDevice(Address, "13 10");
            Assert.Equal("Scanner 7", (await connected.Task.WaitAsync(Wait)).BluetoothName);
            Assert.True(connector.IsConnected);
            Assert.Equal(Address, connector.ConnectedDevice.MacAddress);

            // SendLine's result is asserted first. The line then arrives on LineReceived, and the
            // handler prefixes it with the device address.
            Assert.True(BluetoothComponent.SendLine("4711"));
            Assert.Equal(Address + " 4711", await line.Task.WaitAsync(Wait));

            // Switching the device off ends the connection, which is reported through Disconnected
            // with the reason text.
            BluetoothComponent.SwitchOff(Address);
            Assert.Equal("Connection lost", await lost.Task.WaitAsync(Wait));
            Assert.False(connector.IsConnected);

            // Reconnecting to the switched-off device raises ConnectFailed, whose message mentions
            // the socket.
            connector.ConnectDevice(Address, "13 10");
            Assert.Contains("socket", (await failed.Task.WaitAsync(Wait)).Message);
        }
    }
}
