// Stand-in for the Android host (AndroidX.AppCompat): AndroidX.AppCompat.Widget.PopupMenu: a menu anchored to a view.
// Show() records it as the open popup (PopupMenu.Shown); ClickItem() is the user's tap (raises
// MenuItemClick, then dismisses); Dismiss() raises DismissEvent.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public partial class PopupMenu : Java.Lang.Object
    {
        /// <summary>
        /// The static Shown list and the PopupShown event have no counterpart in AndroidX, which
        /// keeps no global record of open popups.
        /// </summary>
        private static readonly System.Collections.Generic.List<PopupMenu> shown = new System.Collections.Generic.List<PopupMenu>();
        private IOnMenuItemClickListener menuItemClickListener;
        private IOnDismissListener dismissListener;

        public PopupMenu(Context context, View anchor) : this(context, anchor, GravityFlags.NoGravity)
        {
        }

        public PopupMenu(Context context, View anchor, GravityFlags gravity)
        {
            Context = context;
            Anchor = anchor;
            Gravity = gravity;
            Menu = new Android.Views.Menu(context);
            MenuInflater = new MenuInflater(context);
        }

        /// <summary>Popups currently showing (the host reads and clicks them).</summary>
        public static System.Collections.Generic.IReadOnlyList<PopupMenu> Shown => shown.ToArray();

        /// <summary>Raised when any popup is shown.</summary>
        public static event EventHandler PopupShown;

        public Context Context { get; }

        public View Anchor { get; }

        public virtual GravityFlags Gravity { get; set; }

        public virtual IMenu Menu { get; }

        public virtual MenuInflater MenuInflater { get; }

        public bool IsShowing { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<DismissEventArgs> DismissEvent;

        public virtual void Inflate(int menuRes)
        {
            MenuInflater.Inflate(menuRes, Menu);
        }

        public virtual void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            menuItemClickListener = listener;
        }

        public virtual void SetOnDismissListener(IOnDismissListener listener)
        {
            dismissListener = listener;
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }

            IsShowing = true;
            shown.Add(this);
            PopupShown?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            shown.Remove(this);
            dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, new DismissEventArgs(this));
        }

        /// <summary>A tap on an item of the open popup: runs the handlers, then closes the popup.</summary>
        public virtual bool ClickItem(IMenuItem item)
        {
            // ClickItem stands in for a tap and is not part of AndroidX's PopupMenu; here the
            // popup closes even when the item is null or disabled.
            bool handled = false;
            if (item != null && item.IsEnabled)
            {
                if (item is MenuItem mi && mi.Invoke())
                {
                    handled = true;
                }
                else if (menuItemClickListener != null)
                {
                    handled = menuItemClickListener.OnMenuItemClick(item);
                }
                else if (MenuItemClick != null)
                {
                    var args = new MenuItemClickEventArgs(true, item);
                    MenuItemClick(this, args);
                    handled = args.Handled;
                }
            }

            Dismiss();
            return handled;
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public interface IOnDismissListener
        {
            void OnDismiss(PopupMenu menu);
        }

        public partial class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public partial class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu)
            {
                Menu = menu;
            }

            public PopupMenu Menu { get; }
        }
    }
}
