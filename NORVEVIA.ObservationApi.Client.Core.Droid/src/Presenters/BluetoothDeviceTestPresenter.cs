/*
 * Drives a bluetooth device test screen. It keeps the view that is currently resumed and delegates
 * connecting and disconnecting to it, using the scanner MAC address stored in settings. Menu
 * visibility and text are derived from that view's connection state. ConnectBluetoothDevice acts
 * as a toggle: an idle view starts connecting, and a connected or connecting view is disconnected.
 */
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class BluetoothDeviceTestPresenter : PresenterBase, IBluetoothDeviceTestPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set in OnResume and cleared in OnPause; members that use it without a null check rely on
        /// a resumed view.
        /// </summary>
        private IBluetoothDeviceTestView _activeBluetoothDeviceTestView;
        public string SelectedBluetoothScannerMacAddress => ObservationApiContext.Settings.SelectedBluetoothScannerMacAddress;

        public bool ShowConnectMenuItem
        {
            get
            {
                // True only when disconnected and a device has been selected; a connected view, or
                // no stored address, gives false.
                if (!_activeBluetoothDeviceTestView.IsConnected && !string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
                {
                    return true;
                }

                return false;
            }
        }

        public string OpenBluetoothDeviceSelectorMenuItemText
        {
            get
            {
                // Because of the null-conditional, the "Select bluetooth device" text is also
                // returned when no view is active.
                if (_activeBluetoothDeviceTestView?.ConnectedDevice == null)
                {
                    return "Select bluetooth device";
                }
                else
                {
                    return $"Connected with '{_activeBluetoothDeviceTestView.ConnectedDevice.BluetoothName}'";
                }
            }
        }

        public string GetConnectLastDeviceMenuItemText(string deviceName)
        {
            return $"Connect '{deviceName}'";
        }

        public IBluetoothDeviceTestView ActiveBluetoothDeviceTestView => _activeBluetoothDeviceTestView;

        public BluetoothDeviceTestPresenter(string contextId) : base(contextId)
        {
        }

        public void OnResume(IBluetoothDeviceTestView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.BluetoothTest);
            _activeBluetoothDeviceTestView = view;
            // Each resume resets the status text to its connect state.
            ActiveBluetoothDeviceTestView.SetConnectionStatusTextToConnect();
        }

        public void OnPause(IBluetoothDeviceTestView view)
        {
            _activeBluetoothDeviceTestView = null;
        }

        public void DisconnectBluetoothScanner()
        {
            // Disconnecting is requested only while connected or still connecting; an idle view is
            // left alone.
            if (_activeBluetoothDeviceTestView.IsConnected || _activeBluetoothDeviceTestView.IsConnecting)
            {
                _activeBluetoothDeviceTestView.DisconnectDevice();
            }
        }

        private void ConnectBluetoothScanner()
        {
            // With no selected device, the user gets an error and the status text is reset instead
            // of a connection attempt.
            if (string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
            {
                if (ActiveBluetoothDeviceTestView != null)
                {
                    ActiveBluetoothDeviceTestView.ShowBluetoothErrorMessage("Please select a bluetooth device first");
                    ActiveBluetoothDeviceTestView.SetConnectionStatusTextToConnect();
                    return;
                }
            }
            else
            {
                // Any current or pending connection is dropped before connecting to the selected
                // address.
                DisconnectBluetoothScanner();
                _activeBluetoothDeviceTestView.ConnectDevice(SelectedBluetoothScannerMacAddress);
            }
        }

        public void ConnectBluetoothDevice(IBluetoothDeviceTestView view)
        {
            // Only an idle view switches its button to connecting and starts a connection;
            // otherwise the call disconnects.
            if (!view.IsConnected && !view.IsConnecting)
            {
                view.SetConnectButtonToConnecting();
                ConnectBluetoothScanner();
            }
            else
            {
                DisconnectBluetoothScanner();
            }
        }

        public void OpenBluetoothDeviceSelectorDialog(IHasBluetoothDeviceSelectorOptionView bluetoothDeviceSelectorView)
        {
            bluetoothDeviceSelectorView.OpenBluetoothDeviceSelectorDialog();
        }

        /// <summary>
        /// Returns null both when no view is active and when the active view has no connected
        /// device.
        /// </summary>
        public ObservationBluetoothDevice GetConnectedBluetoothDevice()
        {
            if (_activeBluetoothDeviceTestView != null)
            {
                return _activeBluetoothDeviceTestView.ConnectedDevice;
            }
            else
            {
                return null;
            }
        }
    }
}
