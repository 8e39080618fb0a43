using System.Collections.Generic;
using System.Linq;

using Android.Bluetooth;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    /// <summary>
    /// Lists the paired Bluetooth devices. The tapped device becomes the configured scanner and the
    /// host activity is told to connect it.
    /// </summary>
    public class BluetoothDeviceSelectorDialogFragment : DialogFragment, IBluetoothDeviceSelectorDialog
    {
        private const string ArgsConnectedDeviceName = "ArgsConnectedDeviceName";
        private const string ArgsConnectedDeviceMacAddress = "ArgsConnectedDeviceMacAddress";

        private TextView _txtTitle;
        private RecyclerView _devicesRecyclerView;
        private LinearLayoutManager _devicesLayoutManager;
        private BluetoothDeviceManagerRecyclerViewAdapter _devicesRecyclerAdapter;
        private List<BluetoothDevice> _bluetoothDevices;

        /// <summary>
        /// The connected device is kept in the arguments bundle, so it survives a fragment the
        /// system recreates. Null when no device is connected.
        /// </summary>
        private string ConnectedDeviceName => Arguments?.GetString(ArgsConnectedDeviceName);
        private string ConnectedDeviceMacAddress => Arguments?.GetString(ArgsConnectedDeviceMacAddress);

        /// <param name="connected">The device the host is connected with, or null.</param>
        public static BluetoothDeviceSelectorDialogFragment GetInstance(ObservationBluetoothDevice connected)
        {
            var args = new Bundle();
            args.PutString(ArgsConnectedDeviceName, connected?.BluetoothName);
            args.PutString(ArgsConnectedDeviceMacAddress, connected?.MacAddress);

            return new BluetoothDeviceSelectorDialogFragment()
            {
                Arguments = args
            };
        }

        /// <summary>
        /// The host connects the chosen device (IHasBluetoothDeviceSelectorOptionView
        /// .OnBluetoothDeviceSelectorDialogDeviceSelected). A CameraAndBluetoothScanActivity must
        /// implement the interface itself (forwarding to its CameraAndBluetoothScanManager), since
        /// the dialog can reach only its activity. Null when the activity does not.
        /// </summary>
        private IHasBluetoothDeviceSelectorOptionView Host => Activity as IHasBluetoothDeviceSelectorOptionView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(StyleNoTitle, Theme);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.BluetoothDeviceSelectorDialogView, container, false);

            _devicesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.rvBluetoothDevices);

            // Same wording as the presenters' menu item that opens this dialog.
            _txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtTitle.Text = ConnectedDeviceMacAddress == null
                ? "Select bluetooth device"
                : $"Connected with '{ConnectedDeviceName}'";

            return view;
        }

        /// <summary>
        /// The hosts open this dialog only after BluetoothHelper.CheckBluetoothEnabled, so the
        /// adapter is normally there and on; without it the list is just empty. Only bonded devices
        /// are listed: pairing happens in the system settings.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var btAdapter = BluetoothAdapter.DefaultAdapter;
            _bluetoothDevices = btAdapter != null && btAdapter.IsEnabled
                ? btAdapter.BondedDevices.ToList()
                : new List<BluetoothDevice>();

            _devicesLayoutManager = new LinearLayoutManager(Activity);
            _devicesRecyclerView.SetLayoutManager(_devicesLayoutManager);
            _devicesRecyclerAdapter = new BluetoothDeviceManagerRecyclerViewAdapter(_bluetoothDevices)
            {
                // The connected device, or none (-1)
                SelectedItemIndex = _bluetoothDevices.FindIndex(d => d.Address == ConnectedDeviceMacAddress)
            };

            _devicesRecyclerAdapter.SelectBluetoothDeviceClicked += OnSelectBluetoothDeviceClicked;

            _devicesRecyclerView.SetAdapter(_devicesRecyclerAdapter);
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }

        /// <summary>
        /// The handler is removed so the adapter no longer holds this fragment after it is
        /// destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            if (_devicesRecyclerAdapter != null)
            {
                _devicesRecyclerAdapter.SelectBluetoothDeviceClicked -= OnSelectBluetoothDeviceClicked;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// The presenters connect the scanner stored in the settings (ConnectBluetoothScanner, which
        /// first disconnects the current one), so the address is stored before the host is told.
        /// </summary>
        private void OnSelectBluetoothDeviceClicked(BluetoothDevice device)
        {
            ObservationApiContextManager.Instance.GetDefaultContext().Settings.SelectedBluetoothScannerMacAddress = device.Address;
            Host?.OnBluetoothDeviceSelectorDialogDeviceSelected();

            CloseDialog();
        }

        public void CloseDialog()
        {
            Dismiss();
        }
    }
}
