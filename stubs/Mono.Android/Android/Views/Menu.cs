// Stand-in for the Android host (Mono.Android): a plain in-memory menu (the concrete IMenu/ISubMenu behind
// options menus, popup menus and action modes). Items are kept sorted by their order.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public partial class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        public Menu()
        {
        }

        public Menu(Context context)
        {
            Context = context;
        }

        /// <summary>The context the menu belongs to (for resource titles and action views).</summary>
        public Context Context { get; set; }

        /// <summary>Resolves a string resource id to text; the host sets it (default: the number).</summary>
        public static Func<Context, int, string> ResourceStringResolver = (context, resId) => resId.ToString();

        /// <summary>Raised after the menu changed (item added, removed, cleared).</summary>
        public event EventHandler Changed;

        /// <summary>Raised when Close() is called.</summary>
        public event EventHandler Closed;

        /// <summary>The items in display order (a copy).</summary>
        public IReadOnlyList<MenuItem> Items => items.ToArray();

        public virtual int Size() => items.Count;

        public virtual IMenuItem GetItem(int index) => index >= 0 && index < items.Count ? items[index] : null;

        public virtual IMenuItem FindItem(int id)
        {
            foreach (var item in items)
            {
                if (item.ItemId == id)
                {
                    return item;
                }

                if (item.SubMenu?.FindItem(id) is IMenuItem inner)
                {
                    return inner;
                }
            }

            return null;
        }

        public virtual IMenuItem Add(string title) => Add(0, 0, 0, title);

        public virtual IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);

        public virtual IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, ResourceStringResolver(Context, titleRes));

        public virtual IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            Insert(item);
            return item;
        }

        /// <summary>Adds an item made elsewhere (by a menu inflater).</summary>
        public virtual void Insert(MenuItem item)
        {
            int at = items.Count;
            while (at > 0 && items[at - 1].Order > item.Order)
            {
                at--;
            }

            items.Insert(at, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public virtual ISubMenu AddSubMenu(string title) => AddSubMenu(0, 0, 0, title);

        public virtual ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItem)Add(groupId, itemId, order, title);
            var sub = new SubMenu(Context, item);
            item.SubMenuInternal = sub;
            return sub;
        }

        public virtual void RemoveItem(int id)
        {
            if (items.RemoveAll(i => i.ItemId == id) > 0)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void RemoveGroup(int groupId)
        {
            if (items.RemoveAll(i => i.GroupId == groupId) > 0)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Clear()
        {
            items.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool HasVisibleItems => items.Any(i => i.IsVisible);

        public virtual void SetGroupVisible(int group, bool visible)
        {
            foreach (var i in items.Where(i => i.GroupId == group))
            {
                i.SetVisible(visible);
            }
        }

        public virtual void SetGroupEnabled(int group, bool enabled)
        {
            foreach (var i in items.Where(i => i.GroupId == group))
            {
                i.SetEnabled(enabled);
            }
        }

        public virtual void SetGroupCheckable(int group, bool checkable, bool exclusive)
        {
            foreach (var i in items.Where(i => i.GroupId == group))
            {
                i.SetCheckable(checkable);
            }
        }

        /// <summary>Runs the item's own click listener; the caller (activity/popup) dispatches it further.</summary>
        public virtual bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            return FindItem(id) is MenuItem item && item.Invoke();
        }

        public override string ToString() => "Menu[" + string.Join(", ", items.Select(i => i.Title)) + "]";
    }

    /// <summary>A plain sub-menu: a menu with the item that opens it.</summary>
    public partial class SubMenu : Menu, ISubMenu
    {
        public SubMenu(Context context, IMenuItem item) : base(context)
        {
            Item = item;
        }

        public virtual IMenuItem Item { get; }

        public virtual string HeaderTitle { get; private set; }

        public virtual ISubMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        public virtual ISubMenu SetIcon(int iconRes)
        {
            Item?.SetIcon(iconRes);
            return this;
        }

        public virtual void ClearHeader()
        {
            HeaderTitle = null;
        }
    }
}
