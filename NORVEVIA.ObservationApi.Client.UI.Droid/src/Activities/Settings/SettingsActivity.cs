using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings
{
    /// <summary>
    /// The app settings: the toolbar and a SettingsFragment below it, which holds the
    /// preferences and talks to the presenter.
    /// </summary>
    [Activity(Label = "Settings", Theme = "@style/ObsApi")]
    public class SettingsActivity : AppCompatActivity
    {
        private const string TagSettingsFragment = "SettingsFragment";

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(SettingsActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.EmbedFragmentActivityView);
            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // A recreated activity finds its fragment again in the fragment manager.
            if (SupportFragmentManager.FindFragmentByTag(TagSettingsFragment) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.flFragment, new SettingsFragment(), TagSettingsFragment)
                    .Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
