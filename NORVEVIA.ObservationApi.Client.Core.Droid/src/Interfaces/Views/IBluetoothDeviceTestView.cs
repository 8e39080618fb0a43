/*
 * Adds two connection-state display updates to the Bluetooth device selector view contract.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IBluetoothDeviceTestView : IHasBluetoothDeviceSelectorOptionView
    {
        void SetConnectButtonToConnecting();
        void SetConnectionStatusTextToConnect();
    }
}
