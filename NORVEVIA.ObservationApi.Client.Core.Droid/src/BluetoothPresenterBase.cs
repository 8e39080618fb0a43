using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Presenter logic for bluetooth functions can be shared between platforms using this class
    /// Each platform will use the properties and methods in this class for its bluetooth calls
    /// and viewing on the screen the correct information
    ///
    /// To create platform specific logic you can e.g. implement <see cref="OnBluetoothDeviceDisconnectedImpl"/> 
    /// or <see cref="OnBluetoothDeviceConnectedImpl"/> for example
    /// </summary>
    public abstract class BluetoothPresenterBase : IBluetoothPresenter
    {
        /// <summary>
        /// Subclasses supply the holder. The context is looked up through it on every access, not
        /// cached.
        /// </summary>
        protected abstract ObservationApiContextHolder _observationApiContextHolder { get; }
        protected virtual ObservationApiContext ObservationApiContext
        {
            get => _observationApiContextHolder.Context;
        }

        /// <summary>
        /// Returns the mac address of the configured bluetooth scanner
        /// </summary>
        public string SelectedBluetoothScannerMacAddress
        {
            get => ObservationApiContext.Settings.SelectedBluetoothScannerMacAddress;
        }

        /// <summary>
        /// Returns true if the app is configured to let an bluetooth scanner scan for values
        /// </summary>
        public bool ScannerScansForValue
        {
            get => ObservationApiContext.Settings.ScanForValue;
            set => ObservationApiContext.Settings.ScanForValue = value;
        }

        /// <summary>
        /// Returns the barcode scan intent action to be read from the application context info
        /// </summary>
        public string BarcodeScanIntentAction
        {
            get => ObservationApiContext.Settings.ScanIntentAction;
        }

        /// <summary>
        /// Returns the barcode scan intent extra barcode value to be read from the application context info
        /// </summary>
        public string BarcodeScanIntentExtraBarcode
        {
            get => ObservationApiContext.Settings.ScanIntentExtraBarcode;
        }

        /// <summary>
        /// Returns true if a bluetooth device is configured and it's not connected
        /// In that case platform specific client logic can show the connect menu item
        /// </summary>
        public bool ShowConnectMenuItem
        {
            get
            {
                // ActiveBluetoothView is dereferenced without a null check here, so a view must be
                // active before this property is read.
                if (!ActiveBluetoothView.IsConnected && !string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the current active bluetooth view
        /// </summary>
        public virtual IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView { get; }

        /// <summary>
        /// Returns the text for the bluetooth device selector menu item
        /// </summary>
        public string OpenBluetoothDeviceSelectorMenuItemText
        {
            get
            {
                if (ActiveBluetoothView?.ConnectedDevice == null)
                {
                    return "Select bluetooth device";
                }
                return $"Connected with '{ActiveBluetoothView.ConnectedDevice.BluetoothName}'";
            }
        }

        /// <summary>
        /// Returns the connect menu item text for the currently configured device
        /// </summary>
        /// <param name="deviceName">The name of the currently configured device</param>
        /// <returns></returns>
        public string GetConnectLastDeviceMenuItemText(string deviceName)
        {
            return $"Connect '{deviceName}'";
        }


        /// <summary>
        /// On this event let platform specific code do its thing
        /// </summary>
        /// <param name="view"></param>
        public void OnSelectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view)
        {
            // The null check happens even though the connect path below does not use the view.
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            view.OpenBluetoothDeviceSelectorDialog();
        }

        /// <summary>
        /// On this event connect to the configured device
        /// </summary>
        /// <param name="view"></param>
        public void OnConnectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            ConnectBluetoothScanner();
        }

        public ObservationBluetoothDevice GetConnectedBluetoothDevice()
        {
            return ActiveBluetoothView?.ConnectedDevice;
        }

        /// <summary>
        /// Attempts to reconnect a <see cref="ObservationBluetoothDevice"/> on app start
        /// based on the settings saved in <see cref="ObservationApiContext.Settings"/>
        /// </summary>
        public void AutoConnectLastBluetoothScannerIfNeeded()
        {
            // A reconnect is tried only if the last recorded attempt succeeded. After a failed
            // connect, OnBluetoothDeviceConnectFailed stores false, so auto-connect stops until a
            // connect succeeds.
            if (ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess && !ActiveBluetoothView.IsConnected)
            {
                ConnectBluetoothScanner();
            }
        }

        /// <summary>
        /// Connects the configured bluetooth scanner
        /// based on the settings saved in <see cref="ObservationApiContext.Settings"/>
        /// </summary>
        public void ConnectBluetoothScanner()
        {
            // Nothing happens when no scanner MAC address is configured or Bluetooth is disabled
            // in the settings.
            if (!string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress) && ObservationApiContext.Settings.IsBluetoothEnabled)
            {
                // Any existing or pending connection is torn down first, so that only one connect
                // is active on the view at a time.
                DisconnectBluetoothScanner();
                ActiveBluetoothView.ConnectDevice(SelectedBluetoothScannerMacAddress);
            }
        }

        public void DisconnectBluetoothScanner()
        {
            if (ActiveBluetoothView.IsConnected || ActiveBluetoothView.IsConnecting)
            {
                ActiveBluetoothView.DisconnectDevice();
            }
        }

        public void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice observationBluetoothDevice, string reason)
        {
            // This exact reason string marks a disconnect the app asked for. Any other reason
            // counts as unexpected and shows an error.
            var reconnectRequested = reason == "Disconnect requested";

            if (!reconnectRequested)
            {
                // The reconnect button is offered only when a scanner address is configured. A
                // null action text hides the button, but the callback is still passed.
                var showReconnectButtonAction = SelectedBluetoothScannerMacAddress != null;
                ShowBluetoothErrorMessage(
                    "Bluetooth device disconnected unexpectingly",
                    showReconnectButtonAction ? "Reconnect" : null,
                    () => { ConnectBluetoothScanner(); });
            }

            OnBluetoothDeviceDisconnectedImpl();
        }

        public void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice observationBluetoothDevice)
        {
            var message = $"Could not connect to bluetooth device '{observationBluetoothDevice.BluetoothName}'";
            var showRetryButtonAction = SelectedBluetoothScannerMacAddress != null;
            ShowBluetoothErrorMessage(
                message,
                showRetryButtonAction ? "Retry" : null,
                () => { ConnectBluetoothScanner(); });

            // This flag stops AutoConnectLastBluetoothScannerIfNeeded from retrying after a
            // failure.
            ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess = false;
        }

        public void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            // On this event handle platform specific logic
            OnBluetoothDeviceConnectedImpl(observationBluetoothDevice);
            // This is set after the platform handler runs. If the handler throws, success is not
            // recorded.
            ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess = true;
        }


        /// <summary>
        /// The default hooks do nothing. Platform presenters override them to forward to their
        /// views.
        /// </summary>
        protected virtual void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction) { }
        protected virtual void OnBluetoothDeviceDisconnectedImpl() { }
        protected virtual void OnBluetoothDeviceConnectedImpl(ObservationBluetoothDevice device) { }
        public virtual void OnBarcodeReceivedFromIntent(string barcode){}
        public virtual void OnBluetoothDeviceValueReceived(string value) { }
        public virtual void OnPropertyValueScanned(string scannedValue) { }
    }
}
