using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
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
        /// Called by SheetsFragment while sheets load, also from a background thread.
        /// </summary>
        public void SetProgressEnabled(bool enabled)
        {
            RunOnUiThread(() => _progressBar.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone);
        }
    }
}
