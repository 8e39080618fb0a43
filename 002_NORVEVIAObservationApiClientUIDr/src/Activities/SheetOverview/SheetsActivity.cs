using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// The simple sheet overview (Settings.UseSimpleSheetOverview): a SheetsFragment alone, with
    /// all sheets of the user in one list, without the trial list of TrialsActivity.
    /// </summary>
    [Activity(Label = "Sheets", Theme = "@style/ObsApi")]
    public class SheetsActivity : AppCompatActivity
    {
        private const string TagSheetsFragment = "SheetsFragment";
        private const int MenuItemIdSettings = 7001;
        private const int MenuOrderSettings = 100;

        private ProgressBar _progressBar;

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(SheetsActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SheetsActivityView);
            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            _progressBar = FindViewById<ProgressBar>(Resource.Id.pbLoading);

            // A recreated activity finds its fragment again in the fragment manager.
            if (SupportFragmentManager.FindFragmentByTag(TagSheetsFragment) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.flFragment, SheetsFragment.Create(null, false), TagSheetsFragment)
                    .Commit();
            }
        }

        /// <summary>
        /// Settings comes after the items the sheets fragment adds (search, Synchronize).
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuItemIdSettings, MenuOrderSettings, "Settings");
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == MenuItemIdSettings)
            {
                StartActivity(SettingsActivity.CreateIntent(this));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Called by SheetsFragment while sheets load, also from a background thread.
        /// </summary>
        public void SetProgressEnabled(bool enabled)
        {
            RunOnUiThread(() => _progressBar.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone);
        }
    }
}
