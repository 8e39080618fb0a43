/*
 * Turns the service's local broadcasts back into C# events. OnReceive reads the event code and
 * rebuilds an ObservationBluetoothDevice from the name and MAC extras. It then raises Connected,
 * ConnectFailed, Disconnected or ValueScanned, passing the message or scanned value that the event
 * calls for. A broadcast without the event extra is logged as an error and makes OnReceive throw.
 */
using System;
using Android.Content;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth
{
    public class BluetoothDeviceServiceBroadcastReceiver : BroadcastReceiver
    {
        static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public delegate void OnDeviceConnectedDelegate(ObservationBluetoothDevice device);

        public delegate void OnErrorDelegate(ObservationBluetoothDevice device, string message);

        public delegate void OnValueScannedDelegate(ObservationBluetoothDevice device, string scannedValue);
        /// <summary>
        /// Each event is raised with ?.Invoke, so a broadcast with no subscriber for its event is
        /// dropped.
        /// </summary>
        public event OnDeviceConnectedDelegate Connected;
        public event OnErrorDelegate ConnectFailed;
        public event OnErrorDelegate Disconnected;
        public event OnValueScannedDelegate ValueScanned;

        public override void OnReceive(Context context, Intent intent)
        {
            // -1 marks a missing extra; Event values run from 0 to 3, so -1 cannot clash with a
            // real code.
            var eventAsInteger = intent.GetIntExtra(BluetoothDeviceService.Broadcasts.ExtraEvent, -1);
            if (eventAsInteger == -1)
            {
                Log.Error(m => m($"BluetoothDeviceServiceBroadcastReceiver - Did not find intent extra {BluetoothDeviceService.Broadcasts.ExtraEvent}. This is required. Throwing exception."));
                throw new ArgumentNullException(BluetoothDeviceService.Broadcasts.ExtraEvent);
            }
            var name = intent.GetStringExtra(BluetoothDeviceService.Broadcasts.ExtraDeviceName);
            var macAddress = intent.GetStringExtra(BluetoothDeviceService.Broadcasts.ExtraDeviceMacAddress);
            // The device is rebuilt from the name and address strings because the intent carries
            // only those, and the flag is passed as true for every event.
            ObservationBluetoothDevice deviceToConnect = new ObservationBluetoothDevice(name, macAddress, true);

            var eventAsEnum = (BluetoothDeviceService.Broadcasts.Event)eventAsInteger;
            // An int outside 0 to 3 other than -1 matches no case, so nothing is raised.
            switch (eventAsEnum)
            {
                case BluetoothDeviceService.Broadcasts.Event.Connected:
                    this.Connected?.Invoke(deviceToConnect);
                    break;

                case BluetoothDeviceService.Broadcasts.Event.ConnectFailed:
                    {
                        // ConnectFailed and Disconnected both read ExtraMessage; the service puts
                        // the built failure text or the disconnect reason there.
                        var message = intent.GetStringExtra(BluetoothDeviceService.Broadcasts.ExtraMessage);
                        this.ConnectFailed?.Invoke(deviceToConnect, message);
                        break;
                    }

                case BluetoothDeviceService.Broadcasts.Event.Disconnected:
                    {
                        var message = intent.GetStringExtra(BluetoothDeviceService.Broadcasts.ExtraMessage);
                        this.Disconnected?.Invoke(deviceToConnect, message);
                        break;
                    }

                case BluetoothDeviceService.Broadcasts.Event.LineReceived:
                    // Only LineReceived broadcasts carry ExtraScannedValue.
                    var scannedValue = intent.GetStringExtra(BluetoothDeviceService.Broadcasts.ExtraScannedValue);
                    this.ValueScanned?.Invoke(deviceToConnect, scannedValue);
                    break;
            }
        }
    }
}
