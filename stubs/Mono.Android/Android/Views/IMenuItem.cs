// Stand-in for the Android host (Mono.Android): Android.Views.IMenuItem, one item of a menu.
using System;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public partial interface IMenuItem
    {
        /// <summary>
        /// Only part of Android's MenuItem members is declared in this stub; the shortcut,
        /// condensed-title and context-menu-info members are absent.
        /// </summary>
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        string Title { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetTitle(int titleRes);

        bool IsVisible { get; }

        IMenuItem SetVisible(bool visible);

        bool IsEnabled { get; }

        IMenuItem SetEnabled(bool enabled);

        bool IsCheckable { get; }

        IMenuItem SetCheckable(bool checkable);

        bool IsChecked { get; }

        IMenuItem SetChecked(bool @checked);

        Drawable Icon { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIcon(Drawable icon);

        View ActionView { get; }

        IMenuItem SetActionView(View view);

        IMenuItem SetActionView(int resId);

        bool IsActionViewExpanded { get; }

        bool ExpandActionView();

        bool CollapseActionView();

        void SetShowAsAction(ShowAsAction actionEnum);

        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);

        bool HasSubMenu { get; }

        ISubMenu SubMenu { get; }

        Android.Content.Intent Intent { get; }

        IMenuItem SetIntent(Android.Content.Intent intent);

        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public partial interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }
}
