// Stand-in for the Android host (Mono.Android): Android.Locations.LocationManager, in front of the stand-in GPS device.
// A test or the console sets a fix with SetStandInLocation; every registered listener gets it (on the main thread
// through Application's host hook) and GetLastKnownLocation returns it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Locations
{
    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";
        public const string FusedProvider = "fused";

        private static readonly object Gate = new object();
        private static readonly List<KeyValuePair<string, ILocationListener>> Listeners = new List<KeyValuePair<string, ILocationListener>>();
        private static Location lastLocation;

        /// <summary>Whether the stand-in device's location service is switched on (both providers).</summary>
        public static bool StandInProvidersEnabled { get; set; } = true;

        public LocationManager()
        {
        }

        /// <summary>The stand-in GPS reports a fix: stored as the last known location and sent to every listener.</summary>
        public static void SetStandInLocation(double latitude, double longitude, float accuracy = 5f)
        {
            var location = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy };
            KeyValuePair<string, ILocationListener>[] listeners;
            lock (Gate)
            {
                lastLocation = location;
                listeners = Listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                var l = listener.Value;
                Application.PostToMainThread(() => l.OnLocationChanged(new Location(location) { Provider = listener.Key }), 0);
            }
        }

        /// <summary>The listeners registered now (for the host/tests).</summary>
        public static int StandInListenerCount
        {
            get { lock (Gate) { return Listeners.Count; } }
        }

        public virtual bool IsProviderEnabled(string provider)
        {
            return StandInProvidersEnabled && (provider == GpsProvider || provider == NetworkProvider || provider == PassiveProvider || provider == FusedProvider);
        }

        public virtual IList<string> GetProviders(bool enabledOnly)
        {
            var all = new List<string> { GpsProvider, NetworkProvider, PassiveProvider };
            return enabledOnly ? all.Where(IsProviderEnabled).ToList() : all;
        }

        public virtual Location GetLastKnownLocation(string provider)
        {
            lock (Gate)
            {
                return lastLocation == null ? null : new Location(lastLocation) { Provider = provider };
            }
        }

        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (listener == null)
            {
                return;
            }

            lock (Gate)
            {
                Listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
            }
        }

        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
        {
            RequestLocationUpdates(provider, minTime, minDistance, listener);
        }

        public virtual void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
        {
            RequestLocationUpdates(provider, 0, 0, listener);
        }

        public virtual void RemoveUpdates(ILocationListener listener)
        {
            lock (Gate)
            {
                Listeners.RemoveAll(l => ReferenceEquals(l.Value, listener));
            }
        }
    }
}
