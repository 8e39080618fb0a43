/*
 * Lets presenter code fill an Android options menu without Android types: each added entry gets a
 * listener wrapping the given func, and the func's result goes back to Android as the handled
 * flag.
 */
using System;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// Lets a presenter add entries to an Android options menu; selecting an entry runs its func,
    /// whose result tells whether the selection was handled.
    /// </summary>
    public class WrappedMenu : IWrappedMenu
    {
        private readonly IMenu _menu;

        public WrappedMenu(IMenu menu)
        {
            _menu = menu;
        }

        public void AddItem(string name, bool asButton, Func<bool> func, bool isSyncButton = false)
        {
            var menuItem = _menu.Add(name);
            // A button stays visible in the toolbar; any other entry goes to the overflow menu.
            menuItem.SetShowAsAction(asButton ? ShowAsAction.Always : ShowAsAction.Never);
            if (isSyncButton)
            {
                menuItem.SetIcon(Resource.Drawable.ic_sync);
            }

            // The listener must derive from Java.Lang.Object so Android can call it.
            menuItem.SetOnMenuItemClickListener(new MenuItemClickListener(func));
        }

        public void AddItem(string name, Func<bool> func)
        {
            // Shorthand for an overflow entry without the sync icon.
            AddItem(name, false, func);
        }

        private class MenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
        {
            private readonly Func<bool> _func;

            public MenuItemClickListener(Func<bool> func)
            {
                _func = func;
            }

            public bool OnMenuItemClick(IMenuItem item)
            {
                // True consumes the click; false lets Android pass it on to OnOptionsItemSelected.
                return _func();
            }
        }
    }
}
