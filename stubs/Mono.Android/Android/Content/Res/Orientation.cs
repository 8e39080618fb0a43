// Stand-in for the Android host (Mono.Android): Android.Content.Res.Orientation of the screen configuration.
namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3
    }
}
