/*
 * Fills an options menu with a barcode-scan action, a Bluetooth device-selector entry and, when it
 * can, an entry to reconnect the last Bluetooth scanner. Titles and the reconnect switch come from
 * the IBluetoothPresenter. The reconnect entry also needs the saved MAC address to resolve to a
 * device through BluetoothHelper.
 */
using Android.Bluetooth;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using static Android.Views.IMenu;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public static class CameraAndBluetoothScanMenuBuilder
    {
        public const int MenuItemIdBase = 2454;

        /// <summary>
        /// Each id is a fixed offset from MenuItemIdBase, and selections are matched against these
        /// values.
        /// </summary>
        public const int MenuItemSelectDevice = MenuItemIdBase;
        public const int MenuItemConnectLastDevice = MenuItemIdBase + 1;
        public const int MenuItemIdCameraScan = MenuItemIdBase + 2;

        public static void CreateMenu(IMenu menu, IBluetoothPresenter presenter)
        {
            // Post-increment gives the items orders 0, 1 and 2 in the order they are added, so the
            // scan action comes first.
            int menuItemOrder = 0;

            {
                var menuItem = menu.Add(0, MenuItemIdCameraScan, menuItemOrder++, "Scan barcode");
                menuItem.SetIcon(Resource.Drawable.ic_barcode_scan);
                menuItem.SetShowAsAction(ShowAsAction.Always);
            }
            {
                var menuItem = menu.Add(0, MenuItemSelectDevice, menuItemOrder++, presenter.OpenBluetoothDeviceSelectorMenuItemText);
                menuItem.SetShowAsAction(ShowAsAction.Never);
            }

            if (presenter.ShowConnectMenuItem)
            {
                BluetoothDevice bluetoothDevice = BluetoothHelper.FindBluetoothDevice(presenter.SelectedBluetoothScannerMacAddress);

                // The reconnect entry is skipped when the address doesn't resolve to a device,
                // because its title needs the device name.
                if (bluetoothDevice != null)
                {
                    var menuItem = menu.Add(0, MenuItemConnectLastDevice, menuItemOrder++, presenter.GetConnectLastDeviceMenuItemText(bluetoothDevice.Name));
                    menuItem.SetShowAsAction(ShowAsAction.Never);
                }
            }
        }
    }
}
