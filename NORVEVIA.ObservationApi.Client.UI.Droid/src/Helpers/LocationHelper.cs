/*
 * Wraps the platform LocationManager for a single listener, this object. RequestLocation registers
 * it with each provider that is enabled at the time of the call. The platform then calls
 * OnLocationChanged for every fix, and that fix is forwarded to the OnLocationResult subscribers.
 * StopRequestingLocationUpdates unregisters it, and IsUpdatingLocation reports which of the two
 * calls came last.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// Requests position updates from every enabled provider and passes each fix on through
    /// OnLocationResult until StopRequestingLocationUpdates is called.
    /// </summary>
    public class LocationHelper : Java.Lang.Object, ILocationListener
    {
        public delegate void LocationResultDelegate(Location location);

        private readonly LocationManager _locationManager;
        private bool _isUpdatingLocation;

        public LocationHelper(Context context)
        {
            _locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
        }

        public event LocationResultDelegate OnLocationResult;

        public bool IsUpdatingLocation()
        {
            return _isUpdatingLocation;
        }

        /// <summary>
        /// GPS and network fixes both come in; the caller keeps the most accurate one.
        /// </summary>
        public void RequestLocation()
        {
            foreach (var provider in new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider })
            {
                if (_locationManager.IsProviderEnabled(provider))
                {
                    // A minimum time and distance of 0 ask for every fix the provider delivers,
                    // with no throttling.
                    _locationManager.RequestLocationUpdates(provider, 0, 0, this);
                }
            }

            _isUpdatingLocation = true;
        }

        public void StopRequestingLocationUpdates()
        {
            // A single call removes this listener from all providers it was registered with.
            _locationManager.RemoveUpdates(this);
            _isUpdatingLocation = false;
        }

        public void OnLocationChanged(Location location)
        {
            // With no subscriber attached, the fix is dropped.
            OnLocationResult?.Invoke(location);
        }

        public void OnProviderDisabled(string provider)
        {
        }

        /// <summary>
        /// A provider that becomes enabled later is not registered until RequestLocation is called
        /// again.
        /// </summary>
        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
    }
}
