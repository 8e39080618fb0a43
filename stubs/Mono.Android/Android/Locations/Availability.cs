// Stand-in for the Android host (Mono.Android): Android.Locations.Availability of a location provider.
namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }
}
