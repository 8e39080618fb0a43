/*
 * Declares an event-driven Bluetooth connection contract. ConnectDevice starts a connection from a
 * MAC address and an ASCII end-of-line separator, and the outcome arrives through Connected or
 * ConnectFailed. Received text arrives through LineReceived, and the end of a link arrives through
 * Disconnected with a reason string and an exception. IsConnecting and ConnectingDevice describe
 * an attempt in progress, and IsConnected and ConnectedDevice describe an established link.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth
{
    public interface IBluetoothDeviceConnector
    {
        event Action<ObservationBluetoothDevice> Connected;
        event Action<ObservationBluetoothDevice, BluetoothException> ConnectFailed;
        event Action<ObservationBluetoothDevice, string, BluetoothException> Disconnected;
        event Action<ObservationBluetoothDevice, string> LineReceived;
        bool IsConnected { get; }
        bool IsConnecting { get; }
        ObservationBluetoothDevice ConnectedDevice { get; }
        ObservationBluetoothDevice ConnectingDevice { get; }
        void ConnectDevice(string macAddress, string asciiEndOfLineSeperator);
        void DisconnectDevice();
    }
}
