// Stand-in for the Android host (AndroidX.AppCompat): AndroidX.AppCompat.Widget.Toolbar: the app bar (title,
// subtitle, navigation icon, its own menu). SetSupportActionBar makes it the activity's action bar.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace AndroidX.AppCompat.Widget
{
    public partial class Toolbar : ViewGroup
    {
        private IOnMenuItemClickListener menuItemClickListener;
        private Android.Views.Menu menu;

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler NavigationClick;

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public virtual string Title { get; set; }

        public virtual string Subtitle { get; set; }

        public virtual void SetTitle(int resId)
        {
            Title = Android.Views.Menu.ResourceStringResolver(Context, resId);
        }

        public virtual void SetSubtitle(int resId)
        {
            Subtitle = Android.Views.Menu.ResourceStringResolver(Context, resId);
        }

        public virtual Drawable NavigationIcon { get; set; }

        public virtual void SetNavigationIcon(int resId)
        {
            NavigationIcon = resId == 0 ? null : new ResourceDrawable(resId);
        }

        public virtual string NavigationContentDescription { get; set; }

        public virtual Drawable Logo { get; set; }

        public virtual IMenu Menu => menu ??= new Android.Views.Menu(Context);

        public virtual void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, Menu);
        }

        public virtual void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            menuItemClickListener = listener;
        }

        /// <summary>A tap on the navigation (up/drawer) button.</summary>
        public virtual void PerformNavigationClick()
        {
            // PerformNavigationClick and PerformMenuItemClick stand in for taps; AndroidX's
            // Toolbar has no such public methods.
            NavigationClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A tap on one of the toolbar's own menu items.</summary>
        public virtual bool PerformMenuItemClick(IMenuItem item)
        {
            if (menuItemClickListener != null && menuItemClickListener.OnMenuItemClick(item))
            {
                return true;
            }

            if (MenuItemClick != null)
            {
                var args = new MenuItemClickEventArgs(true, item);
                MenuItemClick(this, args);
                return args.Handled;
            }

            return false;
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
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
    }
}
