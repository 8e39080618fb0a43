/*
 * Hosts an edit-location form as a dialog-themed screen with a toolbar Save action. The launching
 * intent carries user, location and trial ids, which OnCreate passes into a new
 * EditLocationFragment that it attaches under a tag. The Save item and OnOptionsItemSelected find
 * that fragment by the same tag. OnDestroy then releases the shared default context's location and
 * location-owner loaders.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Xamarin.Essentials;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations
{
    /// <summary>
    /// The listed configuration changes are handled without recreating the activity, so OnCreate
    /// does not re-run and the fragment is not rebuilt on rotation or keyboard changes.
    /// </summary>
    [Activity(
        Label = "Edit location",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true,
        LaunchMode = LaunchMode.SingleTask)]
    public class EditLocationActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// The intent extra keys written by CreateIntent and read back by the id properties below;
        /// both sides must use these constants.
        /// </summary>
        private const string ParameterLocationId = "ParameterLocationId";
        private const string ParameterTrialId = "ParameterTrialId";
        private const string ParameterUserId = "ParameterUserId";
        private const string TagEditLocationFragment = "EditLocationFragment";

        /// <summary>
        /// An arbitrary menu id that links the item added in OnCreateOptionsMenu to the case in
        /// OnOptionsItemSelected.
        /// </summary>
        private const int MenuItemIdSave = 9102;

        /// <summary>
        /// This yields null when the launching intent has no such extra, for example when it was
        /// not built with CreateIntent.
        /// </summary>
        private string UserId => Intent.GetStringExtra(ParameterUserId);

        private string LocationId => Intent.GetStringExtra(ParameterLocationId);

        private string TrialId => Intent.GetStringExtra(ParameterTrialId);

        /// <summary>
        /// This is null if no fragment carries the tag or if the tagged one is another type.
        /// </summary>
        private EditLocationFragment EditLocationFragment => SupportFragmentManager
            .FindFragmentByTag(TagEditLocationFragment) as EditLocationFragment;

        internal static Intent CreateIntent(Context context, string userId, string locationId, string trialId)
        {
            var intent = new Intent(context, typeof(EditLocationActivity));
            intent.PutExtra(ParameterLocationId, locationId);
            intent.PutExtra(ParameterUserId, userId);
            intent.PutExtra(ParameterTrialId, trialId);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // This is called before base.OnCreate, ahead of the content view being set.
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials needs this initialisation; it works with the forwarding in
            // OnRequestPermissionsResult.
            Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.EmbedFragmentActivityView);

            //
            // Toolbar
            //
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            //
            // Toolbar Title
            //
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            SupportActionBar.Title = $"Edit {context.Translator.Translate(Core.Translations.TranslatorConstants.Location)}";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // The name binds to the static factory on the type, not to the property of the same
            // name.
            var fragment = EditLocationFragment.CreateInstance(UserId, TrialId, null, LocationId);

            var transaction = SupportFragmentManager.BeginTransaction();
            // Replace drops any fragment already in the container, and the tag is what the Save
            // handler later looks up.
            transaction.Replace(Resource.Id.flFragment, fragment, TagEditLocationFragment);
            transaction.Commit();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            var apiContext = ObservationApiContextManager.Instance.GetDefaultContext();
            // The loaders live on the shared default context, so they are released when the screen
            // is destroyed.
            apiContext.CleanupLocationsLoader();
            apiContext.CleanupLocationOwnersLoader();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var saveMenuItem = menu.Add(0, MenuItemIdSave, 0, "Save");
            saveMenuItem.SetIcon(Resource.Drawable.ic_save);
            saveMenuItem.SetShowAsAction(ShowAsAction.Always);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdSave:
                    var editLocationFragment = SupportFragmentManager
                        .FindFragmentByTag(TagEditLocationFragment) as EditLocationFragment;

                    // A missing fragment makes the null-conditional yield null, which is not true.
                    // The screen then stays open, as it does when saving reports false.
                    if (editLocationFragment?.SaveButtonClicked() == true)
                    {
                        Finish();
                    }

                    return true;

                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }

            // Items other than Save and Up report that they were not handled here.
            return false;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials gets the result first, so its pending permission requests can complete.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
