/*
 * Adapts a Norvevia BluetoothDeviceConnector to IBluetoothDeviceConnector and holds at most one
 * connector at a time. ConnectDevice stops any current connector, resolves the MAC address through
 * the default Android adapter and starts a new connector. That connector uses a line separator
 * built from decimal character codes. The connector's native events are translated into
 * ObservationBluetoothDevice and BluetoothException values and raised again. Received lines lose
 * their trailing separator characters and surrounding whitespace. A failed connect or a disconnect
 * drops the connector reference, so IsConnected and IsConnecting turn false.
 */
using System;
using System.Collections.Generic;
using Norvevia.BluetoothComponent;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Android.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth
{
    public class AndroidBluetoothDeviceConnector : IBluetoothDeviceConnector
    {
        private static readonly NORVEVIA.ObservationApi.Client.Core.Logging.ILogger Log = LogManager.GetCurrentClassLogger();

        private BluetoothDeviceConnector _connector;
        private string _endOfLineString;

        /// <summary>
        /// These events are raised from within the connector's event handlers, and only when at
        /// least one subscriber is attached.
        /// </summary>
        public event Action<ObservationBluetoothDevice> Connected;
        public event Action<ObservationBluetoothDevice, BluetoothException> ConnectFailed;
        public event Action<ObservationBluetoothDevice, string, BluetoothException> Disconnected;
        public event Action<ObservationBluetoothDevice, string> LineReceived;

        public bool IsConnected => _connector != null
                && _connector.State == ConnectionState.Connected;

        public bool IsConnecting => _connector != null
                && _connector.State == ConnectionState.Connecting;

        /// <summary>
        /// Each read builds a new ObservationBluetoothDevice from the Android device; it is null
        /// when no connector or device exists.
        /// </summary>
        public ObservationBluetoothDevice ConnectedDevice => _connector?.ConnectedDevice != null
                ? CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(_connector.ConnectedDevice)
                : null;

        public ObservationBluetoothDevice ConnectingDevice => _connector?.ConnectingDevice != null
                ? CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(_connector.ConnectingDevice)
                : null;

        public void ConnectDevice(string macAddress, string asciiEndOfLineSeperator)
        {
            // Any earlier connector is stopped first, even if the new address then turns out to be
            // invalid.
            DisconnectDevice();
            var device = FindDevice(macAddress);
            if (device == null)
            {
                throw new BluetoothException(
                        $"No device found with mac address {macAddress}");
            }
            Connect(device, asciiEndOfLineSeperator);
        }

        public void DisconnectDevice()
        {
            if (_connector != null)
            {
                _connector.Connected -= ConnectorOnConnected;
                _connector.ConnectFailed -= ConnectorOnConnectFailed;
                _connector.Disconnected -= ConnectorOnDisconnected;
                _connector.LineReceived -= ConnectorOnLineReceived;
                _connector.Stop();
                _connector = null;
            }
        }

        private void Connect(BluetoothDevice device, string asciiEndOfLineSeperator)
        {
            // A missing or unparsable separator falls back to a line feed.
            _endOfLineString = CreateEndOfLineStringFromAscii(asciiEndOfLineSeperator)
                ?? "\n";
            _connector = new BluetoothDeviceConnector(device, _endOfLineString);
            _connector.Connected += ConnectorOnConnected;
            _connector.ConnectFailed += ConnectorOnConnectFailed;
            _connector.Disconnected += ConnectorOnDisconnected;
            _connector.LineReceived += ConnectorOnLineReceived;
            _connector.Connect();
        }

        private string CreateEndOfLineStringFromAscii(string asciiEndOfLineSeperator)
        {
            if (string.IsNullOrEmpty(asciiEndOfLineSeperator))
            {
                return null;
            }

            // The separator is a list of space-separated decimal codes, e.g. "13 10" gives
            // carriage return plus line feed. A doubled space yields an empty entry, which fails
            // parsing and returns null.
            var intCodes = asciiEndOfLineSeperator.Split(" ".ToCharArray());

            var chars = new List<char>();
            foreach (var intCodeString in intCodes)
            {
                if (!int.TryParse(intCodeString.Trim(), out int intCode))
                {
                    return null;
                }

                try
                {
                    chars.Add((char)intCode);
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("Exception during parsing intcode {0} to char", intCode), ex);
                    return null;
                }
            }

            return new string(chars.ToArray());
        }

        private void ConnectorOnLineReceived(object sender, LineReceivedEventArgs lineReceivedEventArgs)
        {
            if (LineReceived != null)
            {
                // TrimEnd drops any trailing run of the separator's characters, not just one exact
                // sequence, e.g. "42\r\n\r" with separator "13 10" becomes "42"; Trim then strips
                // whitespace.
                var trimmedMessage = lineReceivedEventArgs.Message
                        .TrimEnd(_endOfLineString.ToCharArray()).Trim();
                LineReceived(CreateBluetoothDeviceForSender(sender),
                        trimmedMessage);
            }
        }

        private void ConnectorOnDisconnected(object sender, DisconnectEventArgs disconnectEventArgs)
        {
            if (Disconnected != null)
            {
                Disconnected(CreateBluetoothDeviceForSender(sender),
                        disconnectEventArgs.Reason,
                        CreateBluetoothExceptionForNativeException(disconnectEventArgs.Exception));
            }
            // Clearing the reference makes IsConnected false and lets the next ConnectDevice start
            // from scratch.
            _connector = null;
        }

        private void ConnectorOnConnectFailed(object sender, ConnectFailedEventArgs connectFailedEventArgs)
        {
            if (ConnectFailed != null)
            {
                ConnectFailed(CreateBluetoothDeviceForSender(sender),
                        CreateBluetoothExceptionForNativeException(connectFailedEventArgs.Exception));
            }
            _connector = null;
        }

        private void ConnectorOnConnected(object sender, EventArgs eventArgs)
        {
            if (Connected != null)
            {
                Connected(CreateBluetoothDeviceForSender(sender));
            }
        }

        private ObservationBluetoothDevice CreateBluetoothDeviceForSender(object sender)
        {
            // Subscribers get a null device when the sender is not a BluetoothDeviceInfo.
            var bluetoothDevice = sender as BluetoothDeviceInfo;
            if (bluetoothDevice == null)
            {
                return null;
            }

            return new ObservationBluetoothDevice(
                    bluetoothDevice.Name,
                    bluetoothDevice.MacAddress,
                    bluetoothDevice.BondState == Bond.Bonded);
        }

        private ObservationBluetoothDevice CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(BluetoothDevice device)
        {
            if (device == null)
            {
                return null;
            }

            // Bonded is true only for BondState Bonded; a device whose bonding is still in
            // progress counts as not bonded.
            return new ObservationBluetoothDevice(device.Name, device.Address, device.BondState == Bond.Bonded);
        }

        private BluetoothException CreateBluetoothExceptionForNativeException(Java.Lang.Exception exception)
        {
            if (exception == null)
            {
                return null;
            }
            // The Java exception is kept as the inner exception and its message is reused.
            return new BluetoothException(exception.Message, exception);
        }

        private BluetoothDevice FindDevice(string macAddress)
        {
            // A null or empty address yields null, which ConnectDevice turns into a
            // BluetoothException.
            if (string.IsNullOrEmpty(macAddress))
            {
                return null;
            }

            return BluetoothAdapter.DefaultAdapter.GetRemoteDevice(macAddress);
        }
    }
}
