// Stand-in for the Android host (Mono.Android): Android.Resource, the platform's own resource ids (android.R).
namespace Android
{
    public sealed partial class Resource
    {
        public sealed partial class Id
        {
            /// <summary>android.R.id.home: the item id of the action bar's home/up button.</summary>
            public const int Home = 16908332;
            public const int Content = 16908290;
            public const int Text1 = 16908308;
        }

        public sealed partial class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}
