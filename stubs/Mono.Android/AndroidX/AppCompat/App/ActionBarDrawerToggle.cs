// Stand-in for the Android host (AndroidX): AndroidX.AppCompat.App.ActionBarDrawerToggle, ties the action bar's home
// button to a DrawerLayout: selecting android.R.id.home opens/closes the drawer.
using System;
using Android.App;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace AndroidX.AppCompat.App
{
    [Register("androidx/appcompat/app/ActionBarDrawerToggle", DoNotGenerateAcw = true)]
    public partial class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            Activity = activity;
            this.drawerLayout = drawerLayout;
            OpenDrawerContentDescRes = openDrawerContentDescRes;
            CloseDrawerContentDescRes = closeDrawerContentDescRes;
        }

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : this(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
            if (toolbar != null)
            {
                // The toolbar button toggles even when DrawerIndicatorEnabled is false here, where
                // Android then leaves the drawer alone.
                toolbar.NavigationClick += (s, e) => Toggle();
            }
        }

        protected ActionBarDrawerToggle(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Activity Activity { get; }

        public int OpenDrawerContentDescRes { get; }

        public int CloseDrawerContentDescRes { get; }

        public virtual bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>How far the drawer is open (0 closed .. 1 open), as last reported.</summary>
        public float Position { get; private set; }

        public virtual void SyncState()
        {
            Position = drawerLayout != null && drawerLayout.IsDrawerOpen((int)GravityFlags.Start) ? 1f : 0f;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
            SyncState();
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item != null && item.ItemId == Android.Resource.Id.Home && DrawerIndicatorEnabled)
            {
                Toggle();
                return true;
            }

            return false;
        }

        public virtual void OnDrawerClosed(View drawerView)
        {
            Position = 0f;
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
            Position = 1f;
        }

        public virtual void OnDrawerSlide(View drawerView, float slideOffset)
        {
            Position = slideOffset;
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }

        /// <summary>
        /// Drawer lock modes are not consulted here, where Android will not close a drawer locked
        /// open or open one locked closed.
        /// </summary>
        private void Toggle()
        {
            if (drawerLayout == null)
            {
                return;
            }

            if (drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                drawerLayout.CloseDrawer((int)GravityFlags.Start);
            }
            else
            {
                drawerLayout.OpenDrawer((int)GravityFlags.Start);
            }
        }
    }
}
