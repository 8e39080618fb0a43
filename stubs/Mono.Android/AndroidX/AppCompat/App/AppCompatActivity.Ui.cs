// Stand-in for the Android host (AndroidX): AndroidX.AppCompat.App.AppCompatActivity, the members the UI library
// (002) uses: the support action bar (a Toolbar set with SetSupportActionBar; the toolbar's navigation button
// selects the android.R.id.home item as on a device) and the title following it.
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity
    {
        private ActionBar supportActionBar;

        /// <summary>The action bar (the toolbar's once SetSupportActionBar was called; a plain one before).</summary>
        public virtual ActionBar SupportActionBar
        {
            get { return supportActionBar ?? (supportActionBar = new ActionBar { Title = Title }); }
        }

        public virtual void SetSupportActionBar(Toolbar toolbar)
        {
            if (toolbar == null)
            {
                supportActionBar = null;
                return;
            }

            supportActionBar = new ActionBar(toolbar);
            if (toolbar.Title == null && Title != null)
            {
                supportActionBar.Title = Title;
            }

            toolbar.NavigationClick += (sender, e) =>
            {
                var menu = new Android.Views.Menu(this);
                var home = menu.Add(0, Android.Resource.Id.Home, 0, "Navigate up");
                if (!PerformOptionsItemSelected(home) && supportActionBar != null && supportActionBar.DisplayHomeAsUpEnabled)
                {
                    OnSupportNavigateUp();
                }
            };
        }

        public virtual bool OnSupportNavigateUp()
        {
            OnBackPressed();
            return true;
        }

        public virtual void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }

        protected override void OnTitleChanged(string title, int color)
        {
            base.OnTitleChanged(title, color);
            if (supportActionBar != null)
            {
                supportActionBar.Title = title;
            }
        }
    }
}
