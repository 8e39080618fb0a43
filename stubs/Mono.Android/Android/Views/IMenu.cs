// Stand-in for the Android host (Mono.Android): Android.Views.IMenu, a menu of items (options menu, popup menu, action mode menu).
namespace Android.Views
{
    public partial interface IMenu
    {
        /// <summary>
        /// Only part of Android's menu interface is declared in this stub; shortcut members such as
        /// PerformShortcut are absent.
        /// </summary>
        int Size();

        IMenuItem GetItem(int index);

        IMenuItem FindItem(int id);

        IMenuItem Add(string title);

        IMenuItem Add(int titleRes);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(int groupId, int itemId, int order, int titleRes);

        ISubMenu AddSubMenu(string title);

        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);

        void RemoveItem(int id);

        void RemoveGroup(int groupId);

        void Clear();

        void Close();

        bool HasVisibleItems { get; }

        void SetGroupVisible(int group, bool visible);

        void SetGroupEnabled(int group, bool enabled);

        void SetGroupCheckable(int group, bool checkable, bool exclusive);

        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    public enum MenuPerformFlags
    {
        None = 0,
        PerformNoClose = 1,
        AlwaysOverrideDefaults = 2,
    }
}
