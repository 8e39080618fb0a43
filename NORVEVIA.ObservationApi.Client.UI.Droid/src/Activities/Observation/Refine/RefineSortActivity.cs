/*
 * Shows the sort options for refining observations in a dialog-themed activity, which
 * DialogToFullScreenOnPhone may stretch to full screen on phones. OnCreate sets up the toolbar and
 * gets a refine presenter from the default context. It then uses that presenter's current item
 * refinement to choose which sort fragment to embed. The Done menu item returns Result.Ok, while
 * Up cancels the refinement through the presenter, and both close the screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using Xamarin.Essentials;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    [Activity(Label = "Sort",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = (ConfigChanges.Keyboard |
           ConfigChanges.KeyboardHidden |
           ConfigChanges.ScreenSize |
           ConfigChanges.Orientation),
        ExcludeFromRecents = true,
        LaunchMode = LaunchMode.SingleTask)]
    public class RefineSortActivity : AppCompatActivity
    {
        /// <summary>
        /// Tag given to the sort fragment when it is placed in flFragment.
        /// </summary>
        const string TagSortFragment = "SortFragment";

        /// <summary>
        /// Matched against item.ItemId in OnOptionsItemSelected, so it must differ from
        /// Android.Resource.Id.Home.
        /// </summary>
        const int MenuItemIdDone = 8891;

        /// <summary>
        /// Stays null until CreatePresenter runs in OnCreate, so Presenter must not be read before
        /// then.
        /// </summary>
        IRefinePresenter _presenter;

        public IRefinePresenter Presenter { get { return _presenter; } }

        public static Intent CreateIntent(Context context)
        {
            var intent = new Intent(context, typeof(RefineSortActivity));
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            // Sets up Xamarin.Essentials for this activity; its permission requests finish through
            // OnRequestPermissionsResult below.
            Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.EmbedFragmentActivityView);
            // A touch outside the dialog does not close it.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.Title = "Sort";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Must come before the fragment is built, because that step reads
            // Presenter.CurrentItemRefinement.
            CreatePresenter();

            // Subitem refinement gets the subitem sort options; every other refinement value falls
            // back to item sort.
            var fragment = RefineSortFragment.NewInstance(Presenter.CurrentItemRefinement == ItemRefinement.Subitems ? ObservationSortViewType.Subitems : ObservationSortViewType.Items);

            var ft = SupportFragmentManager.BeginTransaction();
            ft.Replace(Resource.Id.flFragment, fragment, TagSortFragment);
            ft.Commit();
        }


        void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            _presenter = context.CreateRefinePresenter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // ShowAsActionAlways keeps Done visible on the toolbar instead of moving it into the
            // overflow menu.
            MenuItemCompat.SetShowAsAction(menu.Add(0, MenuItemIdDone, 0, "Done"),
                MenuItemCompat.ShowAsActionAlways);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdDone:
                    // Done reports Ok to the caller and leaves the presenter's refinement as it
                    // is.
                    SetResult(Result.Ok);
                    Finish();
                    return true;
                case Android.Resource.Id.Home:
                    // Up cancels the refinement and sets no result before closing.
                    Presenter.CancelRefine();
                    Finish();
                    return true;
                default:
                    return false;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials gets the result first so its pending permission requests can
            // complete.
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
