// Stand-in for the Android host (Mono.Android): Android.Locations.Location, one fix of the stand-in GPS.
using System;

namespace Android.Locations
{
    public partial class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
            // Stamps the current time; Android's constructor leaves Time at 0 until it is set.
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public Location(Location other) : this(other?.Provider)
        {
            if (other != null)
            {
                Latitude = other.Latitude;
                Longitude = other.Longitude;
                Accuracy = other.Accuracy;
                Altitude = other.Altitude;
                Time = other.Time;
            }
        }

        public string Provider { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; set; }

        public bool HasAccuracy => Accuracy > 0;

        public double Altitude { get; set; }

        public long Time { get; set; }

        public override string ToString()
        {
            return "Location[" + Provider + " " + Latitude + "," + Longitude + " acc=" + Accuracy + "]";
        }
    }
}
