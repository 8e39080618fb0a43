/*
 * Builds the options menus for the observation screens from the capabilities a presenter reports.
 * CreateObservationMenu adds each item only when its presenter flag allows it, in a fixed order:
 * context information, overview, item add/edit/delete, subitem add/edit/delete, item info, sheet
 * details, barcode scan, Bluetooth device selection and reconnect. CreateObservationSearchMenu
 * builds a short scan-and-Bluetooth menu whose entries are all shown in the action bar. Selections
 * are matched against the id constants declared here.
 */
using Android.Bluetooth;
using Android.Views;
using AndroidX.Core.View;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using static Android.Views.IMenu;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public static class ObservationMenuBuilder
    {
        /// <summary>
        /// Ids are fixed offsets from this base, so their numbers don't change with the set of
        /// items actually added. Offsets 4 and 5 have no constant.
        /// </summary>
        public const int MenuItemIdBase = 2454;
        public const int MenuItemShowItemInfoId = MenuItemIdBase;
        public const int MenuItemAddSubitemId = MenuItemIdBase + 1;
        public const int MenuItemEditSubitemId = MenuItemIdBase + 2;
        public const int MenuItemDeleteSubitemId = MenuItemIdBase + 3;
        public const int MenuItemSelectDevice = MenuItemIdBase + 6;
        public const int MenuItemConnectLastDevice = MenuItemIdBase + 7;
        public const int MenuItemIdCameraScan = MenuItemIdBase + 8;
        public const int MenuItemIdOverview = MenuItemIdBase + 9;
        public const int MenuItemIdSheetDetails = MenuItemIdBase + 10;
        public const int MenuItemAddItemId = MenuItemIdBase + 11;
        public const int MenuItemEditItemId = MenuItemIdBase + 12;
        public const int MenuItemDeleteItemId = MenuItemIdBase + 13;

        public const int MenuItemContextInformation = MenuItemIdBase + 14;

        public static void CreateObservationMenu(bool isOverview, IMenu menu, IObservationPresenterBase presenter)
        {
            // Starts at -1 because every add uses pre-increment, so the first item added gets
            // order 0 whichever one it is. For example, with no context information and isOverview
            // false, Overview gets 0 and the next enabled item gets 1.
            int menuItemOrder = -1;

            if (presenter.HasContextInformation)
            {
                var menuItem = menu.Add(0, MenuItemContextInformation, ++menuItemOrder, "Context information");
                menuItem.SetIcon(Resource.Drawable.ic_context_information);
                // Show-as-action is set through MenuItemCompat here, while the search menu below
                // calls SetShowAsAction on the item directly.
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Always);
            }

            // Overview is offered only when this menu is not for the overview screen; the
            // item-info entry below needs the opposite.
            if (!isOverview)
            {
                var menuItem = menu.Add(0, MenuItemIdOverview, ++menuItemOrder, "Overview");
                menuItem.SetIcon(Resource.Drawable.ic_grid);
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Always);
            }

            if (presenter.IsAddItemEnabled)
            {
                // Item and subitem entries take their titles from the presenter. Context
                // information, overview and scan use fixed text.
                var menuItem = menu.Add(0, MenuItemAddItemId, ++menuItemOrder, presenter.GetAddItemMenuTitle());
                menuItem.SetIcon(Resource.Drawable.ic_add);
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Always);
            }
            if (presenter.IsEditItemEnabled)
            {
                var menuItem = menu.Add(0, MenuItemEditItemId, ++menuItemOrder, presenter.GetEditItemMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }
            if (presenter.IsDeleteItemEnabled)
            {
                var menuItem = menu.Add(0, MenuItemDeleteItemId, ++menuItemOrder, presenter.GetDeleteItemMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }

            if (presenter.IsAddSubitemEnabled)
            {
                var menuItem = menu.Add(0, MenuItemAddSubitemId, ++menuItemOrder, presenter.GetAddSubitemMenuTitle());
                menuItem.SetIcon(Resource.Drawable.ic_add_subitem);
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Always);
            }
            if (presenter.IsEditSubitemEnabled)
            {
                var menuItem = menu.Add(0, MenuItemEditSubitemId, ++menuItemOrder, presenter.GetEditSubitemMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }
            if (presenter.IsDeleteSubitemEnabled)
            {
                var menuItem = menu.Add(0, MenuItemDeleteSubitemId, ++menuItemOrder, presenter.GetDeleteSubitemMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }

            // Item info is listed only on the overview screen, and only when the presenter enables
            // it.
            if (presenter.IsShowItemInfoEnabled && isOverview)
            {
                var menuItem = menu.Add(0, MenuItemShowItemInfoId, ++menuItemOrder, presenter.GetShowItemInfoMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }

            {
                // Sheet details, barcode scan and the Bluetooth selector are added in every case.
                var menuItem = menu.Add(0, MenuItemIdSheetDetails, ++menuItemOrder, presenter.GetSheetDetailsMenuTitle());
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }

            {
                var menuItem = menu.Add(0, MenuItemIdCameraScan, ++menuItemOrder, "Scan barcode");
                menuItem.SetIcon(Resource.Drawable.ic_barcode_scan);
                // IfRoom lets the scan action move into the overflow when the bar is full, unlike
                // the Always actions above.
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.IfRoom);
            }

            // Bluetooth device
            {
                var menuItem = menu.Add(0, MenuItemSelectDevice, ++menuItemOrder, presenter.OpenBluetoothDeviceSelectorMenuItemText);
                MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
            }

            // Reconnect needs both the presenter's flag and a device found for the saved MAC
            // address, because its title includes the device name.
            if (presenter.ShowConnectMenuItem)
            {
                BluetoothDevice bluetoothDevice = BluetoothHelper.FindBluetoothDevice(presenter.SelectedBluetoothScannerMacAddress);

                if (bluetoothDevice != null)
                {
                    var menuItem = menu.Add(0, MenuItemConnectLastDevice, ++menuItemOrder, presenter.GetConnectLastDeviceMenuItemText(bluetoothDevice.Name));
                    MenuItemCompat.SetShowAsAction(menuItem, (int)ShowAsAction.Never);
                }
            }
        }

        public static void CreateObservationSearchMenu(IMenu menu, IObservationPresenterBase presenter)
        {
            // Uses post-increment here, so the orders run 0, 1, 2 from the first add.
            int menuItemOrder = 0;

            {
                var menuItem = menu.Add(0, MenuItemIdCameraScan, menuItemOrder++, "Scan barcode");
                menuItem.SetIcon(Resource.Drawable.ic_barcode_scan);
                menuItem.SetShowAsAction(ShowAsAction.Always);
            }
            {
                var menuItem = menu.Add(0, MenuItemSelectDevice, menuItemOrder++, presenter.OpenBluetoothDeviceSelectorMenuItemText);
                menuItem.SetShowAsAction(ShowAsAction.Always);
            }

            // Unlike CreateObservationMenu, this doesn't consult ShowConnectMenuItem. The
            // reconnect item appears whenever the saved address resolves to a device.
            BluetoothDevice bluetoothDevice = BluetoothHelper.FindBluetoothDevice(presenter.SelectedBluetoothScannerMacAddress);

            if (bluetoothDevice != null)
            {
                var menuItem = menu.Add(0, MenuItemConnectLastDevice, menuItemOrder++, presenter.GetConnectLastDeviceMenuItemText(bluetoothDevice.Name));
                menuItem.SetShowAsAction(ShowAsAction.Always);
            }
        }

    }
}
