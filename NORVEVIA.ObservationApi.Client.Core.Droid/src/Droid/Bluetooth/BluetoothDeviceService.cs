/*
 * Android bound service that holds one Bluetooth device connection and relays its events to the
 * app as local broadcasts. A client binds, reaches the service through
 * BluetoothDeviceServiceBinder, and calls ConnectDevice with a MAC address. Connect builds a
 * connector from the default observation context, subscribes to its four events, and starts the
 * connection. Each handler logs the event and sends an Intent on Broadcasts.ActionName; its extras
 * carry the device name, the MAC address and an Event code, plus a scanned value or a message. The
 * _connector field is the shared state: handlers for failure and disconnect clear it, and
 * unbinding disconnects the device.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using AndroidX.LocalBroadcastManager.Content;

namespace NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth
{
    [Service(Label = "BluetoothDeviceService")]
    [IntentFilter(new[] { IntentName })]
    public class BluetoothDeviceService : Service
    {
        // Action that the IntentFilter attribute on the class registers for this service.
        public const string IntentName = "com.norvevia.observationapi.BluetoothDeviceService";

        // Replaced with a new binder on every OnBind call.
        private IBinder binder;
        // The live connector. It is null before any connect and after a disconnect or
        // failed-connect event, and the status properties report false while it is null.
        private IBluetoothDeviceConnector _connector;
        // Kept so that Connect and its failure log use the same address.
        private string _deviceMacAddress;

        static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public bool IsConnected
        {
            get
            {
                return _connector?.IsConnected ?? false;
            }
        }

        public bool IsConnecting
        {
            get
            {
                return _connector?.IsConnecting ?? false;
            }
        }

        public ObservationBluetoothDevice ConnectedDevice => this._connector?.ConnectedDevice;

        // NotSticky: if the system kills the started service, the system does not restart it on
        // its own.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // The binder wraps this instance, so a bound client can call ConnectDevice,
            // DisconnectDevice and the status properties directly.
            binder = new BluetoothDeviceServiceBinder(this);
            return binder;
        }

        public override bool OnUnbind(Intent intent)
        {
            // Unbinding closes the device connection, so the device stays connected only while
            // clients are bound.
            this.DisconnectDevice();
            return base.OnUnbind(intent);
        }

        public void ConnectDevice(string bluetoothMacAddress)
        {
            // A connection that is active or still connecting is closed before the address is
            // replaced.
            this.DisconnectDevice();
            this._deviceMacAddress = bluetoothMacAddress;
            Log.Info(mn => mn($"ConnectDevice - Trying to connect to device with Mac address {_deviceMacAddress}"));
            this.Connect();
        }

        private void Connect()
        {
            // A fresh connector is created each time. Handlers are attached before ConnectDevice
            // is called, so an event raised during that call is not missed.
            this._connector = ObservationApiContextManager.Instance.GetDefaultContext().CreateBluetoothDeviceConnector();
            this._connector.Connected += ConnectorOnConnected;
            this._connector.ConnectFailed += ConnectorOnConnectFailed;
            this._connector.Disconnected += ConnectorOnDisconnected;
            this._connector.LineReceived += ConnectorOnLineReceived;
            try
            {
                // The end-of-line setting from the default context's settings is passed to the
                // connector with the address.
                this._connector.ConnectDevice(this._deviceMacAddress, ObservationApiContextManager.Instance.GetDefaultContext().Settings.BluetoothEndOfLineIndicatorAscii);
            }
            catch (Exception e)
            {
                // An exception thrown here is only logged as a warning and is not rethrown to the
                // caller.
                Log.Warn(m => m("BluetoothException during connect device with mac address {0}", this._deviceMacAddress), e);
            }
        }

        public void DisconnectDevice()
        {
            // Acts only while the connector reports connected or connecting; otherwise the field
            // and its handlers stay as they are.
            if (this._connector != null && (this._connector.IsConnected || this._connector.IsConnecting))
            {
                // A local copy is used because DisconnectDevice may raise Disconnected, whose
                // handler sets _connector to null. The local copy lets the unsubscribes below
                // still reach the right object.
                var connector = this._connector;
                connector.DisconnectDevice();
                connector.Connected -= ConnectorOnConnected;
                connector.ConnectFailed -= ConnectorOnConnectFailed;
                connector.Disconnected -= ConnectorOnDisconnected;
                connector.LineReceived -= ConnectorOnLineReceived;
                this._connector = null;
            }
        }

        private void ConnectorOnLineReceived(ObservationBluetoothDevice observationBluetoothDevice, string scannedValue)
        {
            Log.Info(m => m("BluetoothDeviceService - Line received from {0}({1}): {2}", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, scannedValue));
            // LocalBroadcastManager delivers the intent only inside this app's process.
            var localBroadcastManager = LocalBroadcastManager.GetInstance(ApplicationContext);
            Intent localIntent = new Intent(Broadcasts.ActionName);
            localIntent.PutExtra(Broadcasts.ExtraScannedValue, scannedValue);
            localIntent.PutExtra(Broadcasts.ExtraDeviceName, observationBluetoothDevice.BluetoothName);
            localIntent.PutExtra(Broadcasts.ExtraDeviceMacAddress, observationBluetoothDevice.MacAddress);
            // The event goes out as its int value, and the receiver turns it back into the enum.
            localIntent.PutExtra(Broadcasts.ExtraEvent, (int)Broadcasts.Event.LineReceived);
            localBroadcastManager.SendBroadcast(localIntent);
        }

        private void ConnectorOnDisconnected(ObservationBluetoothDevice observationBluetoothDevice, string reason, BluetoothException exception)
        {
            if (exception != null)
            {
                Log.Warn(m => m("BluetoothDeviceService - Device {0}({1}) disconnected with reason {2} and exception", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, reason), exception);
            }
            else
            {
                Log.Info(m => m("BluetoothDeviceService - Device {0}({1}) disconnected with reason {2} ", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, reason));
            }

            var message = reason;
            var localBroadcastManager = LocalBroadcastManager.GetInstance(ApplicationContext);
            Intent localIntent = new Intent(Broadcasts.ActionName);
            localIntent.PutExtra(Broadcasts.ExtraMessage, message);
            localIntent.PutExtra(Broadcasts.ExtraDeviceName, observationBluetoothDevice.BluetoothName);
            localIntent.PutExtra(Broadcasts.ExtraDeviceMacAddress, observationBluetoothDevice.MacAddress);
            localIntent.PutExtra(Broadcasts.ExtraEvent, (int)Broadcasts.Event.Disconnected);
            localBroadcastManager.SendBroadcast(localIntent);
            // Clearing the field makes IsConnected and IsConnecting report false and lets the next
            // ConnectDevice start fresh.
            this._connector = null;
        }

        private void ConnectorOnConnectFailed(ObservationBluetoothDevice observationBluetoothDevice, BluetoothException bluetoothException)
        {
            Log.Warn(m => m("BluetoothDeviceService - Connecting with device '{0}({1})' failed. Reason: {2}", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, bluetoothException.Message));
            // For a device named Scanner1 and an exception message Timeout, the text is:
            // Connecting with device 'Scanner1' failed. Reason: Timeout.
            var message = "Connecting with device '" + observationBluetoothDevice.BluetoothName + "' failed. Reason: " + bluetoothException.Message;
            var localBroadcastManager = LocalBroadcastManager.GetInstance(ApplicationContext);

            Intent localIntent = new Intent(Broadcasts.ActionName);
            localIntent.PutExtra(Broadcasts.ExtraMessage, message);
            localIntent.PutExtra(Broadcasts.ExtraDeviceName, observationBluetoothDevice.BluetoothName);
            localIntent.PutExtra(Broadcasts.ExtraDeviceMacAddress, observationBluetoothDevice.MacAddress);
            localIntent.PutExtra(Broadcasts.ExtraEvent, (int)Broadcasts.Event.ConnectFailed);
            localBroadcastManager.SendBroadcast(localIntent);
            this._connector = null;
        }

        // Unlike the other handlers, this one sends no message extra and keeps _connector.
        private void ConnectorOnConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            Log.Info(m => m("BluetoothDeviceService - Device {0}({1}) connected succesfully ", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress));
            var localBroadcastManager = LocalBroadcastManager.GetInstance(ApplicationContext);
            Intent localIntent = new Intent(Broadcasts.ActionName);
            localIntent.PutExtra(Broadcasts.ExtraDeviceName, observationBluetoothDevice.BluetoothName);
            localIntent.PutExtra(Broadcasts.ExtraDeviceMacAddress, observationBluetoothDevice.MacAddress);
            localIntent.PutExtra(Broadcasts.ExtraEvent, (int)Broadcasts.Event.Connected);
            localBroadcastManager.SendBroadcast(localIntent);
        }

        // OnBind returns this binder; a bound client calls GetBluetoothDeviceService on it to
        // reach the service instance.
        public class BluetoothDeviceServiceBinder : Binder
        {
            readonly BluetoothDeviceService service;

            public BluetoothDeviceServiceBinder(BluetoothDeviceService service)
            {
                this.service = service;
            }

            public BluetoothDeviceService GetBluetoothDeviceService()
            {
                return service;
            }
        }

        // Action and extra keys shared with BluetoothDeviceServiceBroadcastReceiver; each extra
        // key is ActionName plus a suffix.
        public static class Broadcasts
        {
            /// <summary>
            /// Members take the values 0 to 3 and travel as ints in ExtraEvent, so reordering them
            /// changes the codes that both sides read.
            /// </summary>
            public enum Event
            {
                Connected,
                Disconnected,
                LineReceived,
                ConnectFailed
            }

            public const string ActionName = "com.norvevia.observationapi.BluetoothDeviceService.BluetoothBroadcasts";

            public const string ExtraEvent = ActionName + ".ExtraEvent";
            public const string ExtraScannedValue = ActionName + ".ExtraScannedValue";
            public const string ExtraDeviceName = ActionName + ".ExtraDeviceName";
            public const string ExtraDeviceMacAddress = ActionName + ".ExtraDeviceMac";
            public const string ExtraMessage = ActionName + ".ExtraMessage";
        }
    }
}
