/*
 * A Bluetooth device selector dialog only needs to be closable here.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IBluetoothDeviceSelectorDialog
    {
        void CloseDialog();
    }
}
