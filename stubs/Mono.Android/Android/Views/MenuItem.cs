// Stand-in for the Android host (Mono.Android): a plain menu item (the concrete IMenuItem), keeping id, title,
// visibility, enabled/checkable/checked state, icon, action view and show-as-action flags.
using System;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        private IMenuItemOnMenuItemClickListener clickListener;

        public MenuItem(Menu menu, int groupId, int itemId, int order, string title)
        {
            Menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title;
        }

        /// <summary>Creates the action view of an item whose menu XML names an actionViewClass or
        /// actionLayout; the host sets it (args: context, class name or null, layout id or 0).</summary>
        public static Func<Context, string, int, View> ActionViewFactory = (context, className, layoutId) => null;

        /// <summary>The menu holding the item.</summary>
        public Menu Menu { get; }

        public virtual int ItemId { get; }
        public virtual int GroupId { get; }
        public virtual int Order { get; }
        public virtual string Title { get; private set; }
        public virtual string TitleCondensed { get; set; }
        public virtual bool IsVisible { get; private set; } = true;
        public virtual bool IsEnabled { get; private set; } = true;
        public virtual bool IsCheckable { get; private set; }
        public virtual bool IsChecked { get; private set; }
        public virtual Drawable Icon { get; private set; }

        /// <summary>The drawable resource id of the icon (0 when none or set as a drawable).</summary>
        public virtual int IconResourceId { get; private set; }

        public virtual ShowAsAction ShowAsActionFlags { get; private set; } = ShowAsAction.Never;
        private View actionView;

        public virtual View ActionView => EnsureActionView();

        /// <summary>The class name of the action view (from menu XML), created lazily.</summary>
        public string ActionViewClass { get; set; }

        /// <summary>The layout of the action view (from menu XML), created lazily.</summary>
        public int ActionLayout { get; set; }

        public virtual bool IsActionViewExpanded { get; private set; }
        public virtual Intent Intent { get; private set; }
        internal ISubMenu SubMenuInternal { get; set; }
        public virtual bool HasSubMenu => SubMenuInternal != null;
        public virtual ISubMenu SubMenu => SubMenuInternal;

        public virtual IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public virtual IMenuItem SetTitle(int titleRes) => SetTitle(Menu.ResourceStringResolver(Menu?.Context, titleRes));

        public virtual IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public virtual IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public virtual IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public virtual IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public virtual IMenuItem SetIcon(int iconRes)
        {
            IconResourceId = iconRes;
            Icon = iconRes == 0 ? null : new ResourceDrawable(iconRes);
            return this;
        }

        public virtual IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            IconResourceId = icon is ResourceDrawable rd ? rd.ResourceId : 0;
            return this;
        }

        public virtual IMenuItem SetActionView(View view)
        {
            actionView = view;
            return this;
        }

        public virtual IMenuItem SetActionView(int resId)
        {
            ActionLayout = resId;
            actionView = ActionViewFactory(Menu?.Context, null, resId);
            return this;
        }

        /// <summary>Creates the action view named by ActionViewClass/ActionLayout if not yet made.</summary>
        public View EnsureActionView()
        {
            if (actionView == null && (ActionViewClass != null || ActionLayout != 0))
            {
                actionView = ActionViewFactory(Menu?.Context, ActionViewClass, ActionLayout);
            }

            return actionView;
        }

        public virtual bool ExpandActionView()
        {
            if (EnsureActionView() == null)
            {
                return false;
            }

            IsActionViewExpanded = true;
            return true;
        }

        public virtual bool CollapseActionView()
        {
            if (!IsActionViewExpanded)
            {
                return false;
            }

            IsActionViewExpanded = false;
            return true;
        }

        public virtual void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAsActionFlags = actionEnum;
        }

        public virtual IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum)
        {
            ShowAsActionFlags = actionEnum;
            return this;
        }

        public virtual IMenuItem SetIntent(Intent intent)
        {
            Intent = intent;
            return this;
        }

        public virtual IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            clickListener = menuItemClickListener;
            return this;
        }

        /// <summary>Runs the item's own click listener (true when it handled the click).</summary>
        public virtual bool Invoke()
        {
            return IsEnabled && clickListener != null && clickListener.OnMenuItemClick(this);
        }

        public override string ToString() => Title ?? ItemId.ToString();
    }
}
