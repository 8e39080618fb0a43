using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using ZXing.Mobile;
using Android.Util;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
	/// <summary>
	/// Class to manage bluetooth connection in CameraAndBluetoothScanActivity.
	/// </summary>
	public partial class CameraAndBluetoothScanManager :
		IHasBluetoothDeviceSelectorOptionView,
		IBluetoothDeviceActivity
	{
		private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";

		private bool IsStateAlreadySaved { get; set; }
		public bool IsBoundToBluetoothService { get; set; }

		/// <summary>
		/// Reads through the binder only when bound; otherwise null, since the binder may not exist
		/// yet.
		/// </summary>
		public ObservationBluetoothDevice ConnectedDevice => IsBoundToBluetoothService
				? BluetoothDeviceService.ConnectedDevice
				: null;
		public bool IsConnected => IsBoundToBluetoothService && BluetoothDeviceService.IsConnected;
		public bool IsConnecting => IsBoundToBluetoothService && BluetoothDeviceService.IsConnecting;

		public BluetoothDeviceService.BluetoothDeviceServiceBinder BluetoothDeviceServiceBinder { get; set; }
		private BluetoothDeviceServiceConnection BluetoothServiceConnection { get; set; }
		private BluetoothDeviceService BluetoothDeviceService => BluetoothDeviceServiceBinder
				.GetBluetoothDeviceService();
		private BluetoothDeviceServiceBroadcastReceiver BluetoothDeviceReceiver { get; set; }
		private BarcodeIntentReceiver BarcodeIntentReceiver { get; set; }
		private bool PendingBluetoothDeviceSelectorDialog { get; set; }

		// References to the android activity.
		private IBluetoothPresenter Presenter { get; set; }
		/// <summary>
		/// Held weakly so this manager does not keep a destroyed activity alive; every use must
		/// tolerate a null Activity.
		/// </summary>
		private System.WeakReference<CameraAndBluetoothScanActivity> WeakActivity { get; }
		private CameraAndBluetoothScanActivity Activity
		{
			get
			{
				CameraAndBluetoothScanActivity target;
				if (WeakActivity != null && WeakActivity.TryGetTarget(out target))
					return target;
				return null;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="activity"></param>
		public CameraAndBluetoothScanManager(CameraAndBluetoothScanActivity activity)
		{
			WeakActivity = new System.WeakReference<CameraAndBluetoothScanActivity>(activity);
			BindBluetoothService();
		}

		/// <summary>
		/// Method that implements abstract activity on pause method.
		/// </summary>
		public void OnPause()
		{
			// Set once the activity pauses, so any dialog requested after this is deferred until
			// resume rather than shown on a saved fragment manager.
			IsStateAlreadySaved = true;
		}

		/// <summary>
		/// Method that implements abstract activity on resume method.
		/// </summary>
		public void OnResume()
		{
			IsStateAlreadySaved = false;

			// A selector dialog requested while paused is shown here, and the flag is cleared so
			// it shows only once.
			if (PendingBluetoothDeviceSelectorDialog)
			{
				ShowBluetoothSelectorDialog();
				PendingBluetoothDeviceSelectorDialog = false;
			}
		}


		/// <summary>
		/// Method that triggers when the option menu is created.  This will add the bluetooth option menu
		/// and setup bluetooth.
		/// </summary>
		/// <param name="menu"></param>
		/// <param name="presenter"></param>
		public void OnCreateOptionsMenu(IMenu menu, IBluetoothPresenter presenter)
		{
			Presenter = presenter;
			CameraAndBluetoothScanMenuBuilder.CreateMenu(menu, presenter);
			// Bluetooth setup happens only after the presenter is stored, since later handlers
			// read Presenter.
			SetupBluetooth();
		}

		/// <summary>
		/// Handles the OptionMenu item select event.
		/// </summary>
		/// <param name="item"></param>
		public void OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case CameraAndBluetoothScanMenuBuilder.MenuItemSelectDevice:
					Presenter.OnSelectBluetoothDeviceClicked(this);

					break;

				case CameraAndBluetoothScanMenuBuilder.MenuItemConnectLastDevice:
					Presenter.OnConnectBluetoothDeviceClicked(this);

					break;
				case CameraAndBluetoothScanMenuBuilder.MenuItemIdCameraScan:

					// Runs on a worker thread so the camera scan and its await do not block the
					// menu callback.
					Task.Run(ScanForFilter);
					break;
			}
		}

		/// <summary>
		/// Method that opens the bluetooth device selector dialog.
		/// </summary>
		public void OpenBluetoothDeviceSelectorDialog()
		{
			BluetoothHelper.CheckBluetoothEnabled(
				Activity,
				() =>
				{
					ShowBluetoothSelectorDialog();
				});
		}

		/// <summary>
		/// Show bluetooth error message via snackbar.
		/// </summary>
		/// <param name="message">The error message to display.</param>
		/// <param name="actionText">The action text to display.</param>
		/// <param name="buttonAction"></param>
		public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
		{
			// No snackbar is shown when the activity or its parent view is gone.
			if (Activity?.ErrorMessageParentView != null)
			{
				Activity.RunOnUiThread(() =>
				{
					SnackbarFactory
						.MakeSnackbar(Activity.ErrorMessageParentView, message, actionText, buttonAction)
						.Show();
				});
			}
		}

		/// <summary>
		/// Method that connects the specified mac address device using bluetooth.
		/// </summary>
		/// <param name="macAddress"></param>
		public void ConnectDevice(string macAddress)
		{
			// When not yet bound, this call only starts binding and returns; the requested address
			// is not connected by this call.
			if (!IsBoundToBluetoothService)
			{
				BindBluetoothService();
				return;
			}

			BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectDevice(macAddress);
		}

		public void ConnectCurrentDevice()
		{
			ConnectDevice(Presenter.SelectedBluetoothScannerMacAddress);
		}

		public void DisconnectDevice()
		{
			if (!IsBoundToBluetoothService)
			{
				return;
			}

			// Disconnects the device only when connected, but always unbinds and clears the
			// connection so a later bind creates a fresh one.
			if (IsConnected)
			{
				BluetoothDeviceServiceBinder.GetBluetoothDeviceService().DisconnectDevice();
			}

			// Runs before the flag is cleared so BindBluetoothService can bind again afterwards.
			Activity?.UnbindService(BluetoothServiceConnection);

			IsBoundToBluetoothService = false;
			BluetoothServiceConnection = null;
		}

		/// <summary>
		/// Handles the selected device event from the bluetooth device selector dialog.
		/// </summary>
		public void OnBluetoothDeviceSelectorDialogDeviceSelected()
		{
			Presenter.ConnectBluetoothScanner();
		}

		public void OnPropertyValueScanned(string scannedValue)
		{
			Activity?.OnBluetoothScanResult(scannedValue);
		}

		/// <summary>
		/// Shows the bluetooth device selector dialog.
		/// </summary>
		private void ShowBluetoothSelectorDialog()
		{
			// Fragment transactions after the state is saved would be lost or rejected, so the
			// request is remembered and replayed in OnResume.
			if (IsStateAlreadySaved)
			{
				PendingBluetoothDeviceSelectorDialog = true;
				return;
			}

			BluetoothDeviceSelectorDialogFragment
				.GetInstance(Presenter.GetConnectedBluetoothDevice())
				.Show(Activity.SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
		}

		/// <summary>
		/// Binds the bluetooth service.
		/// </summary>
		private void BindBluetoothService()
		{
			// Guards against binding twice while already bound.
			if (IsBoundToBluetoothService)
			{
				return;
			}

			Intent intent = new Intent(Activity, typeof(BluetoothDeviceService));
			BluetoothServiceConnection = new BluetoothDeviceServiceConnection(this);
			// AutoCreate starts the service if it is not running, so binding alone brings it up.
			Activity?.BindService(intent, BluetoothServiceConnection, Bind.AutoCreate);
		}
		/// <summary>
		/// Method that triggers when we scan the QR code.
		/// </summary>
		/// <returns></returns>
		private async Task ScanForFilter()
		{
#pragma warning disable CS0618 // Type or member is obsolete
			// Must run before a scanner is created; it uses the activity's application, so
			// Activity must still be alive here.
			ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);
#pragma warning restore CS0618 // Type or member is obsolete

			var scanner = new MobileBarcodeScanner();

			//Start scanning
			var result = await scanner.Scan();
			// A null result is treated as a cancelled scan and nothing is passed on.
			if (result == null)
				return;
			Activity?.OnBluetoothScanResult(result.Text);


		}
		/// <summary>
		/// Method that triggers when the bluetooth device is connected.
		/// </summary>
		/// <param name="device"></param>
		private void OnBluetoothDeviceConnected(ObservationBluetoothDevice device)
		{
			// Service callbacks may arrive off the UI thread, so presenter calls are marshalled to
			// it; if the activity is gone the event is dropped.
			Activity?.RunOnUiThread(() =>
			{
				Presenter.OnBluetoothDeviceConnected(device);
			});
		}

		/// <summary>
		/// Called when the bluetooth device connect fails.
		/// </summary>
		/// <param name="device">The observation bluetooth device.</param>
		/// <param name="message">The exception message.</param>
		private void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice device, string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				Presenter.OnBluetoothDeviceConnectFailed(device);
			});
		}

		/// <summary>
		/// Called when the bluetooth device is disconnected.
		/// </summary>
		/// <param name="device">The observation bluetooth device.</param>
		/// <param name="reason">The reason.</param>
		private void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice device, string reason)
		{
			Activity?.RunOnUiThread(() =>
			{
				Presenter.OnBluetoothDeviceDisconnected(device, reason);
			});
		}

		/// <summary>
		/// Called when the device value is received.
		/// </summary>
		/// <param name="device">The observation bluetooth device.</param>
		/// <param name="scannedValue">The scanned value.</param>
		private void OnBluetoothDeviceValueReceived(ObservationBluetoothDevice device, string scannedValue)
		{
			Activity?.RunOnUiThread(() =>
			{
				Presenter.OnBluetoothDeviceValueReceived(scannedValue);
			});
		}
	}
}
