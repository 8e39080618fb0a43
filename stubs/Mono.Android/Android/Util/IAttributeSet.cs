// Stand-in for the Android host (Mono.Android): Android.Util.IAttributeSet, the attributes of a view element in a
// layout XML. The layout inflater passes its own implementation; AttributeCount/GetAttributeName/GetAttributeValue
// give the raw name="value" pairs (names with their prefix, e.g. "android:text"). (Not an IJavaObject here,
// so any plain class can implement it.)
namespace Android.Util
{
    public partial interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}
