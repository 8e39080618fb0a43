// Stand-in for the Android host (Mono.Android): Android.Bluetooth.Bond, a device's pairing state.
namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }
}
