// Stand-in for the Android host (Mono.Android): Android.Util.ComplexUnitType, the unit of a size (TextView.SetTextSize).
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }
}
