// Stand-in for the Android host (Mono.Android): Android.Views.ISubMenu, a menu reached from an item of another menu.
namespace Android.Views
{
    public partial interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }

        ISubMenu SetHeaderTitle(string title);

        ISubMenu SetIcon(int iconRes);

        void ClearHeader();
    }
}
