/*
 * Lets the user capture a latitude/longitude value from the device location and shows it on a map
 * and as a readable place name. The update button toggles between starting and cancelling location
 * updates. Starting needs location permission and an enabled GPS or network provider. Fixes are
 * then collected until one meets the accuracy limit or a timeout picks the best fix seen. An
 * accepted fix goes through UpdateValueContainerWithLocation, which stops updates, redraws the map
 * and label through AfterGpsUpdated and notifies listeners. The map is created asynchronously, and
 * OnMapReady draws any value already present.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
	using System;
	using System.Linq;
	using Android;
	using Android.App;
	using Android.Gms.Maps;
	using Android.Gms.Maps.Model;
	using Android.Views;
	using Android.Widget;
	using Core;
	using Core.Droid;
	using Core.Logging;
	using Core.Models;
	using Helpers;
	using Xamarin.Essentials;
	using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;

	public class GpsView : ValueContainerViewBase, IOnMapReadyCallback
	{
		// ReSharper disable once ActionIsNotLambda
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private static readonly string[] RequiredLocationPermissions = new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation };

		// View elements
		private TextView _textView;
		private readonly Button _updateButton;

		private Android.Content.Context _context;

		private LocationHelper _locationHelper;
		private GoogleMap _map;

		private System.Timers.Timer _timer;
		private Android.Locations.Location _lastBestLocation;
		/// <summary>
		/// Largest acceptable fix accuracy, compared against Location.Accuracy. It comes from the
		/// property's GPS constraint, or is 50 when none is set.
		/// </summary>
		private decimal _desiredAccuracy;

		private Button clearGpsButton;
		private Button setGpsButton;

		public GpsView(Android.Content.Context context, Core.Interfaces.IPropertyViewModel property) : base(context, property)
		{
			var view = LayoutInflater.From(this.Context)
				.Inflate(Resource.Layout.PropertyGpsView, this, true);

			_context = context;

			if (this.Property.Constraints is GpsConstraints gpsConstraints && gpsConstraints.Accuracy.HasValue)
			{
				_desiredAccuracy = gpsConstraints.Accuracy.Value;
			}
			else
			{
				_desiredAccuracy = 50.0M;
			}

			// Same view as setGpsButton. Its text switches to "Cancel" while updating and back to
			// "Update" when stopped.
			_updateButton = view.FindViewById<Button>(Resource.Id.btnGpsUpdate);
			this.InitializeButtons(view);

			this.MainView = view;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.clearGpsButton != null)
				{
					this.clearGpsButton.Click -= this.ClearGpsButtonOnClick;
				}

				if (this.setGpsButton != null)
				{
					this.setGpsButton.Click -= this.SetGpsButtonOnClick;
				}

				if (_locationHelper != null)
				{
					_locationHelper.OnLocationResult -= OnLocationResult;
					_locationHelper.StopRequestingLocationUpdates();
				}

				_timer?.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitMap()
		{
			// The map is hosted only when the callback is an AndroidX fragment. Otherwise _map
			// stays null, and every map use below checks for that.
			if (Callback is AndroidX.Fragment.App.Fragment callback)
			{
				// Reusing the fragment tagged "map" avoids adding a second map when the view is
				// initialised again. GetMapAsync later calls OnMapReady on this view.
				var mapFragment = callback.ChildFragmentManager.FindFragmentByTag("map") as SupportMapFragment;
				if (mapFragment == null)
				{
					// New instance
					var mapOptions = new GoogleMapOptions()
						.InvokeMapType(GoogleMap.MapTypeNormal)
						.InvokeZoomControlsEnabled(false)
						.InvokeCompassEnabled(true);

					var fragTx = callback.ChildFragmentManager.BeginTransaction();
					mapFragment = SupportMapFragment.NewInstance(mapOptions);
					fragTx.Add(Resource.Id.map, mapFragment, "map");
					fragTx.Commit();
				}

				mapFragment.GetMapAsync(this);
			}
		}

		public override View RequestsFocusInDialogView => null;

		protected override void InitializeForValueContainerImpl()
		{
			InitMap();
		}

		/// <summary>
		/// A location value is stored as soon as a fix is accepted, so saving only has to stop any
		/// running update.
		/// </summary>
		protected override void UpdateValueContainerImpl()
		{
			StopUpdatingLocations();
		}

		private void InitializeButtons(View propertyGpsView)
		{
			this.clearGpsButton = propertyGpsView.FindViewById<Button>(Resource.Id.btnGpsClear);
			this.clearGpsButton.Click += this.ClearGpsButtonOnClick;

			this.setGpsButton = propertyGpsView.FindViewById<Button>(Resource.Id.btnGpsUpdate);
			this.setGpsButton.Click += this.SetGpsButtonOnClick;
		}

		private void ClearGpsButtonOnClick(object sender, EventArgs eventArgs)
		{
			MutableValueContainer.ClearCurrentValue();
			StopUpdatingLocations();
			AfterGpsUpdated();
			this.ExecuteOnValueContainerUpdated();
		}

		private void SetGpsButtonOnClick(object sender, EventArgs eventArgs)
		{
			// A second press while updates are running acts as cancel.
			if (_locationHelper != null && _locationHelper.IsUpdatingLocation())
			{
				StopUpdatingLocations();
				return;
			}

			ObsApiPermissionsChecker.CheckRequiredRuntimePermissions(
				this.Callback as AndroidX.Fragment.App.Fragment,
				() => { this.StartUpdatingLocations(); },
				RequiredLocationPermissions);
		}

		/// <summary>
		/// Redraws the map marker and the label from the stored value, then validates it. A failed
		/// validation overwrites the label with the message in red.
		/// </summary>
		private void AfterGpsUpdated()
		{
			_map?.Clear();
			_textView = this.MainView.FindViewById<TextView>(Resource.Id.tvGpsLabel);

			if (HasCurrentValue)
			{
				var valueContainer = this.MutableValueContainer.ValueContainer;
				// Placeholder until DisplayGpsMessage replaces it with a place name or the
				// coordinates. If the reverse lookup returns no addresses, the placeholder stays.
				this._textView.Text = "Getting location info...";
				var position = new LatLng(valueContainer.Latitude.Value, valueContainer.Longitude.Value);
				if (_map != null)
				{
					_map.AddMarker(new MarkerOptions()
						.SetPosition(position)
						.SetTitle("Currently set location"));
					_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(position, 18));
				}

				this.DisplayGpsMessage(valueContainer);
			}
			else
			{
				_textView.Text = string.Empty;
			}

			string message;
			if (!Core.Views.ValueContainerViewHelper.ValueContainerChanged(this.GetObservationApiContext(), this.MutableValueContainer, this.Property, out message))
			{
				this._textView.SetTextColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(base.Context, Resource.Color.red)));
				this._textView.Text = message;
			}
			else
			{
				this._textView.SetTextColor(Android.Graphics.Color.Black);
			}
		}

		private void DisplayGpsMessage(IValueContainer valueContainer)
		{
			if (!this.MutableValueContainer.HasErrors && valueContainer != null)
			{
				if (this.IsOnline())
				{
					try
					{
						var addresses = new Android.Locations.Geocoder(_context).GetFromLocation(
							valueContainer.Latitude.Value, valueContainer.Longitude.Value, 1);

						if (addresses.Any())
						{
							var address = addresses.ElementAt(0);
							// Joins only the non-empty address parts. For example, a street, a
							// town and a country with blank sublocality and admin area become
							// "Street, Town, Country".
							var parts = new[] { address.Thoroughfare, address.Locality, address.SubLocality, address.AdminArea, address.CountryName }.Where(s => !string.IsNullOrEmpty(s));
							var display = string.Join(", ", parts);
							this._textView.Text = display;
						}
					}
					catch (Exception ex)
					{
						// A failed reverse lookup is logged and falls back to showing the
						// coordinates.
						Log.Error(m => m.Invoke(ex.Message), ex);
						DisplayCoordinates(valueContainer);
					}
				}
				else
				{
					//Offline
					DisplayCoordinates(valueContainer);
				}
			}
		}

		private void DisplayCoordinates(IValueContainer valueContainer)
		{
			// Uses the callback's display formatting when a callback is set, otherwise the
			// container's own value string, always read from the current mutable container.
			var callback = this.Callback;
			valueContainer = MutableValueContainer.ValueContainer;
			var displayValue = valueContainer.ToValueString();
			if (callback != null)
			{
				displayValue = callback.GetValueContainerDisplayValue(Property, valueContainer);
			}

			this._textView.Text = displayValue;
		}

		protected override EditText GetEditText() { return null; }

		public void StartUpdatingLocations()
		{
			var locationManager = (Android.Locations.LocationManager)_context.GetSystemService(Android.Content.Context.LocationService);

			// Either provider being enabled is enough. With both off, a dialog asks the user to
			// turn location on.
			if (locationManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider) || locationManager.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider))
			{
				_locationHelper = new LocationHelper(_context);
				_updateButton.Text = "Cancel";

				_locationHelper.OnLocationResult += OnLocationResult;
				// The timer starts before the request, so a request that never yields an accepted
				// fix still ends after the GPS timeout.
				this.StartTimer();
				_locationHelper.RequestLocation();

				_textView = this.MainView.FindViewById<TextView>(Resource.Id.tvGpsLabel);
				_textView.Text = "Updating...";
				if (_map != null)
				{
					_map.Clear();
					_map.MyLocationEnabled = true;
				}
			}
			else
			{
				this.ShowErrorDialog();
			}
		}

		/// <summary>
		/// Keeps the most accurate fix so far for the timeout path and stores a fix at once when it
		/// is within the limit. With a limit of 50, a fix of 80 becomes the best; a later fix of 40
		/// replaces it and is stored.
		/// </summary>
		private void OnLocationResult(Android.Locations.Location location)
		{
			if (_lastBestLocation == null || (location.Accuracy < _lastBestLocation.Accuracy))
			{
				_lastBestLocation = location;
			}

			if ((decimal)location.Accuracy <= _desiredAccuracy)
			{
				this.UpdateValueContainerWithLocation(location);
			}
		}

		private void StopUpdatingLocations()
		{
			// The helper, button text, label and best fix are reset only when a request was
			// running, so repeated calls leave those alone.
			if (_map != null) _map.MyLocationEnabled = false;
			if (_timer != null) _timer.Dispose();
			if (_locationHelper != null)
			{
				_locationHelper.StopRequestingLocationUpdates();
				_updateButton.Text = "Update";
				_locationHelper = null;
				_textView.Text = string.Empty;
				_lastBestLocation = null;
			}
		}

		private void ShowErrorDialog()
		{
			var alert = new AlertDialog.Builder(_context);
			alert.SetTitle("Location");
			alert.SetMessage("Location Service is turned off on your device. Please turn on Location Service.");

			alert.SetPositiveButton("Ok", (sender, args) => { });
			alert.Show();
		}

		public void OnMapReady(GoogleMap googleMap)
		{
			_map = googleMap;
			this.AfterGpsUpdated();
		}

		private bool IsOnline()
		{
			return ObservationApiContextManager.Instance.GetDefaultContext().Settings.IsOnline;
		}

		private void StartTimer()
		{
			var context = ObservationApiContextManager.Instance.GetDefaultContext();
			_timer = new System.Timers.Timer();
			_timer.Interval = context.Settings.GpsTimeout.TotalMilliseconds;
			_timer.Elapsed += this.OnTimedEvent;
			_timer.AutoReset = false;
			_timer.Enabled = true;
		}

		/// <summary>
		/// Elapsed runs on a thread-pool thread, so view and value changes are posted to the UI
		/// thread. If any fix arrived, the best one is stored even though it missed the accuracy
		/// limit; otherwise updates just stop. If the context is not an Activity, only the timer is
		/// disposed.
		/// </summary>
		private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
		{
			_timer.Dispose();
			_timer = null;

			if (this.Context is Activity activity)
			{
				if (_lastBestLocation != null)
				{
					// Cannot update from background threads
					activity.RunOnUiThread(
						() =>
						{
							this.UpdateValueContainerWithLocation(_lastBestLocation);
						});

					return;
				}

				activity.RunOnUiThread(() => { this.StopUpdatingLocations(); });
			}
		}

		/// <summary>
		/// Order matters here. StopUpdatingLocations blanks the label and drops the best fix, so
		/// AfterGpsUpdated must run afterwards to draw the new value, and listeners are told last.
		/// </summary>
		private void UpdateValueContainerWithLocation(Android.Locations.Location location)
		{
			var newContainer = new ValueContainer()
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude
			};

			this.MutableValueContainer.UpdateCurrentValue(newContainer);
			this.StopUpdatingLocations();
			this.AfterGpsUpdated();
			this.ExecuteOnValueContainerUpdated();
		}
	}
}
